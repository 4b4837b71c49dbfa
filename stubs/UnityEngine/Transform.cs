// Stand-in for the Unity engine: Transform and RectTransform. Hierarchy, sibling order, and
// position and scale (no rotation: nothing in the packages turns an object). Not Unity's code.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a parent link and an ordered child list for each transform, and works out world
    /// position and scale by walking up through the parents; SetParentSilently updates both sides
    /// of the link when a transform is reparented.
    /// </summary>
    public class Transform : Component
    {
        internal Transform _parent;
        internal List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get { return _parent; } }
        public int childCount { get { return _children.Count; } }
        public Transform GetChild(int index) { return _children[index]; }

        public Vector3 lossyScale
        {
            get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + Vector3.Scale(_parent.lossyScale, localPosition); }
            set { localPosition = _parent == null ? value : Divide(value - _parent.position, _parent.lossyScale); }
        }

        /// <summary>A zero scale has no inverse; that axis keeps the value as it is.</summary>
        static Vector3 Divide(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0 ? v.x : v.x / s.x, s.y == 0 ? v.y : v.y / s.y, s.z == 0 ? v.z : v.z / s.z);
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent)
            {
                return;
            }
            var worldPosition = position;
            var worldScale = lossyScale;
            SetParentSilently(parent);
            if (worldPositionStays)
            {
                position = worldPosition;
                localScale = parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
            }
            if (parent != null && parent.gameObject.isAsset && !gameObject.isAsset)
            {
                Engine.MakeAsset(gameObject);
            }
            Engine.Refresh(gameObject);
            Engine.SendToTree(gameObject, "OnTransformParentChanged");
            Engine.SendToTree(gameObject, "OnCanvasHierarchyChanged");
        }

        internal void SetParentSilently(Transform parent)
        {
            if (_parent != null)
            {
                _parent._children.Remove(this);
            }
            _parent = parent;
            if (parent != null)
            {
                parent._children.Add(this);
            }
        }

        /// <summary>A direct child by name, or a path of names separated by '/'.</summary>
        public Transform Find(string n)
        {
            var current = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var child in current._children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        /// <summary>Root objects are not kept in order: a root is at index 0.</summary>
        public int GetSiblingIndex()
        {
            return _parent == null ? 0 : _parent._children.IndexOf(this);
        }

        /// <summary>
        /// A root transform is left where it is in this stub, unlike Unity, which reorders it among
        /// the scene's root objects.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (_parent == null)
            {
                return;
            }
            _parent._children.Remove(this);
            _parent._children.Insert(System.Math.Clamp(index, 0, _parent._children.Count), this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }
    }

    /// <summary>
    /// Adds nothing to Transform in this stub, unlike Unity's RectTransform, which has anchor,
    /// pivot and size members.
    /// </summary>
    public class RectTransform : Transform
    {
    }
}
