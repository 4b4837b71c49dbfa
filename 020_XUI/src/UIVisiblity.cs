/*
 * Shows and hides a UI panel by activating its GameObject, scaling it to zero, or switching a
 * Canvas's layer and raycaster, and reports changes in its visibility within the hierarchy. Panels
 * not in GameObjectActive mode link to their nearest such ancestor, forming a _parent/_children
 * tree that visibleInHierarchy walks upward. Setting visible applies the chosen mechanism and then
 * walks the linked subtree, where each node compares its new hierarchy visibility with the last
 * one it reported. Initialization is lazy and runs once, from Awake or from the first use of
 * visible.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using EComponent = UnityEngine.Component;
using MS.ULog;
using CynoVik;

namespace XUI
{
    public class UIVisiblity : UIBehaviour
    {
        public enum VisibleControlMode
        {
            GameObjectActive,
            TransformScale,
            Canvas
        }
        
        [SerializeField]
        protected VisibleControlMode _visibleCtrlMode = VisibleControlMode.TransformScale;
        
        /// <summary>
        /// Applied once by InitializeIfNot, so a panel starts hidden unless this is ticked.
        /// </summary>
        [SerializeField]
        bool _defaultVisible;
        
        bool _initialized;
        Canvas _canvas;
        GraphicRaycaster _raycaster;
        /// <summary>
        /// Nearest ancestor not in GameObjectActive mode; only panels that are not in that mode
        /// themselves link one.
        /// </summary>
        UIVisiblity _parent;
		/// <summary>
		/// Set at application quit so OnDestroy skips relinking and the final notification.
		/// </summary>
		bool _quiting;

        static MS.ULog.ULogSystem.Logger logger
        {
            get
            {
                return ULogSystem.GetLogger(typeof(UIVisiblity));
            }
        }
        
		/// <summary>
		/// -1 means not looked up yet; if no layer is named UI, NameToLayer keeps returning -1.
		/// </summary>
		static int _layerOfUI = -1;
		static int layerOfUI
        {
            get
            {
                if (_layerOfUI < 0)
                {
                    _layerOfUI = LayerMask.NameToLayer("UI");
                }
                return _layerOfUI;
            }
        }
        
		static int _layerOfInvisible = -1;
		static int layerOfInvisible
        {
            get
            {
                if (_layerOfInvisible < 0)
                {
                    _layerOfInvisible = LayerMask.NameToLayer("InvisibleUI");
                }
                return _layerOfInvisible;
            }
        }
        
        /// <summary>
        /// GetComponentInParent checks the start transform first, so includeSelf false begins at
        /// the parent; any mode matches.
        /// </summary>
        public static UIVisiblity FindParentUIVisiblity(Transform transform, bool includeSelf = true)
        {
            Transform t = transform;
            if (!includeSelf)
            {
                t = t.parent;
            }
            return t.GetComponentInParent<UIVisiblity>();
        }

        /// <summary>
        /// One inspector event per EventType; OnVisibleChangedInHierarchy invokes the Visible or
        /// Invisible entry through EnsureEntry.
        /// </summary>
        [System.Serializable]
        public class UIVisiblityEvents : EnumableUnityEvents<EventType> { }
        public enum EventType
        {
            Visible,
            Invisible,
        }

        [SerializeField]
        UIVisiblityEvents _events = new UIVisiblityEvents();

        public UnityAction<bool> onVisibleChangeInHierarchy { get; set; }

        /// <summary>
        /// Panels that linked to this one as _parent; layer and visibility checks are pushed down
        /// through them.
        /// </summary>
        HashSet<UIVisiblity> _children = new HashSet<UIVisiblity>();

        protected override void Awake()
        {
            base.Awake();
            InitializeIfNot();
        }

        void InitializeIfNot()
        {
            if (_initialized)
            {
                return;
            }
            // Set before assigning visible, because the setter calls back into this method and
            // would otherwise recurse.
            _initialized = true;

            if (_visibleCtrlMode != VisibleControlMode.GameObjectActive)
            {
                // In the other modes hiding comes from scale or canvas layer, so the object is
                // kept active and linked into the tree.
                gameObject.SetActive(true);
                RedirectParentUI();
            }

            if (_visibleCtrlMode == VisibleControlMode.Canvas)
            {
                EnsureCanvas();
                EnsureGraphicRaycaster();
            }

            // _visibleSelf is still null here, so the setter's early return is skipped and the
            // mechanism is applied even for false.
            visible = _defaultVisible;
        }

        /// <summary>
        /// activeInHierarchy is part of visibleInHierarchy, so each activation change is compared
        /// with the last reported value.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            CheckVisibleChangedInHierarchy();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            CheckVisibleChangedInHierarchy();
        }

        /// <summary>
        /// Links to the nearest ancestor that is not in GameObjectActive mode, moving this panel
        /// out of its old parent's child set. If none is found, the old link is dropped.
        /// </summary>
        void RedirectParentUI()
        {
            if (_parent != null)
            {
                _parent._children.Remove(this);
                _parent = null;
            }
            // Starts above this panel; GameObjectActive ancestors are passed over because hiding
            // them already turns off activeInHierarchy below.
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                var ui = t.GetComponent<UIVisiblity>();
                if (ui && ui.visibleControlMode != VisibleControlMode.GameObjectActive)
                {
                    _parent = ui;
                    _parent._children.Add(this);
                    return;
                }
            }
        }

		protected virtual void OnApplicationQuit()
		{
			_quiting = true;
		}

		protected bool quiting
		{
			get { return _quiting; }
		}

		protected override void OnDestroy()
        {
            base.OnDestroy();

			if (_quiting)
			{
				return;
			}

            // Hands each child to this panel's parent, or leaves it unlinked, so the tree closes
            // over the removed node.
            if (visibleControlMode != VisibleControlMode.GameObjectActive)
            {
                foreach (var child in _children)
                {
                    child._parent = _parent;
                    if (_parent)
                    {
                        _parent._children.Add(child);
                    }
                }
                if (_parent)
                {
                    _parent._children.Remove(this);
                    _parent = null;
                }
            }

            // Listeners that last heard visible are told invisible once; a panel last reported
            // hidden stays silent.
            if (_lastVisibleInHierarchy)
            {
                OnVisibleChangedInHierarchy(false);
            }
        }

        /// <summary>
        /// Reuses a Canvas on the object or adds one, hidden and unsaved in edit mode; the layer is
        /// set when the cache fills.
        /// </summary>
        public Canvas EnsureCanvas()
        {
            if (_canvas == null)
            {
                _canvas = GetComponent<Canvas>();
                if (!_canvas)
                {
                    _canvas = gameObject.AddComponent<Canvas>();
                    if (!Application.isPlaying)
                    {
                        _canvas.hideFlags = HideFlags.HideAndDontSave;
                    }
                }
                gameObject.layer = layerOfUI;
            }
            return _canvas;
        }
        
        public Canvas canvas
        {
            get { return _canvas; }
        }

        /// <summary>
        /// RecalculateCanvasLayer enables this raycaster only while the panel is visible in the
        /// hierarchy, so hidden Canvas-mode panels get no raycast hits from it.
        /// </summary>
        public GraphicRaycaster EnsureGraphicRaycaster()
        {
            if (_raycaster == null)
            {
                _raycaster = gameObject.GetComponent<GraphicRaycaster>();
                if (!_raycaster)
                {
                    _raycaster = gameObject.AddComponent<GraphicRaycaster>();
                    if (!Application.isPlaying)
                    {
                        _raycaster.hideFlags = HideFlags.HideAndDontSave;
                    }
                }
            }
            return _raycaster;
        }

        public VisibleControlMode visibleControlMode
        {
            get
            {
                return _visibleCtrlMode;
            }
            // Before initialization the mode is only stored. After it, scale and activation are
            // adjusted so that the panel keeps its visibility in the new mode.
            set
            {
                if (_initialized)
                {
                    if (_visibleCtrlMode == value)
                    {
                        return;
                    }
                    // Scale goes back to one so that activation alone decides visibility from now
                    // on.
                    if (value == VisibleControlMode.GameObjectActive)
                    {
                        transform.localScale = Vector3.one;
                        gameObject.SetActive(visible);
                    }
                    else if (value == VisibleControlMode.TransformScale)
                    {
                        // The object has to stay active for zero scale to do the hiding. Switching
                        // to Canvas changes neither scale nor activation here.
                        if (visible)
                        {
                            transform.localScale = Vector3.one;
                        }
                        else
                        {
                            gameObject.SetActive(true);
                            transform.localScale = Vector3.zero;
                        }
                    }
                }
                _visibleCtrlMode = value;
            }
        }

        /// <summary>
        /// Recurses up _parent; a visible panel under a hidden linked parent reports false.
        /// Unlinked panels rely on activeInHierarchy and their own flag.
        /// </summary>
        public bool visibleInHierarchy
        {
            get
            {
                var visible = true;
                if (_parent)
                {
                    visible = _parent.visibleInHierarchy;
                }
                visible = visible && gameObject.activeInHierarchy && this.visible;
                return visible;
            }
        }

        public virtual bool visible
        {
            get
            {
                InitializeIfNot();

                return _visibleSelf ?? false;
            }
            set
            {
                InitializeIfNot();
                if (_visibleSelf.HasValue && _visibleSelf.Value == value)
                {
                    return;
                }

                // Read before storing the new value; on the first assignment _visibleSelf is null
                // and this reads false.
                var prevVisible = visible;
                _visibleSelf = value;
                // Showing activates the object in every mode, since an inactive panel would not
                // show whatever its scale or layer.
                if (value && !gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }
                
                switch(_visibleCtrlMode)
                {
                    case VisibleControlMode.TransformScale:
                        transform.localScale = value ? Vector3.one : Vector3.zero;
                        break;
                    case VisibleControlMode.GameObjectActive:
                        gameObject.SetActive(value);
                        break;
                    case VisibleControlMode.Canvas:
                        // Linked descendants are recalculated too, because their
                        // visibleInHierarchy depends on this panel.
                        RecalculateCanvasLayerRecursively();
                        break;
                }
                
                var curVisible = visible;
                // The early return already catches an unchanged value, so only a first assignment
                // of false is skipped: null reads false before and after.
                if (prevVisible != curVisible)
                {
                    FireVisibleDirtyInHierarchy();
                }
            }
        }
        
        bool? _visibleSelf;

        /// <summary>
        /// _lastVisibleInHierarchy starts false, so a panel hidden from the outset raises no event.
        /// </summary>
        void CheckVisibleChangedInHierarchy()
        {
            var visibleInHierarchy = this.visibleInHierarchy;
            if (visibleInHierarchy != _lastVisibleInHierarchy)
            {
                OnVisibleChangedInHierarchy(visibleInHierarchy);
            }
        }

        const string PROFILE_KEY_FireVisibleChangeRecursively = "FireVisibleChangeRecursively";
        /// <summary>
        /// Overrides must call base, since it stores the value that CheckVisibleChangedInHierarchy
        /// compares against.
        /// </summary>
        protected virtual void OnVisibleChangedInHierarchy(bool visible)
        {
            if (logger.isLogEnable)
            {
                logger.LogFormat("OnVisibleChangedInHierarchy {0} {1}", name, visible);
            }
 
            // Stored before any listener runs, so a listener that triggers another check sees the
            // new value.
            _lastVisibleInHierarchy = visible;
            if (onVisibleChangeInHierarchy != null)
            {
                onVisibleChangeInHierarchy(visible);
            }
            // Every IUIVisibleHandler component on this GameObject is called; the bool goes in
            // boxed and visibleChangedHandler unboxes it.
            EventDispatcher.Execute<IUIVisibleHandler>(gameObject, visible, visibleChangedHandler);

            if (visible)
            {
                _events.EnsureEntry(EventType.Visible).Invoke();
            }
            else
            {
                _events.EnsureEntry(EventType.Invisible).Invoke();
            }
        }

		bool _lastVisibleInHierarchy;
		/// <summary>
		/// Depth-first over linked children, each comparing its own hierarchy visibility, since all
		/// of them depend on this panel.
		/// </summary>
		void FireVisibleDirtyInHierarchy()
        {
            CheckVisibleChangedInHierarchy();

            foreach (var child in _children)
            {
                child.FireVisibleDirtyInHierarchy();
            }
        }

        /// <summary>
        /// Visits every linked node so that Canvas-mode panels beneath panels in other modes are
        /// reached.
        /// </summary>
        void RecalculateCanvasLayerRecursively()
        {
            RecalculateCanvasLayer();
            foreach (var child in _children)
            {
                child.RecalculateCanvasLayerRecursively();
            }
        }

        void RecalculateCanvasLayer()
        {
            if (visibleControlMode == VisibleControlMode.Canvas)
            {
                var visibleInHierarchy = this.visibleInHierarchy;
                if (_raycaster)
                {
                    _raycaster.enabled = visibleInHierarchy;
                }
                if (visibleInHierarchy)
                {
                    gameObject.layer = layerOfUI;
                }
                else
                {
                    gameObject.layer = layerOfInvisible;
                }
            }
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            if (visibleControlMode != VisibleControlMode.GameObjectActive)
            {
                RedirectParentUI();
            }
        }

        static readonly EventDispatcher.ExecuteFunction<IUIVisibleHandler> visibleChangedHandler = (handler, param) =>
        {
            handler.OnVisibleChangedInHierarchy((bool)param);
        };
    }
}
