/*
 * Holds the Admob configuration as serialized data and turns a placement ID into the ad unit ID to
 * request. Each rewarded or banner placement keeps a list of per-platform settings. A lookup finds
 * the placement by ID, takes its first setting for the running platform, and returns that
 * setting's ad unit ID, or the fixed test ID when the matching test flag is on. Test device IDs
 * and their switch are only read out here, for the adapters to add to their requests.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace XAds.Admob
{
    public enum Platform
    {
        /// <summary>
        /// Values start at 1, so a new setting whose platform is left at the default 0 matches
        /// neither platform and is never picked.
        /// </summary>
        Android = 1,
        iOS = 2,
    }

    [Serializable]
    public class PlatformSetting
    {
        [SerializeField]
        Platform _platform;


        [SerializeField]
        string _adUnitId;

        public string adUnitId { get { return _adUnitId; } }

        public Platform platform { get { return _platform; } }
    }

    [Serializable]
    public class RewardedAdPlacement
    {
        [SerializeField]
        string _placementId;
        [SerializeField]
        public List<PlatformSetting> _platformSettings = new List<PlatformSetting>();

        public string placementId { get { return _placementId; } }

        /// <summary>
        /// Picks the first entry of the running platform, AdmobSetting.platform. Returns null when
        /// the list has none.
        /// </summary>
        public PlatformSetting currentPlatformSetting
        {
            get
            {
                foreach (var setting in _platformSettings)
                {
                    if (setting.platform == AdmobSetting.platform)
                    {
                        return setting;
                    }
                }

                return null;
            }
        }
    }

    [Serializable]
    class BannerAdPlacement
    {
        [SerializeField]
        string _placementId;
        [SerializeField]
        public List<PlatformSetting> _platformSettings = new List<PlatformSetting>();

        public string placementId { get { return _placementId; } }

        /// <summary>
        /// Same lookup as the rewarded placement: the first entry of the platform wins and null
        /// means none is configured.
        /// </summary>
        public PlatformSetting currentPlatformSetting
        {
            get
            {
                foreach (var setting in _platformSettings)
                {
                    if (setting.platform == AdmobSetting.platform)
                    {
                        return setting;
                    }
                }

                return null;
            }
        }
    }

    public class AdmobSetting : XAds.Mediation.BaseAdModuleSetting<AdmobSetting>
    {
        /// <summary>
        /// iOS on an iPhone player, Android on every other platform.
        /// </summary>
        public static Platform platform => Application.platform == RuntimePlatform.IPhonePlayer ? Platform.iOS : Platform.Android;
        public const string TEST_REWARDED_AD_UNIT_ID = "ca-app-pub-3940256099942544/5224354917";
        public const string TEST_BANNER_AD_UNIT_ID = "ca-app-pub-3940256099942544/6300978111";

        [SerializeField]
        bool _enableTestDevices = true;
        [SerializeField]
        List<string> _testDeviceIDs = new List<string>();
        [SerializeField]
        bool _testRewardedAds = true;
        [SerializeField]
        List<RewardedAdPlacement> _rewardedAds = new List<RewardedAdPlacement>();
        [SerializeField]
        bool _testBannerAdsEnable = true;
        [SerializeField]
        List<BannerAdPlacement> _bannerAds = new List<BannerAdPlacement>();
        public bool testRewardedAds { get { return _testRewardedAds; } }
        public bool testBannerAds { get { return _testBannerAdsEnable; } }
        public bool enableTestDevices { get { return _enableTestDevices; } }
        /// <summary>
        /// Hands out the serialized list itself, so callers that add or remove IDs change the
        /// setting.
        /// </summary>
        public List<string> testDeviceIDs { get { return _testDeviceIDs; } }

        public string[] GetAllRewardedAdPlacementIds()
        {
            // Keeps the list's order and any repeated IDs, and an empty list yields an empty
            // array.
            var ids = new List<string>();
            foreach (var placement in _rewardedAds)
            {
                ids.Add(placement.placementId);
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Returns null for an empty list, or for a placement with no setting for the platform. The
        /// test ID is returned only when such a setting exists.
        /// </summary>
        public string GetRewardedAdUnitId(string placementId)
        {
            // An empty or null list returns before the error log, so only a missing match is
            // logged.
            if (_rewardedAds == null || _rewardedAds.Count == 0)
                return null;

            foreach (var rewardedAd in _rewardedAds)
            {
                // A placement that matches but has no setting for the platform does not end the
                // search, so a later entry with the same ID can still supply one. For example,
                // with entries A (Android only) and A (iOS) on iOS, the first is skipped and the
                // second's ID is returned.
                if (rewardedAd.placementId == placementId)
                {
                    var setting = rewardedAd.currentPlatformSetting;
                    if (setting != null)
                    {
                        // The test flag is checked only after a real setting is found, so test
                        // mode does not cover unconfigured placements.
                        if (_testRewardedAds) return TEST_REWARDED_AD_UNIT_ID;
                        return setting.adUnitId;
                    }
                }
            }

            UnityEngine.Debug.LogErrorFormat("doest not find adUnitId for placement {0}", placementId);
            return null;
        }

        public string GetBannerAdUnitId(string placementId)
        {
            // Works like the rewarded lookup but has no empty-list guard or error log. A miss
            // returns null quietly, and the banner adapter passes that value on to BannerView
            // unchanged.
            foreach (var bannerAd in _bannerAds)
            {
                if (bannerAd.placementId == placementId)
                {
                    var setting = bannerAd.currentPlatformSetting;
                    if (setting != null)
                    {
                        if (testBannerAds) return TEST_BANNER_AD_UNIT_ID;
                        return setting.adUnitId;
                    }
                }
            }
            return null;
        }

        public static readonly bool isPluginEnable = true;
    }
}
