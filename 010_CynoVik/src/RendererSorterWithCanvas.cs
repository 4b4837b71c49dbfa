/*
 * Keeps a Renderer's sorting layer and order in step with the nearest Canvas on this object or its
 * parents, so a non-UI renderer sorts along with the UI around it. The component registers with
 * UISortingLayerManager under its current canvas on enable and whenever its parent changes. The
 * manager calls back through OnParentCanvasSortingChanged, and every path ends in
 * UpdateSortingLayer, which writes the values to the renderer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;


namespace CynoVik
{
    public class RendererSorterWithCanvas : UIBehaviour, ICanvasSortingCallback
    {
        /// <summary>
        /// When set, the serialized layer and order below are used as they stand instead of being
        /// copied from the canvas.
        /// </summary>
        [SerializeField]
        private bool _overrideSorting;

        [SerializeField]
        [SortingLayer]
        private int _sortingLayer;

        [SerializeField]
        private int _sortingOrder;

        private Canvas _canvas;
        private bool _isCanvasDirty = true;
        private Renderer _renderer;

        /// <summary>
        /// With a canvas found and no override, the fields take the canvas values first, so the
        /// renderer ends up matching the canvas; for example, a canvas on order 5 leaves the
        /// renderer on order 5.
        /// </summary>
        private void UpdateSortingLayer()
        {
            if (enabled && !_overrideSorting && canvas)
            {
                _sortingLayer = canvas.sortingLayerID;
                _sortingOrder = canvas.sortingOrder;
            }

            // Without a Renderer only the fields change. When disabled, the renderer falls back to
            // layer 0, order 0, and the fields keep their values for the next enable.
            if (targetRenderer)
            {
                targetRenderer.sortingLayerID = enabled ? _sortingLayer : 0;
                targetRenderer.sortingOrder = enabled ? _sortingOrder : 0;
            }
        }

        Canvas canvas
        {
            get
            {
                // While the flag is set, each read searches this object and its ancestors again,
                // so a reparented object finds its new canvas.
                if (_isCanvasDirty)
                {
                    _canvas = GetComponentInParent<Canvas>();
                }

                return _canvas;
            }
        }

        void SetCanvasDirty()
        {
            _isCanvasDirty = true;
        }

        protected override void OnEnable()
        {
            // Register accepts a null canvas and in that case only clears any earlier
            // registration.
            UISortingLayerManager.Register(canvas, this);
            UpdateSortingLayer();
        }

        protected override void OnDisable()
        {
            UISortingLayerManager.Unregister(this);
            UpdateSortingLayer();
        }

        public void OnParentCanvasSortingChanged()
        {
            UpdateSortingLayer();
        }

        protected override void OnCanvasHierarchyChanged()
        {
            base.OnCanvasHierarchyChanged();

            if (!enabled)
            {
                return;
            }

            UpdateSortingLayer();
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();

            // Setting the dirty flag makes the next canvas read search again, and re-registering
            // moves this component from the old canvas's set to the new one.
            SetCanvasDirty();
            UISortingLayerManager.Unregister(this);

            if (canvas != null)
            {
                UISortingLayerManager.Register(canvas, this);
            }

            UpdateSortingLayer();
        }

        Renderer targetRenderer
        {
            get
            {
                // The lookup repeats on each read until a Renderer is found.
                if (_renderer == null)
                {
                    _renderer = GetComponent<Renderer>();
                }

                return _renderer;
            }
        }
    }
}
