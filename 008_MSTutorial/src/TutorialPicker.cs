/*
 * Temporarily moves objects out of their place in the hierarchy into a Targets node under this
 * picker, recording each original parent so ReleaseAll can put them back. Optionally a pooled
 * placeholder RectTransform takes the object's sibling slot, and while the object is held, Update
 * copies the placeholder's world position onto it each frame. Disabling the picker releases
 * everything.
 */
using System.Collections.Generic;
using UnityEngine;
using MS.CommonUtils;

namespace MS.Tutorial { 
   /// <summary>用于临时拿走目标</summary>
   public class TutorialPicker : MonoBehaviour {
      /// <summary>
      /// Holds the placeholders that ReleaseAll returns, for reuse.
      /// </summary>
      ComponentPool< RectTransform>	_dummyRectPool = new ComponentPool< RectTransform>("TutorialDummyRectPool");
      List<PickUpTarget> _pickUpTargets = new List<PickUpTarget>();

      #region Targets
      Transform _targets;
      Transform targets {
         get {
            if (_targets == null) {
               // Created on first use and parented without keeping world position, so it sits at
               // the picker's origin.
               _targets = new GameObject("Targets").AddComponent<RectTransform>();
               _targets.SetParent(transform, false);
               _targets.transform.localPosition = Vector2.zero;
            }
            return _targets;
         }
      }
      #endregion
      /// <summary>请求一个假的RectTransform在原本查找的节点上,用来占位</summary>
      RectTransform RequestDummyRect() {
         RectTransform rect = null;
         // When the pool is empty a new placeholder is created instead of requested.
         if (_dummyRectPool.Count == 0) {
            rect = new GameObject("DummyRect").AddComponent<RectTransform>();
         }
         else {
            rect = _dummyRectPool.Request();
         }
         return rect;
      }

      /// <summary>拿走目标</summary>
      public void PickUp(GameObject go, bool dummyRectLeaved = false) {
         var pickUpTarget = new PickUpTarget() {
            gameObject = go, 
            originalParent = go.transform.parent
         };
         _pickUpTargets.Add(pickUpTarget);

         if (dummyRectLeaved) {
            var rect = RequestDummyRect();
            pickUpTarget.dummyRect = rect;
         }

         // The sibling index is read before reparenting, because leaving the parent removes the
         // object from that order.
         var siblingIndex = go.transform.GetSiblingIndex();
         go.transform.SetParent(targets, true);

         // The placeholder takes the object's old slot in the original parent, so the siblings
         // keep their order.
         if (pickUpTarget.dummyRect) {
            pickUpTarget.dummyRect.SetParent(pickUpTarget.originalParent, false);
            pickUpTarget.dummyRect.SetSiblingIndex(siblingIndex);
         }
      }

      /// <summary>通过tag拿走目标</summary>
      public GameObject PickUpWithTag(string tag, bool dummyRectLeaved = false) {
         //查找
         var go = GameObject.FindWithTag(tag);
         if (!go) {
            Debug.LogWarningFormat("Can not find gameObject by tag:{0}", tag);
            return null;
         }

         PickUp(go, dummyRectLeaved);
         return go;
      }

      /// <summary>
      /// 是否已经拿走并正常工作中
      /// </summary>
      public bool IsPickUp(GameObject go) {
         // Linear search over held targets. PickUp does not check for repeats, so one object can
         // appear more than once.
         foreach(var i in _pickUpTargets) {
            if (i.gameObject == go)
               return true;
         }
         return false;
      }

      #region Components
      internal class PickUpTarget {
         public GameObject		gameObject;
         public Transform	originalParent;
         public RectTransform	dummyRect;

         public void PutBackToOriginal() {
            // Reparents keeping world position. When a placeholder exists, the object takes the
            // placeholder's sibling index.
            gameObject.transform.SetParent(originalParent, true);
            if (dummyRect) {
               gameObject.transform.SetSiblingIndex(dummyRect.GetSiblingIndex());
            }
         }
      }
      #endregion

      /// <summary>
      /// 释放所有目标
      /// </summary>
      public void ReleaseAll() {
         foreach(var i in _pickUpTargets) {
            i.PutBackToOriginal();
            // Only placeholders go back to the pool; the objects stay under their original
            // parents.
            if (i.dummyRect) {
               _dummyRectPool.Release(i.dummyRect);
            }
         }

         _pickUpTargets.Clear();
      }

      void OnDisable() {
         ReleaseAll();
      }

      //每帧更新添加了DummyRect的目标节点的位置
      void Update() {
         foreach(var i in _pickUpTargets) {
            if (i.dummyRect) {
               var rect_pos = i.dummyRect.position;
               // Positions are compared first so unchanged targets are not rewritten.
               if (i.gameObject.transform.position != rect_pos) {
                  i.gameObject.transform.position = rect_pos;
               }
            }
         }
      }
   }

}
