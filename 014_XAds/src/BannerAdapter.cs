/*
 * Tracks, per banner placement, a load status and whether it is shown, and wraps the subclass's
 * load, show and hide hooks with that bookkeeping. Initialize forwards to OnInitialize. Load asks
 * the subclass to load, then records Loaded on an empty error or Error otherwise before passing
 * the error on. Show calls OnRequestShow only for a Loaded placement and marks it visible, and
 * Hide calls OnRequestHide only for a visible one. Active and Deactive just flip isActive, which
 * the mediator reads to skip this adapter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace XAds {
    public abstract class BannerAdapter {
        public bool isActive { get; private set; }
        /// <summary>
        /// Maps a placement id to its last recorded status; ids never written are absent and read
        /// as Idle.
        /// </summary>
        private Dictionary<string, PlacementStatus> _placementStatus = new Dictionary<string, PlacementStatus>();
        /// <summary>
        /// Ids marked shown by Show and cleared by Hide; load status changes never touch this set.
        /// </summary>
        private HashSet<string> _visiblePlacements = new HashSet<string>();
        internal void Initialize() {
            OnInitialize();
        }

        protected abstract void OnInitialize();
        /// <summary>
        /// Flips only the flag, with no subclass hook unlike the reward video adapter; a repeated
        /// call is a no-op.
        /// </summary>
        internal void Active() {
            if (isActive) {
                return;
            }
            isActive = true;
        }

        internal void Deactive() {
            if (!isActive) {
                return;
            }
            isActive = false;
        }

        public bool IsVisible(string placementId) {
            return _visiblePlacements.Contains(placementId);
        }

        private void SetVisible(string placementId, bool visible) {
            if (visible && !_visiblePlacements.Contains(placementId)) {
                _visiblePlacements.Add(placementId);
            }
            else if (!visible && _visiblePlacements.Contains(placementId)) {
                _visiblePlacements.Remove(placementId);
            }
        }

        /// <summary>
        /// Upserts: an existing entry is overwritten and a new id is added.
        /// </summary>
        private void SetPlacementStatus(string placementId, PlacementStatus status) {
            if (_placementStatus.ContainsKey(placementId)) {
                _placementStatus[placementId] = status;
            }
            else {
                _placementStatus.Add(placementId, status);
            }
        }

        public PlacementStatus GetPlacementStatus(string placementId) {
            return _placementStatus.ContainsKey(placementId) ? _placementStatus[placementId] : PlacementStatus.Idle;
        }

        protected abstract void OnRequestLoad(string placementId, UnityAction<string> completeAction);
        protected abstract void OnRequestShow(string placementId);
        protected abstract void OnRequestHide(string placementId);
        public abstract bool IsReady(string placementId);

        internal void Load(string placementId, UnityAction<string> completeAction) {
            // A placement whose status is Pending gets an error string through completeAction at
            // once, and no new request is made.
            if (GetPlacementStatus(placementId) == PlacementStatus.Pending) {
                completeAction.Invoke($"placement {placementId} is in load pending,duplicate load.");
                return;
            }

            // The status is written before completeAction runs, so the caller's callback already
            // sees Loaded or Error; a null or empty err counts as success.
            OnRequestLoad(placementId, (string err) => {
                if (string.IsNullOrEmpty(err)) {
                    SetPlacementStatus(placementId, PlacementStatus.Loaded);
                }
                else {
                    SetPlacementStatus(placementId, PlacementStatus.Error);
                }

                completeAction.Invoke(err);
            });
        }

        internal void Show(string placementId) {
            // Any status but Loaded, such as Idle or Error, makes Show do nothing, with no
            // callback and no log.
            if (GetPlacementStatus(placementId) == PlacementStatus.Loaded) {
                SetVisible(placementId, true);
                OnRequestShow(placementId);
            }
        }

        internal void Hide(string placementId) {
            // Checks only visibility, not status or isActive, so a banner shown earlier can still
            // be hidden after its adapter is deactivated.
            if (IsVisible(placementId)) {
                SetVisible(placementId, false);
                OnRequestHide(placementId);
            }
        }
    }
}
