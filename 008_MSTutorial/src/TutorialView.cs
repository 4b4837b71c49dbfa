/*
 * Exposes the tutorial's mask, touch filter, picker and touch intercept through read-only
 * accessors, and turns clicks on the mask into the onMaskClick event.
 */
using UnityEngine;
using MS.UGUIExt;
using UnityEngine.Events;

namespace MS.Tutorial { 
   /// <summary>
   /// 新手引导View
   ///   (必需为RectTransform)
   /// </summary>
   public class TutorialView : MonoBehaviour {
      [SerializeField]
      private DynamicMask _dynamicMask;
      [SerializeField]
      private TouchFilter _touchFilter;
      [SerializeField]
      private TutorialPicker _picker;
      [SerializeField]
      private TouchIntercept _intercept;
      [SerializeField]
      private UnityEvent     _onMaskClick;

      /// <summary>遮罩</summary>
      public DynamicMask mask { get { return _dynamicMask; } }
      /// <summary>遮罩触碰过滤器</summary>
      public TouchFilter maskTouchFilter { get { return _touchFilter; } }
      /// <summary>拿走目标的</summary>
      public TutorialPicker picker { get { return _picker; } }

      public TouchIntercept touchIntercept { get { return _intercept; } }

      /// <summary>点击遮罩事件</summary>
      public UnityEvent onMaskClick { get { return _onMaskClick; } }

      void Start() {
         // Expects a Button on the mask's object. Its clicks are forwarded to onMaskClick, which
         // is null-checked before it is invoked.
         var btn = _dynamicMask.GetComponent<UnityEngine.UI.Button>();
         btn.onClick.AddListener(() => {
            if (_onMaskClick != null)
               _onMaskClick.Invoke();
         });
      }
   }
}
