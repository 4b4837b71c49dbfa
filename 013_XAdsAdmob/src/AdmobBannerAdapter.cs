/*
 * Runs one BannerView per placement for the banner mediation base class. A view is made on first
 * load or show, in the standard banner size at the bottom, and is recorded both by placement and
 * from view back to placement so that load events can find it. A load request stores its
 * completion callback under the view. The view's loaded or failed event then takes that callback
 * out and calls it with null on success or with the error message on failure.
 */
using GoogleMobileAds.Api;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using XAds.Mediation;

namespace XAds.Admob
{
    public class AdmobBannerAdapter : BannerAdapter
    {
        /// <summary>
        /// Both maps are filled together and never cleared, so each placement keeps its first view
        /// for the adapter's lifetime.
        /// </summary>
        Dictionary<string, BannerView> _banners = new Dictionary<string, BannerView>();
        Dictionary<BannerView, string> _view2placementId = new Dictionary<BannerView, string>();
        /// <summary>
        /// Holds at most one pending callback per view, and an entry exists only between a load
        /// request and its outcome.
        /// </summary>
        Dictionary<BannerView, UnityAction<string>> _loadingActions = new Dictionary<BannerView, UnityAction<string>>();

        BannerView CreateViewIfNeed(string placementId)
        {
            if (_banners.ContainsKey(placementId))
                return _banners[placementId];

            var adUnitId = AdmobSetting.Instance.GetBannerAdUnitId(placementId);
            var banner = new BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);
            _banners.Add(placementId, banner);
            _view2placementId.Add(banner, placementId);
            banner.OnAdLoaded += OnAdLoaded;
            banner.OnAdFailedToLoad += OnAdFailedToLoad;
            return banner;
        }

        private BannerView GetView(string placementId)
        {
            if (_banners.ContainsKey(placementId))
                return _banners[placementId];
            return null;
        }

        void OnAdLoaded(object sender, EventArgs args)
        {
            Debug.LogFormat("Admob Banner load success!");
            var view = sender as BannerView;
            var placementId = _view2placementId[view];
            if (!IsVisible(placementId))
            {
                view.Hide();
            }

            if (_loadingActions.ContainsKey(view))
            {
                var action = _loadingActions[view];
                // The entry is removed before the callback runs, so the callback can start another
                // load for the same placement without hitting a duplicate key.
                _loadingActions.Remove(view);
                action.Invoke(null);
            }
        }

        void OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            Debug.LogFormat("Admob Banner load failed:" + args.Message);
            var view = sender as BannerView;
            if (_loadingActions.ContainsKey(view))
            {
                var action = _loadingActions[view];
                _loadingActions.Remove(view);
                action.Invoke(args.Message);
            }
        }

        protected override void OnInitialize()
        {
        }

        protected override void OnRequestLoad(string placementId, UnityAction<string> completeAction)
        {
            Debug.LogFormat("Admob Banner Request Load");
            var banner = CreateViewIfNeed(placementId);
            var requestBuilder = new AdRequest.Builder();
            if (AdmobSetting.Instance.enableTestDevices)
            {
                foreach (var id in AdmobSetting.Instance.testDeviceIDs)
                {
                    requestBuilder.AddTestDevice(id);
                }
            }
            // The callback is registered before LoadAd so that the load event finds it. A second
            // request for the same placement while one is still pending makes Add throw.
            _loadingActions.Add(banner, completeAction);
            var request = requestBuilder.Build();
            banner.LoadAd(request);
        }

        protected override void OnRequestShow(string placementId)
        {
            CreateViewIfNeed(placementId).Show();
        }

        protected override void OnRequestHide(string placementId)
        {
            var banner = GetView(placementId);
            if (banner != null)
            {
                banner.Hide();
            }
        }

        /// <summary>
        /// Reports every placement as ready, whether or not a load has finished.
        /// </summary>
        public override bool IsReady(string placementId)
        {
            return true;
        }
    }
}
