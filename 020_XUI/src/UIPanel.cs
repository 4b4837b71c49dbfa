/*
 * Base panel that shows and hides by GameObject activation and tracks its awake, pending-destroy
 * and focus state. A focus change dispatches IUIFocusHandler callbacks on the panel's GameObject,
 * and disabling the panel clears focus.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using XUI;

namespace XUI
{
    public class UIPanel : UIVisiblity {
        
        protected UIPanel() {
            _visibleCtrlMode = VisibleControlMode.GameObjectActive;
        }

        private static MS.ULog.ULogSystem.Logger logger {
            get { return MS.ULog.ULogSystem.GetLogger(typeof(UIPanel)); }
        }

        private bool _hasAwake;
        public bool hasAwake { get { return _hasAwake; } }
        protected override void Awake() {
            base.Awake();

            _hasAwake = true;
        }

        private bool _aboutToDestroy;
        /// <summary>
        /// Repeat calls do nothing. After the rename, RemoveFromCache in OnDestroy looks up the new
        /// name, so Get drops the stale entry through aboutToDestroy instead.
        /// </summary>
        public void Destroy() {
            if (!_aboutToDestroy) {
                _aboutToDestroy = true;
                gameObject.name = "__ToBeDestroy";
                UnityEngine.Object.Destroy(this.gameObject);
            }
        }
        public bool aboutToDestroy { get { return _aboutToDestroy; } }

        /// <summary>
        /// Starts at the parent, so a UIScene on this object itself is not found; null when no
        /// ancestor has one.
        /// </summary>
        public UIScene scene {
            get {
                Transform t = this.transform.parent;
                while (t != null) {
                    UIScene scene = t.GetComponent<UIScene>();
                    if (scene != null) {
                        return scene;
                    }
                    t = t.parent;
                }
                return null;
            }
        }

        private bool _focused;
        public bool focused {
            get { return _focused; }
            internal set {
                // Assigning the current value dispatches nothing, so handlers only see real
                // changes.
                if (_focused == value) {
                    return;
                }

                _focused = value;
                EventDispatcher.Execute<IUIFocusHandler>(this.gameObject, value, focusHandler);
            }
        }
        private static readonly EventDispatcher.ExecuteFunction<IUIFocusHandler> focusHandler
            = (IUIFocusHandler handler, object param) => { handler.OnUIFocusChanged ((bool)param); };

        protected override void OnDisable() {
            this.focused = false;

            base.OnDisable ();
        }

        protected override void OnDestroy() {
            // Also covers panels destroyed by other means than Destroy().
            _aboutToDestroy = true;

            base.OnDestroy();
        }

    }

}
