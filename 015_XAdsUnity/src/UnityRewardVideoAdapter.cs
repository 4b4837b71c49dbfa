/*
 * Connects the mediation reward-video adapter to Unity Ads by turning its placement-keyed listener
 * callbacks into the adapter's load and show callbacks. A load callback receives null on success
 * and an error message on failure. Pending load callbacks and show options are each kept in a
 * dictionary keyed by placement until the matching ready, error or finish event removes them.
 * Callbacks only arrive between OnActive and OnDeactive, while this object is registered as a
 * listener.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System.Collections.Generic;
using UnityEngine.Events;
using XAds.Mediation;
using static XAds.Mediation.RewardVideoAdapter;

namespace XAds.Unity
{
    public class UnityRewardVideoAdapter : RewardVideoAdapter, IUnityAdsListener
    {
        Dictionary<string, UnityAction<string>> _loadCompleteActions = new Dictionary<string, UnityAction<string>>();
        Dictionary<string, RewardVideoShowOption> _showOptions = new Dictionary<string, RewardVideoShowOption>();

        protected override void OnInitialize()
        {
            if (Advertisement.isInitialized == false)
            {
                Advertisement.Initialize(UnityAdSetting.gameId, UnityAdSetting.enableTest, false);
            }
        }

        protected override void OnActive()
        {
            Advertisement.AddListener(this);
        }

        protected override void OnDeactive()
        {
            Advertisement.RemoveListener(this);
        }

        protected override void OnRequestLoad(string placementId, UnityAction<string> completeAction)
        {
            // A placement that is already ready reports success at once, without loading or
            // storing the callback.
            if (IsReady(placementId))
            {
                completeAction.Invoke(null); // sucessful
                return;
            }
            // Each placement holds one pending callback, so a second request before the ready
            // event replaces the first, and the first is never invoked.
            if (_loadCompleteActions.ContainsKey(placementId))
            {
                _loadCompleteActions[placementId] = completeAction;
            }
            else
            {
                _loadCompleteActions.Add(placementId, completeAction);
            }
            Advertisement.Load(placementId);
        }

        protected override void OnRequestShow(string placementId, RewardVideoShowOption option)
        {
            // The latest option for a placement replaces any earlier one that has not yet
            // finished.
            if (_showOptions.ContainsKey(placementId))
            {
                _showOptions[placementId] = option;
            }
            else
            {
                _showOptions.Add(placementId, option);
            }
            Advertisement.Show(placementId);
        }

        public override bool IsReady(string placementId)
        {
            return Advertisement.IsReady(placementId);
        }


        #region IUnityAdsListener
        public void OnUnityAdsReady(string placementId)
        {
            Debug.LogFormat("OnUnityAdsReady {0}", placementId);
            // Ready events for placements with no pending load are only logged. The entry is
            // removed before the invoke, so the callback can start a new load for the same
            // placement.
            if (_loadCompleteActions.ContainsKey(placementId))
            {
                var action = _loadCompleteActions[placementId];
                _loadCompleteActions.Remove(placementId);
                action.Invoke(null);
            }
        }

        /// <summary>
        /// The error names no placement, so every pending load fails with its message.
        /// </summary>
        public void OnUnityAdsDidError(string message)
        {
            Debug.Log(message);
            // The values are copied and the dictionary is cleared before any callback runs, so
            // callbacks can register new loads without changing the collection during the loop.
            // Stored show options are not touched.
            var actions = new List<UnityAction<string>>(_loadCompleteActions.Values);
            _loadCompleteActions.Clear();
            foreach (var action in actions)
            {
                action.Invoke(message);
            }
        }

        public void OnUnityAdsDidStart(string placementId)
        {
            // The option stays stored here, because the finish event still needs it.
            if (_showOptions.ContainsKey(placementId))
            {
                var option = _showOptions[placementId];
                option.onShowBegin?.Invoke();
            }
        }

        public void OnUnityAdsDidFinish(string placementId, ShowResult showResult)
        {
            if (_showOptions.ContainsKey(placementId))
            {
                var option = _showOptions[placementId];
                // The option is removed even when it has no onComplete, so each show gets at most
                // one completion.
                _showOptions.Remove(placementId);
                if (option.onComplete != null)
                {
                    // Each Unity Ads result maps to the matching reward result, and any other
                    // value keeps the default.
                    RewardVideoShowResult result = default;
                    switch (showResult)
                    {
                        case ShowResult.Failed:
                            result = RewardVideoShowResult.Failed;
                            break;
                        case ShowResult.Skipped:
                            result = RewardVideoShowResult.Skipped;
                            break;
                        case ShowResult.Finished:
                            result = RewardVideoShowResult.Finished;
                            break;
                    }
                    option.onComplete(result);
                }
            }
        }
        #endregion
    }
}
