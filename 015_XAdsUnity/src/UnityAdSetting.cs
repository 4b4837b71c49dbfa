/*
 * Holds the serialized Unity Ads game id for each platform and a test-mode flag, and exposes both
 * statically through the base setting class's Instance. The gameId property picks the entry whose
 * platform matches currentPlatform.
 */
using System.Collections.Generic;
using UnityEngine;
using XAds.Mediation;
using XAds.Unity;

namespace XAds.Unity
{
    public class UnityAdSetting : BaseAdModuleSetting<UnityAdSetting>
    {
        [SerializeField]
        List<PlatformSetting> _platforms;

        [System.Serializable]
        internal class PlatformSetting
        {
            public Platform platform;
            public string gameId;
        }

        public enum Platform
        {
            Android = 1,
            iOS = 2,
        }

        /// <summary>
        /// iOS on an iPhone player, Android on every other platform.
        /// </summary>
        public static Platform currentPlatform => Application.platform == RuntimePlatform.IPhonePlayer ? Platform.iOS : Platform.Android;
        public static string gameId
        {
            get
            {
                // The first matching entry wins, so a later duplicate for the same platform is
                // ignored. If no entry matches, the result is null.
                foreach (var t in Instance._platforms)
                {
                    if (t.platform == currentPlatform)
                    {
                        return t.gameId;
                    }
                }
                return null;
            }
        }

        [SerializeField]
        bool _enableTest = true;
        public static bool enableTest => Instance._enableTest;
    }
}
