// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): loads succeed on a later frame, a rewarded video raises rewarded then closed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    /// <summary>Test hooks of the ads stand-in.</summary>
    public static class AdsStandIn
    {
        /// <summary>When true every load fails (OnAdFailedToLoad "No fill").</summary>
        public static bool FailLoads;
        /// <summary>When true a shown rewarded video is closed before the reward.</summary>
        public static bool SkipRewardedVideo;
        public static int RewardedVideosShown { get; internal set; }
        public static int InterstitialsShown { get; internal set; }

        /// <summary>Clears the hooks and drops the shared rewarded video instance with its handlers.</summary>
        public static void Reset()
        {
            FailLoads = false;
            SkipRewardedVideo = false;
            RewardedVideosShown = 0;
            InterstitialsShown = 0;
            RewardBasedVideoAd.s_Instance = null;
        }
    }

    public static class MobileAds
    {
        public static void Initialize(string appId) { }
    }

    public class AdRequest
    {
        public Dictionary<string, string> Extras { get; } = new Dictionary<string, string>();

        public class Builder
        {
            readonly AdRequest request = new AdRequest();
            public Builder AddExtra(string key, string value) { request.Extras[key] = value; return this; }
            public AdRequest Build() => request;
        }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class RewardBasedVideoAd
    {
        internal static RewardBasedVideoAd s_Instance;
        bool loaded;

        public static RewardBasedVideoAd Instance => s_Instance ?? (s_Instance = new RewardBasedVideoAd());

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        RewardBasedVideoAd() { }

        public bool IsLoaded() => loaded;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            if (loaded) return;
            EngineLoop.Post(() =>
            {
                if (loaded) return;
                if (AdsStandIn.FailLoads) { OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" }); return; }
                loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>Plays the loaded video: opening and started now, rewarded then closed on a later frame.</summary>
        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            AdsStandIn.RewardedVideosShown++;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            bool skip = AdsStandIn.SkipRewardedVideo;
            EngineLoop.Post(() =>
            {
                if (!skip) OnAdRewarded?.Invoke(this, new Reward { Type = "reward", Amount = 1 });
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }

    public class InterstitialAd
    {
        readonly string adUnitId;
        bool loaded, destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

        public bool IsLoaded() => loaded && !destroyed;

        public void LoadAd(AdRequest request)
        {
            EngineLoop.Post(() =>
            {
                if (destroyed) return;
                if (AdsStandIn.FailLoads) { OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" }); return; }
                loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>Opening now, closed on a later frame.</summary>
        public void Show()
        {
            if (!IsLoaded()) return;
            loaded = false;
            AdsStandIn.InterstitialsShown++;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            EngineLoop.Post(() => OnAdClosed?.Invoke(this, EventArgs.Empty));
        }

        public void Destroy() { destroyed = true; loaded = false; }
    }

    /// <summary>Held by the game but never created; a banner draws nothing here.</summary>
    public class BannerView
    {
        public void Destroy() { }
    }
}
