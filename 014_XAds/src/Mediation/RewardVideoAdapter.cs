/*
 * Base for a reward video source: subclasses supply readiness, loading and showing, and this class
 * adds an active flag that the mediator uses to skip it. Active and Deactive run OnActive or
 * OnDeactive only when the flag actually changes, so repeated calls are no-ops. Load and Show
 * forward straight to the subclass with no status tracking; results come back through the
 * completeAction error string and the show option callbacks.
 */
using UnityEngine.Events;

namespace XAds.Mediation {
    public abstract class RewardVideoAdapter {
        public bool isActive { get; private set; }

        public enum RewardVideoShowResult {
            Failed,
            Skipped,
            Finished
        }

        public class RewardVideoShowOption {
            /// <summary>
            /// Receives Failed, Skipped or Finished; the mediator also invokes it with Failed when
            /// no adapter can show.
            /// </summary>
            public UnityAction<RewardVideoShowResult> onComplete;
            public UnityAction onShowBegin;
        }

        public abstract bool IsReady(string placementId);
        protected abstract void OnActive();
        protected abstract void OnDeactive();
        protected abstract void OnInitialize();
        protected abstract void OnRequestLoad(string placementId, UnityAction<string> completeAction);
        protected abstract void OnRequestShow(string placementId, RewardVideoShowOption option);

        internal void Initialize() {
            OnInitialize();
        }

        internal void Active() {
            if (isActive) {
                return;
            }

            isActive = true;
            OnActive();
        }

        internal void Deactive() {
            if (!isActive) {
                return;
            }

            isActive = false;
            OnDeactive();
        }

        internal void Load(string placementId, UnityAction<string> completeAction) {
            OnRequestLoad(placementId, completeAction);
        }

        internal void Show(string placementId, RewardVideoShowOption option) {
            OnRequestShow(placementId, option);
        }
    }
}
