/*
 * Gives a panel a serialized page type and keeps it registered in the page manager's name cache
 * from Awake until OnDestroy.
 */
using UnityEngine;

namespace XUI {
    public class UIPage : UIPanel {

        [SerializeField]
        private PageType _pageType;
        public PageType pageType { get { return _pageType; } }

        protected override void Awake() {
            base.Awake();

            UIPageManager.AddToCache (this);
        }

        protected override void OnDestroy() {
            UIPageManager.RemoveFromCache (this);

            base.OnDestroy ();
        }
        
    }
}
