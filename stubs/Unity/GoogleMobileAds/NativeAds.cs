// Stand-in for the Google Mobile Ads native ad types (AdLoader, UnifiedNativeAd): a load gives a stand-in ad on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class UnifiedNativeAdEventArgs : EventArgs
    {
        public UnifiedNativeAd nativeAd { get; set; }
    }

    public class AdLoader
    {
        readonly string adUnitId;

        public event EventHandler<UnifiedNativeAdEventArgs> OnUnifiedNativeAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        AdLoader(string adUnitId) { this.adUnitId = adUnitId; }

        public void LoadAd(AdRequest request)
        {
            EngineLoop.Post(() =>
            {
                if (AdsStandIn.FailLoads) { OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" }); return; }
                OnUnifiedNativeAdLoaded?.Invoke(this, new UnifiedNativeAdEventArgs { nativeAd = new UnifiedNativeAd() });
            });
        }

        public class Builder
        {
            readonly string adUnitId;
            public Builder(string adUnitId) { this.adUnitId = adUnitId; }
            public Builder ForUnifiedNativeAd() => this;
            public AdLoader Build() => new AdLoader(adUnitId);
        }
    }

    /// <summary>A stand-in ad: fixed texts, blank 1x1 textures; registering an asset object accepts any non-null object.</summary>
    public class UnifiedNativeAd
    {
        readonly List<GameObject> registered = new List<GameObject>();
        public bool Destroyed { get; private set; }

        public string GetHeadlineText() => "Stand-in ad";
        public string GetBodyText() => "An ad shown by the ads stand-in.";
        public string GetCallToActionText() => "Open";
        public Texture2D GetIconTexture() => new Texture2D(1, 1);
        public Texture2D GetAdChoicesLogoTexture() => new Texture2D(1, 1);

        public bool RegisterAdChoicesLogoGameObject(GameObject go) => Register(go);
        public bool RegisterCallToActionGameObject(GameObject go) => Register(go);
        public bool RegisterHeadlineTextGameObject(GameObject go) => Register(go);
        public bool RegisterIconImageGameObject(GameObject go) => Register(go);
        public bool RegisterBodyTextGameObject(GameObject go) => Register(go);

        bool Register(GameObject go)
        {
            if (go == null || Destroyed) return false;
            registered.Add(go);
            return true;
        }

        public void Destroy() { Destroyed = true; registered.Clear(); }
    }
}
