/*
 * Sets the sorting layer and order of a panel's canvas in Start, and again when its parent or
 * canvas hierarchy changes. Auto overrides sorting at two orders above the nearest parent canvas
 * that sets its own order. Other strategies apply the serialized override flag, layer and order. A
 * hierarchy change while the sorter is inactive only marks it dirty, and OnEnable recomputes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CynoVik;

namespace XUI {
    [RequireComponent(typeof(UIPanel))]
    public class UIPanelSorter : UIBehaviour {
        
        public enum SortOrderStrategy {
            None, // Use origin value from prefab.
            Auto, // Use overrideSorting, and sorting order + 2 over parent.
            Custom, // Use custom value from configuration.
        }

        [SerializeField]
        private SortOrderStrategy _sortStrategy = SortOrderStrategy.Auto;

        [SerializeField]
        private bool _overrideSorting;

        [SerializeField]
        [SortingLayer]
        private int _sortingLayer;

        [SerializeField]
        private int _sortingOrder;

        private const int FullScreenPageSortAddDelta = 2;
        private const int DialogPageSortAddDelta = 5;

        private UIPanel _panel;
        public UIPanel panel {
            get {
                if (_panel == null) {
                    _panel = GetComponent<UIPanel>();
                }
                return _panel;
            }
        }

        private bool _sortingDirty;

        protected override void Awake() {
            base.Awake();

            // With None no canvas or raycaster is ensured here; the null checks on the canvas
            // below cover a panel without one.
            if (_sortStrategy != SortOrderStrategy.None) {
                panel.EnsureCanvas();
                panel.EnsureGraphicRaycaster();
            }
        }

        protected override void Start() {
            base.Start();

            UpdateSorting();
        }

        private void UpdateSorting() {
            _sortingDirty = false;

            // Find over canvas.
            int baseSortingOrder = -1;
            Canvas parentCanvas = null;
            if (transform.parent) {
                // Searching from the parent skips this panel's own canvas.
                parentCanvas = transform.parent.GetComponentInParent<Canvas>();
            }
            // baseSortingOrder stays -1 when no parent canvas exists or it inherits its order, so
            // Auto gives order 1; a root canvas at order 10 gives 12.
            if (parentCanvas) {
                if (parentCanvas.overrideSorting || parentCanvas.isRootCanvas) {
                    baseSortingOrder = parentCanvas.sortingOrder;
                }
            }

            // Auto sorting.
            if (_sortStrategy == SortOrderStrategy.Auto) {
                // Auto rewrites the serialized fields on every update, so inspector values for
                // override and order have no effect.
                _overrideSorting = true;
                _sortingOrder = baseSortingOrder + FullScreenPageSortAddDelta;
            }

            // Apply sorting to canvas.
            Canvas c = this.panel.canvas;
            if (_overrideSorting) {
                if (c) {
                    if (!c.overrideSorting) {
                        c.overrideSorting = true;
                    }
                    c.sortingLayerID = _sortingLayer;
                    c.sortingOrder = _sortingOrder;
                }
            }
            else {
                // Without an override, only the flag is cleared, and the canvas takes layer and
                // order from its parent canvas.
                if (c && c.overrideSorting) {
                    c.overrideSorting = false;
                }
            }

            if (c) {
                UISortingLayerManager.SetCanvasSortingDirty(c);
            }
        }

        protected override void OnEnable() {
            base.OnEnable();

            if (_sortingDirty) {
                UpdateSorting();
            }
        }

        protected override void OnCanvasHierarchyChanged() {
            base.OnCanvasHierarchyChanged();

            if (this.isActiveAndEnabled) {
                UpdateSorting();
            }
            else {
                _sortingDirty = true;
            }
        }

        protected override void OnTransformParentChanged() {
            base.OnTransformParentChanged();

            // Runs even while inactive, unlike the canvas hierarchy handler.
            UpdateSorting();
        }

    }
    
}
