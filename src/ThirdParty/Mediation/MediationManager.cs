using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using System;
using GoogleMobileAds.Api;
using GoogleMobileAds.Api.Mediation.AppLovin;
using GoogleMobileAds.Api.Mediation.IronSource;
using GoogleMobileAds.Api.Mediation.UnityAds;
using GoogleMobileAds.Api.Mediation.Vungle;
using Welsano;
using UnityEngine;
using UnityEngine.Events;

namespace ThirdParty.Mediation
{
    /// <summary>
    /// Rewarded Video Ad Manager handles ad management of all ad networks.
    /// Ad IO Feature
    /// </summary>
    public class MediationManager : MonoBehaviour
    {
        public UnityAction OnRewardedVideoWatchedCompletely;
        public UnityAction OnRewardedVideoClosed;
        public UnityAction OnAdClosed;
        public UnityAction<UnifiedNativeAd> OnNativeAdLoadedAdmob;

        private static MediationManager _instance;
        private InterstitialAd interstitialAdmob;
        private RewardBasedVideoAd rewardBasedVideoAdmob;
        /// <summary>
        /// Set false at Init; "npa" is then sent as "1" (non-personalized ads) on every ad request.
        /// </summary>
        private bool euConsent;
        /// <summary>
        /// The configuration data for ad keys
        /// </summary>
        private ConfigBig.Mediation mediationData;
        private BannerView bannerView;
        /// <summary>
        /// Set before the null check, so a failed Init with null data is never retried.
        /// </summary>
        private bool IsInitialized;
        /// <summary>
        /// Consecutive rewarded video load failures; reset to zero on any successful load.
        /// </summary>
        private int failedCount;

        private MediationManager() { }

        /// <summary>
        /// Get the Singleton Instance of the Ad Manager
        /// </summary>
        public static MediationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("_MediationManager");
                    _instance = go.AddComponent<MediationManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Only the interstitial is destroyed; the rewarded video instance is a shared singleton.
        /// </summary>
        void OnDisable()
        {
            if (interstitialAdmob != null)
            {
                interstitialAdmob.Destroy();
            }
        }

        #region Initialization

        /// <summary>
        /// Initialize everything on the game start
        /// </summary>
        public void Init(ConfigBig.Mediation data)
        {
            if (IsInitialized)
                return;
            // Marking initialized first stops a re-entrant or repeated call from adding the
            // callbacks twice.
            IsInitialized = true;

            if (data == null)
            {
                InfoPanel.instance.ShowErrorMessage("Ad Keys Data in ConfigBig is NULL!!!");
                return;
            }

            //set data
            mediationData = data;

            // Initialize euConsent to default
            euConsent = false;

            //Set personalized providers
            AppLovin.SetHasUserConsent(euConsent);
            // Consent is pushed to mediation networks before the Mobile Ads SDK starts.
            Vungle.UpdateConsentStatus(euConsent ? VungleConsent.ACCEPTED : VungleConsent.DENIED);
            IronSource.SetConsent(euConsent ? true : false);

            //get android app id.
            string appId = mediationData.admob.android.appId;

            // Initialize the Google Mobile Ads SDK.
            MobileAds.Initialize(appId);

            //RewardedVideoAd Instance
            rewardBasedVideoAdmob = RewardBasedVideoAd.Instance;

            // Ads Callbacks
            rewardBasedVideoAdmob.OnAdLoaded += HandleRewardBasedVideoLoaded;
            // Handlers are added once here; RewardBasedVideoAd.Instance is shared, so repeat adds
            // would double every callback.
            rewardBasedVideoAdmob.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
            rewardBasedVideoAdmob.OnAdRewarded += HandleRewardBasedVideoRewarded;
            rewardBasedVideoAdmob.OnAdClosed += HandleRewardBasedVideoClosed;

            RequestRewardedVideoLoad();
            RequestInterstitialLoad();
        }

        #endregion Initialization

        #region AdMethods

        public bool RequestNativeAdLoad()
        {
            // A null session ads config allows ads; only an explicit false disables native ads.
            if (GameManager.Instance.GetSessionAdsData() != null && !GameManager.Instance.GetSessionAdsData().native) return false;

            LoadNativeAdAdmob();
            return true;
        }

        /// <summary>
        /// Request the interstitial ad from the ad networks
        /// </summary>
        public void RequestInterstitialLoad()
        {
            // A disabled interstitial flag skips the request, leaving any existing ad as it is.
            if(GameManager.Instance.GetSessionAdsData()!=null && !GameManager.Instance.GetSessionAdsData().intertistial) return;

            string adUnitId = mediationData.admob.android.interstitial;

            if (Config.IS_DEV_MODE)
            {
                adUnitId = "ca-app-pub-3940256099942544/1033173712"; // Android Test AdUnit ID for Interstitial
            }

            // A new InterstitialAd is created only when none exists or the current one is not
            // loaded.
            if (interstitialAdmob == null || !interstitialAdmob.IsLoaded())
            {
                VungleInterstitialMediationExtras vungleMediationExtras = new VungleInterstitialMediationExtras();
                vungleMediationExtras.SetAllPlacements(new string[] { string.Empty });

                // Initialize an InterstitialAd.
                interstitialAdmob = new InterstitialAd(adUnitId);

                // Create an ad request.
                AdRequest request = new AdRequest.Builder().AddExtra("npa", euConsent ? "0" : "1").Build();
                // Load the interstitial with the request.
                interstitialAdmob.LoadAd(request);
            }
        }

