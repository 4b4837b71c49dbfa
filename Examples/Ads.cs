/*
 * Runs the ads example as a script. It presses the reward video buttons of UnityAdExamples, then
 * loads, shows and hides banners before and after switching the banner adapter. After that it
 * queries and loads a reward video once its adapter is deactivated, and makes log calls with
 * logging off. Each step prints a heading first, so the output reads as a trace of the calls.
 */
using System;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using XAds.Admob;
using XAds.Mediation;
using XAds.Unity;
using XAds.Unity.Examples;
using XAds.Utils;

namespace Examples
{
    /// <summary>
    /// `ads`: reward videos and banners through the mediation, with the Unity Ads and AdMob adapters
    /// over the SDK stand-ins. The settings are the example's resources UnityAdSetting and AdmobSetting.
    /// </summary>
    static class Ads
    {
        public static void Run()
        {
            Console.WriteLine("== Reward videos: UnityAdExamples and its two buttons");
            // The buttons are put in the example's fields before Host.Frame, then pressed by
            // invoking their onClick events directly.
            var example = new GameObject("UnityAdExamples").AddComponent<UnityAdExamples>();
            var load = example.buttonLoadReward = new GameObject("Load").AddComponent<Button>();
            var show = example.buttonShowReward = new GameObject("Show").AddComponent<Button>();
            Host.Frame();
            Console.WriteLine("-- press load");
            load.onClick.Invoke();
            Console.WriteLine("-- press show");
            show.onClick.Invoke();
            // Show is pressed a second time after only one load.
            Console.WriteLine("-- press show again");
            show.onClick.Invoke();

            Console.WriteLine("== Banners");
            // Every load reports through this callback, which prints the error text, or "success"
            // when the error is null.
            UnityEngine.Events.UnityAction<string> report = err => Console.WriteLine("  completed: " + (err ?? "success"));
            XAdMediation.LoadBanner("MainBanner", report);
            // The same placement is loaded before and after the banner adapter becomes AdMob, so
            // the two reports can be compared.
            XAdMediation.ActiveBannerAdapter<AdmobBannerAdapter>();
            Console.WriteLine("-- after ActiveBannerAdapter<AdmobBannerAdapter>, test banner ads {0}", AdmobSetting.Instance.testBannerAds);
            XAdMediation.LoadBanner("MainBanner", report);
            Console.WriteLine("-- ShowBanner");
            XAdMediation.ShowBanner("MainBanner");
            Console.WriteLine("-- HideBanner, twice");
            // Hide is called twice in a row on the same placement.
            XAdMediation.HideBanner("MainBanner");
            XAdMediation.HideBanner("MainBanner");
            Console.WriteLine("-- LoadBanner of an unknown placement");
            XAdMediation.LoadBanner("NoSuchBanner", report);

            Console.WriteLine("== The reward video adapter deactivated");
            // The ready query and the load for WatchAnswer come after the reward video adapter is
            // deactivated.
            XAdMediation.DeactiveRewardVideoAdapter<UnityRewardVideoAdapter>();
            Console.WriteLine("IsRewardVideoReady = " + XAdMediation.IsRewardVideoReady("WatchAnswer"));
            XAdMediation.LoadRewardVideo("WatchAnswer", report);
            Console.WriteLine("AndroidNativeUtil.activity = " + AndroidNativeUtil.activity);

            Console.WriteLine("== MediationSetting.logEnable off");
            // With logging off, the messages of Log and LogFormat say they are not printed, and
            // Warn's says it is.
            MediationSetting.logEnable = false;
            LogUtil.Log("Log: not printed");
            LogUtil.LogFormat("LogFormat: {0}", "not printed");
            LogUtil.Warn("Warn is printed");
        }
    }
}
