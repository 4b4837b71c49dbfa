/*
 * Checks ad mediation. XAdMediation keeps the banner and reward video adapters activated by type
 * in static collections and routes load, show and hide calls to them. A load tries the active
 * adapters in activation order until one succeeds, and reports null on success or an error text
 * otherwise. The test networks here either finish loads at once or hold the completion for the
 * test to call, and they record what they were asked. The tests also cover the logging switch and
 * how AdmobSetting picks ad unit IDs for each platform.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.StandIn;
using UnityEngine.Events;
using UnityEngine.UI;
using XAds;
using XAds.Admob;
using XAds.Mediation;
using XAds.Unity;
using XAds.Unity.Examples;
using XAds.Utils;
using Xunit;

namespace Tests
{
    public class XAdsTests : EngineTest
    {
        /// <summary>The mediation keeps its adapters for the run: each test starts a new run of it.</summary>
        public XAdsTests()
        {
            // These static collections would carry adapters and pending banner loads from one test
            // to the next. Each one is cleared by calling its Clear method through reflection, so
            // the names must match XAdMediation's fields.
            foreach (var field in new[] { "_rewardVideoAdapterDict", "_bannerAdapterDict", "_loadingBannerPlacements" })
            {
                var registry = typeof(XAdMediation).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                registry.GetType().GetMethod("Clear").Invoke(registry, null);
            }
        }

        /// <summary>A banner network whose loads fail when told to, and which records its calls.</summary>
        public class TestBanner : BannerAdapter
        {
            /// <summary>
            /// These are static, so each test that uses these networks clears calls and sets error
            /// first; an error of null means the load succeeded.
            /// </summary>
            public static readonly List<string> calls = new List<string>();
            public static string error;
            protected override void OnInitialize() { }
            /// <summary>
            /// The record uses the runtime type name, so subclasses that keep this load show their
            /// own name.
            /// </summary>
            protected override void OnRequestLoad(string placementId, UnityAction<string> completeAction) { calls.Add(GetType().Name + " load"); completeAction(error); }
            protected override void OnRequestShow(string placementId) { calls.Add("show"); }
            protected override void OnRequestHide(string placementId) { calls.Add("hide"); }
            public override bool IsReady(string placementId) { return true; }
        }

        public class FailingBanner : TestBanner
        {
            protected override void OnRequestLoad(string placementId, UnityAction<string> completeAction) { calls.Add("FailingBanner load"); completeAction("no fill"); }
        }

        /// <summary>Networks whose loads answer later, when the test calls what they hold.</summary>
        public class LaterBanner : TestBanner
        {
            public static UnityAction<string> answer;
            /// <summary>
            /// Only the latest pending completion is kept, because each new load overwrites it.
            /// </summary>
            protected override void OnRequestLoad(string placementId, UnityAction<string> completeAction) { answer = completeAction; }
        }

        public class LaterRewardVideo : RewardVideoAdapter
        {
            public static UnityAction<string> answer;
            public override bool IsReady(string placementId) { return false; }
            protected override void OnActive() { }
            protected override void OnDeactive() { }
            protected override void OnInitialize() { }
            protected override void OnRequestLoad(string placementId, UnityAction<string> completeAction) { answer = completeAction; }
            protected override void OnRequestShow(string placementId, RewardVideoShowOption option) { }
        }

        [Fact]
        public void RewardVideosLoadAndShowThroughTheUnityAdsAdapter()
        {
            var example = new GameObject("Ads").AddComponent<UnityAdExamples>();
            var load = example.buttonLoadReward = new GameObject("Load").AddComponent<Button>();
            var show = example.buttonShowReward = new GameObject("Show").AddComponent<Button>();
            Host.Frame();

            // The first show uses the loaded video; the second finds no ready adapter and fails.
            load.onClick.Invoke();
            show.onClick.Invoke();
            show.onClick.Invoke();

            var results = logs.Where(l => l.Contains("RewardAD") || l.Contains("Reward Video Result") || l.Contains("No available")).ToArray();
            Assert.Equal(new[] { "Log: Load RewardAD Success", "Log: Show Reward Video Result Finished", "Warning: No available adapter", "Log: Show Reward Video Result Failed" }, results);
        }

        [Fact]
        public void BannersLoadShowAndHideThroughTheAdmobAdapter()
        {
            var results = new List<string>();
            // Before any adapter is active, the load fails with no adapters found.
            XAdMediation.LoadBanner("MainBanner", err => results.Add(err ?? "loaded"));
            XAdMediation.ActiveBannerAdapter<AdmobBannerAdapter>();
            XAdMediation.LoadBanner("MainBanner", err => results.Add(err ?? "loaded"));
            XAdMediation.ShowBanner("MainBanner");
            XAdMediation.HideBanner("MainBanner");
            logs.Clear();
            // The banner is already hidden, so this second hide logs nothing.
            XAdMediation.HideBanner("MainBanner");
            Assert.Empty(logs);
            // A placement that the Admob adapter cannot load fails with load banner failed.
            XAdMediation.LoadBanner("Unknown", err => results.Add(err ?? "loaded"));

            Assert.Equal(new[] { "no adapters found", "loaded", "load banner failed" }, results);
        }

        [Fact]
        public void ADeactivatedAdapterServesNothing()
        {
            XAdMediation.ActiveRewardVideoAdapter<UnityRewardVideoAdapter>();
            XAdMediation.DeactiveRewardVideoAdapter<UnityRewardVideoAdapter>();
            string result = null;

            // No reward video adapter is active after the deactivation, so the load fails.
            XAdMediation.LoadRewardVideo("WatchAnswer", err => result = err);

            Assert.False(XAdMediation.IsRewardVideoReady("WatchAnswer"));
            Assert.Equal("load reward video failed!", result);
        }

        [Fact]
        public void LogEnableOffSilencesLogAndLogFormatButNotWarn()
        {
            // logEnable is static, so finally restores it for the other tests.
            MediationSetting.logEnable = false;
            try
            {
                LogUtil.Log("a");
                LogUtil.LogFormat("{0}", "b");
                LogUtil.Warn("c");
            }
            finally
            {
                MediationSetting.logEnable = true;
            }

            Assert.Equal(new[] { "Warning: c" }, logs);
        }

        [Fact]
        public void AdUnitIdsComeFromTheAndroidSettingOrTheTestIdInTestMode()
        {
            var setting = ScriptableObject.CreateInstance<AdmobSetting>();
            // As the two platform tests show, _platform 1 entries are read on the default platform
            // and 2 on an iPhone. _testBannerAdsEnable false turns off test IDs for banners only.
            JsonUtility.FromJsonOverwrite(@"{""_testBannerAdsEnable"":false,""_rewardedAds"":[
                {""_placementId"":""Reward"",""_platformSettings"":[{""_platform"":2,""_adUnitId"":""ios""},{""_platform"":1,""_adUnitId"":""android""}]},
                {""_placementId"":""IosOnly"",""_platformSettings"":[{""_platform"":2,""_adUnitId"":""ios""}]}],
                ""_bannerAds"":[{""_placementId"":""Banner"",""_platformSettings"":[{""_platform"":1,""_adUnitId"":""banner""}]}]}", setting);

            // Rewarded test mode, which this JSON leaves on, wins over the listed android ID.
            Assert.Equal(AdmobSetting.TEST_REWARDED_AD_UNIT_ID, setting.GetRewardedAdUnitId("Reward"));
            Assert.Equal("banner", setting.GetBannerAdUnitId("Banner"));
            // A placement with no entry for this platform logs an error and gives null; an unknown
            // placement gives null with no log.
            Assert.Null(setting.GetRewardedAdUnitId("IosOnly"));
            Assert.Null(setting.GetBannerAdUnitId("Unknown"));
            Assert.Equal(new[] { "Error: doest not find adUnitId for placement IosOnly" }, logs);
        }

        [Fact]
        public void OnAnIPhoneTheIosGameIdAndAdUnitIdsAreRead()
        {
            Host.SetPlatform(RuntimePlatform.IPhonePlayer);
            var setting = ScriptableObject.CreateInstance<AdmobSetting>();
            JsonUtility.FromJsonOverwrite(@"{""_testBannerAdsEnable"":false,""_bannerAds"":[{""_placementId"":""Banner"",""_platformSettings"":[{""_platform"":1,""_adUnitId"":""android""},{""_platform"":2,""_adUnitId"":""ios""}]}]}", setting);

            Assert.Equal("3456790", UnityAdSetting.gameId);
            // On an iPhone the iOS entry is chosen even though it is listed second.
            Assert.Equal("ios", setting.GetBannerAdUnitId("Banner"));
        }

        [Fact]
        public void AnAdapterActivatedWhileALoadIsPendingLetsItFinishAndJoinsTheNextLoad()
        {
            TestBanner.error = null;
            XAdMediation.ActiveBannerAdapter<LaterBanner>();
            XAdMediation.ActiveRewardVideoAdapter<LaterRewardVideo>();
            string banner = "pending", reward = "pending";
            XAdMediation.LoadBanner("P", err => banner = err);
            XAdMediation.LoadRewardVideo("WatchAnswer", err => reward = err);

            // Adapters activated now are not added to the two loads already pending.
            XAdMediation.ActiveBannerAdapter<TestBanner>();
            XAdMediation.ActiveRewardVideoAdapter<UnityRewardVideoAdapter>();
            // The pending adapters answer no fill, and with no adapter left for those loads both
            // of them fail.
            LaterBanner.answer("no fill");
            LaterRewardVideo.answer("no fill");

            Assert.Equal(("load banner failed", "load reward video failed!"), (banner, reward));
            // LaterBanner, activated first, gets this load first; its no fill passes the load on
            // to TestBanner, which succeeds, so banner ends as null.
            XAdMediation.LoadBanner("P", err => banner = err);
            LaterBanner.answer("no fill");
            Assert.Null(banner);
        }

        [Fact]
        public void AUnityAdsErrorFailsThePendingLoad()
        {
            XAdMediation.ActiveRewardVideoAdapter<UnityRewardVideoAdapter>();
            // The pending load fails at once, with no frame run.
            Advertisement.Initialize(null, true, false);
            string result = "pending";

            XAdMediation.LoadRewardVideo("WatchAnswer", err => result = err);

            Assert.Equal("load reward video failed!", result);
        }

        [Fact]
        public void ABannerShowsOnlyWhenLoadedAndHidesOnlyWhenVisible()
        {
            TestBanner.calls.Clear();
            TestBanner.error = "no fill";
            XAdMediation.ActiveBannerAdapter<TestBanner>();
            // The adapter instance is read from the private registry, keyed by its type, to check
            // its state for each placement.
            var adapter = (BannerAdapter)((IDictionary)typeof(XAdMediation).GetField("_bannerAdapterDict", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[typeof(TestBanner)];
            Assert.Equal(PlacementStatus.Idle, adapter.GetPlacementStatus("P"));

            XAdMediation.LoadBanner("P", null);
            // After a failed load the placement is in Error, and Show never reaches the network.
            XAdMediation.ShowBanner("P");
            Assert.Equal(PlacementStatus.Error, adapter.GetPlacementStatus("P"));
            Assert.False(adapter.IsVisible("P"));

            TestBanner.error = null;
            XAdMediation.LoadBanner("P", null);
            XAdMediation.ShowBanner("P");
            XAdMediation.HideBanner("P");

            // Hiding a shown banner leaves it Loaded.
            Assert.Equal(PlacementStatus.Loaded, adapter.GetPlacementStatus("P"));
            // The calls are two loads, one show and one hide; the show after the failed load was
            // dropped.
            Assert.Equal(new[] { "TestBanner load", "TestBanner load", "show", "hide" }, TestBanner.calls);
        }

        [Fact]
        public void AFailedLoadIsTriedOnTheNextAdapter()
        {
            TestBanner.calls.Clear();
            TestBanner.error = null;
            // Activation order is trial order, so FailingBanner is asked first.
            XAdMediation.ActiveBannerAdapter<FailingBanner>();
            XAdMediation.ActiveBannerAdapter<TestBanner>();
            string result = "pending";

            XAdMediation.LoadBanner("P", err => result = err);

            // Null means TestBanner's load succeeded after FailingBanner's no fill.
            Assert.Null(result);
            Assert.Equal(new[] { "FailingBanner load", "TestBanner load" }, TestBanner.calls);
            Assert.True(XAdMediation.IsBannerLoaded("P"));
        }
    }
}
