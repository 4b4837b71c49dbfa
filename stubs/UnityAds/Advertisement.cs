// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements). No ad service is here and no ad is
// shown: a placement loads when the game id was initialized, a loaded placement shown starts and
// finishes and is then no longer ready, and one that is not ready fails. Listeners are told at once.
// Not the SDK's code.
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished,
    }

    public interface IUnityAdsListener
    {
        void OnUnityAdsReady(string placementId);
        void OnUnityAdsDidError(string message);
        void OnUnityAdsDidStart(string placementId);
        void OnUnityAdsDidFinish(string placementId, ShowResult showResult);
    }

    public static class Advertisement
    {
        static readonly List<IUnityAdsListener> listeners = new List<IUnityAdsListener>();
        static readonly HashSet<string> ready = new HashSet<string>();

        public static bool isInitialized { get; private set; }

        /// <summary>Initialized for a non-empty game id.</summary>
        public static void Initialize(string gameId, bool testMode, bool enablePerPlacementLoad)
        {
            isInitialized = !string.IsNullOrEmpty(gameId);
            Debug.LogFormat("Unity Ads stand-in: Initialize game {0}, test mode {1}: {2}", gameId ?? "null", testMode, isInitialized ? "initialized" : "no game id");
        }

        public static void AddListener(IUnityAdsListener listener)
        {
            listeners.Add(listener);
        }

        public static void RemoveListener(IUnityAdsListener listener)
        {
            listeners.Remove(listener);
        }

        public static void Load(string placementId)
        {
            if (!isInitialized)
            {
                Tell(l => l.OnUnityAdsDidError("Unity Ads is not initialized: " + placementId + " can not load"));
                return;
            }
            ready.Add(placementId);
            Tell(l => l.OnUnityAdsReady(placementId));
        }

        public static bool IsReady(string placementId)
        {
            return ready.Contains(placementId);
        }

        public static void Show(string placementId)
        {
            if (!ready.Remove(placementId))
            {
                Tell(l => l.OnUnityAdsDidError(placementId + " is not ready"));
                Tell(l => l.OnUnityAdsDidFinish(placementId, ShowResult.Failed));
                return;
            }
            Tell(l => l.OnUnityAdsDidStart(placementId));
            Tell(l => l.OnUnityAdsDidFinish(placementId, ShowResult.Finished));
        }

        static void Tell(System.Action<IUnityAdsListener> call)
        {
            foreach (var listener in listeners.ToArray())
            {
                call(listener);
            }
        }
    }
}
