/*
 * Routes reward video and banner requests across registered adapters, one instance per adapter
 * type, held in two static type-keyed dictionaries shared by every caller. An adapter is found by
 * loads and shows only after ActiveRewardVideoAdapter or ActiveBannerAdapter registers it;
 * deactivating keeps the instance but makes queries skip it. Loads walk adapters one at a time
 * through a self-calling step delegate and move on after each error. Readiness checks and shows
 * pick the first active adapter that qualifies, in dictionary order. Banner loads also track
 * in-progress placement ids to refuse overlapping loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace XAds.Mediation {
    public class XAdMediation {
        //reward video
        private static Dictionary<Type, RewardVideoAdapter> _rewardVideoAdapterDict = new Dictionary<Type, RewardVideoAdapter>();

        /// <summary>
        /// Creates and initializes an adapter of type T on the first call and activates it, while
        /// later calls reuse the stored instance. Activator.CreateInstance needs T to have a public
        /// parameterless constructor.
        /// </summary>
        public static void ActiveRewardVideoAdapter<T>() where T : RewardVideoAdapter {
            var adapterType = typeof(T);
            T adapter = default;
            if (!_rewardVideoAdapterDict.ContainsKey(adapterType)) {
                adapter = Activator.CreateInstance(typeof(T)) as T;
                adapter.Initialize();
                _rewardVideoAdapterDict.Add(adapterType, adapter);
            }
            else {
                adapter = _rewardVideoAdapterDict[adapterType] as T;
            }

            adapter.Active();
            if (LogUtil.isLogEnable) {
                LogUtil.LogFormat("ActiveRewardVideoAdapter: {0}", typeof(T));
            }
        }

        /// <summary>
        /// Unknown types are ignored; a known adapter stays stored and only loses its active flag,
        /// so reactivating it skips Initialize.
        /// </summary>
        public static void DeactiveRewardVideoAdapter<T>() where T : RewardVideoAdapter {
            var adapterType = typeof(T);
            if (!_rewardVideoAdapterDict.ContainsKey(adapterType)) {
                return;
            }

            _rewardVideoAdapterDict[adapterType].Deactive();
            if (LogUtil.isLogEnable) {
                LogUtil.LogFormat("DeactiveRewardVideoAdapter: {0}", typeof(T));
            }
        }

        /// <summary>
        /// True if any active adapter reports ready; inactive adapters are not asked.
        /// </summary>
        public static bool IsRewardVideoReady(string placementId) {
            foreach (var pair in _rewardVideoAdapterDict) {
                var adapter = pair.Value;
                if (!adapter.isActive) {
                    continue;
                }

                if (adapter.IsReady(placementId)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries active adapters one after another in dictionary order. Each failure callback
        /// advances the same enumerator, so adapters are tried sequentially, never in parallel. One
        /// already ready ends the chain with success without loading. The chain walks a copy, so an
        /// adapter activated meanwhile does not break it.
        /// </summary>
        public static void LoadRewardVideo(string placementId, UnityAction<string> completeAction = null) {
            var enumerator = _rewardVideoAdapterDict.ToList().GetEnumerator();
            UnityAction step = default;
            step = () => {
                // Running off the end means no active adapter succeeded; the warning is logged
                // only when completeAction is given, so without one the failure is silent.
                if (!enumerator.MoveNext()) {
                    if (completeAction != null) {
                        var msg = $"load reward video failed!";
                        LogUtil.Warn(msg);
                        completeAction.Invoke(msg);
                    }

                    return;
                }

                // Example: with A inactive, B active and failing, and C active and loading fine, A
                // is skipped, B's error is logged, C is tried and completeAction gets null.
                var adapter = enumerator.Current.Value;
                if (adapter.isActive) {
                    if (adapter.IsReady(placementId)) {
                        if (LogUtil.isLogEnable) {
                            LogUtil.LogFormat("LoadRewardVideo success, placement = {0},adapter = {1}", placementId, adapter.GetType().Name);
                        }

                        if (completeAction != null) {
                            completeAction.Invoke(null);
                        }

                        return;
                    }

                    // Success reports null, as in the ready case; a non-empty err moves on to the
                    // next adapter rather than reaching completeAction.
                    adapter.Load(placementId, (string err) => {
                        if (string.IsNullOrEmpty(err)) {
                            if (LogUtil.isLogEnable) {
                                LogUtil.LogFormat("LoadRewardVideo success,placement = {0},adapter = {1}", placementId, adapter.GetType().Name);
                            }

                            if (completeAction != null) {
                                completeAction.Invoke(null);
                            }
                        }
                        else {
                            if (LogUtil.isLogEnable) {
                                LogUtil.Log(err);
                                LogUtil.LogFormat("LoadRewardVideo failed,placement = {0},adapter = {1}, try next adapter.", placementId, adapter.GetType().Name);
                            }

                            step();
                        }
                    });
                }
                else {
                    // Inactive adapters are skipped synchronously, so if all are inactive the
                    // whole chain finishes inside this call.
                    step();
                }
            };

            step();
        }

        /// <summary>
        /// Asks at most one adapter to show: the first active, ready one in dictionary order. If
        /// none is ready, onComplete receives Failed right away.
        /// </summary>
        public static void ShowRewardVideo(string placementId, RewardVideoAdapter.RewardVideoShowOption option) {
            foreach (var pair in _rewardVideoAdapterDict) {
                var adapter = pair.Value;
                if (!adapter.isActive) {
                    continue;
                }

                if (adapter.IsReady(placementId)) {
                    if (LogUtil.isLogEnable) {
                        LogUtil.LogFormat("ShowRewardVideo,placement = {0},adapter = {1}", placementId, adapter.GetType().Name);
                    }

                    adapter.Show(placementId, option);
                    return;
                }
            }

            LogUtil.Warn("No available adapter");
            if (option.onComplete != null) {
                option.onComplete.Invoke(RewardVideoAdapter.RewardVideoShowResult.Failed);
            }
        }

        //banner
        private static Dictionary<Type, BannerAdapter> _bannerAdapterDict = new Dictionary<Type, BannerAdapter>();
        /// <summary>
        /// Placement ids with a banner load chain in progress; a second LoadBanner for the same id
        /// is refused until the chain ends.
        /// </summary>
        private static HashSet<string> _loadingBannerPlacements = new HashSet<string>();

        /// <summary>
        /// Same create-once, initialize and activate pattern as for reward video adapters, keyed by
        /// type, but without the log line.
        /// </summary>
        public static void ActiveBannerAdapter<T>() where T : BannerAdapter {
            var adapterType = typeof(T);
            T adapter = default;
            if (!_bannerAdapterDict.ContainsKey(adapterType)) {
                adapter = Activator.CreateInstance(typeof(T)) as T;
                adapter.Initialize();
                _bannerAdapterDict.Add(typeof(T), adapter);
            }
            else {
                adapter = _bannerAdapterDict[adapterType] as T;
            }

            adapter.Active();
        }

        public static void DeactiveBannerAdapter<T>() where T : BannerAdapter {
            var adapterType = typeof(T);
            if (!_bannerAdapterDict.ContainsKey(adapterType)) {
                return;
            }

            _bannerAdapterDict[adapterType].Deactive();
        }

        public static void LoadBanner(string placementId, UnityAction<string> completeAction) {
            // Wraps completeAction so every outcome is logged while logging is on, and a null
            // completeAction is tolerated.
            UnityAction<string> Complete = (string err) => {
                if (string.IsNullOrEmpty(err)) {
                    LogUtil.LogFormat("Load Banner success :{0}", placementId);
                }
                else {
                    LogUtil.LogFormat("Load Banner failed,placement = {0},err = {1}", placementId, err);
                }

                if (completeAction != null) {
                    completeAction.Invoke(err);
                }
            };

            // Counts registered adapters, not active ones; with only inactive adapters the chain
            // below still runs and reports "load banner failed".
            if (_bannerAdapterDict.Count == 0) {
                var msg = "no adapters found";
                Complete.Invoke(msg);
                return;
            }

            // A second call for an id that is still loading fails at once with a message instead
            // of queuing.
            if (_loadingBannerPlacements.Contains(placementId)) {
                //同一placement正在加载中
                var msg = $"{placementId} is loading. can not duplicate call";
                Complete.Invoke(msg);
                return;
            }

            // An active adapter already holding a Loaded banner ends the call with success and no
            // new load.
            if (IsBannerLoaded(placementId)) {
                Complete.Invoke(null);
                return;
            }

            // Added before the chain starts and removed on both success and exhaustion, so a later
            // call can retry. The chain walks a copy, so an adapter activated meanwhile does not
            // break it.
            _loadingBannerPlacements.Add(placementId);
            var enumerator = _bannerAdapterDict.ToList().GetEnumerator();
            UnityAction stepLoad = default;
            stepLoad = () => {
                if (!enumerator.MoveNext()) {
                    _loadingBannerPlacements.Remove(placementId);
                    Complete.Invoke("load banner failed");
                    return;
                }

                var adapter = enumerator.Current.Value;
                if (adapter.isActive) {
                    // Unlike the reward video chain, readiness is not checked first; each active
                    // adapter is asked to Load, which also records its placement status.
                    adapter.Load(placementId, (string err) => {
                        if (string.IsNullOrEmpty(err)) {
                            _loadingBannerPlacements.Remove(placementId);
                            Complete.Invoke(null);
                        }
                        else {
                            // The error is logged and the next adapter tried; the caller sees only
                            // the final failure message, not each adapter's error.
                            LogUtil.Log(err);
                            stepLoad();
                        }
                    });
                }
                else {
                    stepLoad();
                }
            };

            stepLoad();
        }

        /// <summary>
        /// An inactive adapter's Loaded banner does not count; only a Loaded status on an active
        /// adapter does.
        /// </summary>
        public static bool IsBannerLoaded(string placementId) {
            foreach (var pair in _bannerAdapterDict) {
                var adapter = pair.Value;
                if (!adapter.isActive) {
                    continue;
                }

                var state = adapter.GetPlacementStatus(placementId);
                if (state == PlacementStatus.Loaded) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shows through the first active adapter whose status is Loaded; if none qualifies,
        /// nothing happens and no callback fires.
        /// </summary>
        public static void ShowBanner(string placementId) {
            foreach (var pair in _bannerAdapterDict) {
                var adapter = pair.Value;
                if (!adapter.isActive) {
                    continue;
                }

                if (adapter.GetPlacementStatus(placementId) == PlacementStatus.Loaded) {
                    LogUtil.LogFormat("Show Banner,placement = {0}", placementId);
                    adapter.Show(placementId);
                    return;
                }
            }
        }

        /// <summary>
        /// Every adapter is checked, so a placement visible on more than one is hidden on each.
        /// </summary>
        public static void HideBanner(string placementId) {
            foreach (var pair in _bannerAdapterDict) {
                var adapter = pair.Value;
                //不管adapter状态，有在显示的都要Hide
                if (adapter.IsVisible(placementId)) {
                    LogUtil.LogFormat("Hide Banner,placement = {0}", placementId);
                    adapter.Hide(placementId);
                }
            }
        }
    }
}
