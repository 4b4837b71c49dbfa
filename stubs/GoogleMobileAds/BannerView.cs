// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api). No ad service is here and no ad is
// shown: a banner loads for a non-empty ad unit id and fails with a message otherwise; as with the
// SDK, a loaded banner is shown until it is hidden. Shows and hides are logged. Not the SDK's code.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public enum AdPosition
    {
        Bottom = 1,
    }

    public class AdSize
    {
        AdSize(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public static readonly AdSize Banner = new AdSize(320, 50);
        internal int width { get; }
        internal int height { get; }
    }

    public class AdRequest
    {
        AdRequest(List<string> testDevices)
        {
            this.testDevices = testDevices;
        }

        internal List<string> testDevices { get; }

        public class Builder
        {
            readonly List<string> _testDevices = new List<string>();

            public Builder AddTestDevice(string deviceId)
            {
                _testDevices.Add(deviceId);
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest(new List<string>(_testDevices));
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class BannerView
    {
        readonly string _adUnitId;
        readonly AdSize _size;
        readonly AdPosition _position;
        bool _shown;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            _adUnitId = adUnitId;
            _size = adSize;
            _position = position;
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public void LoadAd(AdRequest request)
        {
            if (string.IsNullOrEmpty(_adUnitId))
            {
                OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No ad unit id" });
                return;
            }
            Debug.LogFormat("BannerView {0}: loaded, test devices [{1}]", _adUnitId, string.Join(", ", request.testDevices));
            Show();
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Show()
        {
            if (!_shown)
            {
                _shown = true;
                Debug.LogFormat("BannerView {0}: shown, {1}x{2} at the {3}", _adUnitId, _size.width, _size.height, _position);
            }
        }

        public void Hide()
        {
            if (_shown)
            {
                _shown = false;
                Debug.LogFormat("BannerView {0}: hidden", _adUnitId);
            }
        }
    }
}