        /// <summary>
        /// Request the Rewarded Video from the ad networks
        /// </summary>
        public void RequestRewardedVideoLoad()
        {
            // Called before Init, mediationData and rewardBasedVideoAdmob are null and this
            // throws.
            string rewardBasedAdUnitId = mediationData.admob.android.rewardVideo;

            if (Config.IS_DEV_MODE)
            {
                rewardBasedAdUnitId = "ca-app-pub-3940256099942544/5224354917"; // Android Test AdUnit ID for Reward Video
            }

            // Skipping while loaded keeps a ready video from being replaced by a new request.
            if (!rewardBasedVideoAdmob.IsLoaded())
            {
                VungleRewardedVideoMediationExtras vungleMediationExtras = new VungleRewardedVideoMediationExtras();
                vungleMediationExtras.SetAllPlacements(new string[] { string.Empty });

                AdRequest request = new AdRequest.Builder().AddExtra("npa", euConsent ? "0" : "1").Build();
                rewardBasedVideoAdmob.LoadAd(request, rewardBasedAdUnitId);
            }
        }

        /// <summary>
        /// Shows the interstitial if it is loaded
        /// </summary>
        /// <returns><c>true</c>, if interstitial was shown, <c>false</c> otherwise.</returns>
        public bool ShowInterstitial()
        {
            if (GameManager.Instance.GetSessionAdsData() != null && !GameManager.Instance.GetSessionAdsData().intertistial) return false;

            bool isInterstitialShown = false;
            if (interstitialAdmob != null && interstitialAdmob.IsLoaded())
            {
                interstitialAdmob.Show();
                isInterstitialShown = true;
            }
           
            // Request New Interstitial Ad for the next time
            RequestInterstitialLoad();
            return isInterstitialShown;
        }

        /// <summary>
        /// IsRewarded Video Available or not
        /// </summary>
        /// <returns><c>true</c>, if rewarded video available <c>false</c> otherwise.</returns>
        public bool IsRewardedVideoAvailable()
        {
            if (rewardBasedVideoAdmob != null && rewardBasedVideoAdmob.IsLoaded())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the Rewarded Video if it is available
        /// </summary>
        /// <returns><c>true</c>, if rewarded video was shown, <c>false</c> otherwise.</returns>
        public bool ShowRewardedVideo()
        {
            bool isRewardedVideoShown = false;
            if (rewardBasedVideoAdmob.IsLoaded())
            {
                rewardBasedVideoAdmob.Show();
                isRewardedVideoShown = true;
            }
        
            //Request Ad for the next time
            RequestRewardedVideoLoad();
            return isRewardedVideoShown;
        }

        private void LoadNativeAdAdmob()
        {
            //get AdUnitID for Admob
            string admobAdUnitId = mediationData.admob.android.nativeAds;

            // For debug build
            if (Config.IS_DEV_MODE)
            {
                admobAdUnitId = "ca-app-pub-3940256099942544/2247696110"; // Android Test AdUnit ID for Native Ads
            }

            AdLoader adLoader = new AdLoader.Builder(admobAdUnitId).ForUnifiedNativeAd().Build();
            // Each load builds a fresh AdLoader, so every call can raise one more native-ad event.
            adLoader.OnUnifiedNativeAdLoaded += HandleUnifiedNativeAdLoaded;
            AdRequest request = new AdRequest.Builder().AddExtra("npa", euConsent ? "0" : "1").Build();
            adLoader.LoadAd(request);
        }

        #endregion

        #region Callbacks

        private void OnRewardedVideoFinished()
        {
            if (OnRewardedVideoWatchedCompletely != null)
                OnRewardedVideoWatchedCompletely();

            // Request new RV
            RequestRewardedVideoLoad();
        }

        private void HandleRewardBasedVideoClosed(object sender, EventArgs e)
        {
            if (OnRewardedVideoClosed != null)
                OnRewardedVideoClosed();

            // Request new RV
            RequestRewardedVideoLoad();
        }

        private void HandleRewardBasedVideoRewarded(object sender, Reward reward)
        {
            // The reward event is the only path to the watched-completely callback; closing early
            // skips it.
            OnRewardedVideoFinished();
        }

        private void HandleRewardBasedVideoLoaded(object sender, EventArgs e)
        {
            failedCount = 0;
        }

        private void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs e)
        {
            // Example: three failures in a row give two retries, then loading stops until another
            // request.
            failedCount += 1;

            if (failedCount < 3)
            {
                RequestRewardedVideoLoad();
            }

            // Every failure is reported, including the ones that trigger a retry.
            ErrorReporting.SendVideoFailure(e.Message, Application.version, SystemInfo.deviceModel, SystemInfo.operatingSystem);
        }

        private void HandleUnifiedNativeAdLoaded(object sender, UnifiedNativeAdEventArgs args)
        {
            if (OnNativeAdLoadedAdmob != null)
            {
                OnNativeAdLoadedAdmob(args.nativeAd);
            }
        }
        #endregion
    }
}
