/*
 * Placeholder for a native ad that swaps in the AdMob view once an ad arrives. Start subscribes to
 * MediationManager's native-ad event and asks it to load one. When the ad is delivered, the
 * placeholder resizes, hides its loading object, activates and fills the AdMob child, and
 * recolours its children.
 */
using GoogleMobileAds.Api;
using ThirdParty.Analytics;
using UnityEngine;

namespace ThirdParty.Mediation
{
    public class NativeAdView : MonoBehaviour
    {
        [SerializeField] NativeAdViewAdmob admob;
        [SerializeField] GameObject loading;

        private void Start()
        {
            // Subscribed in Start and removed in OnDestroy, so a disabled view still gets its ad.
            MediationManager.Instance.OnNativeAdLoadedAdmob += SharedInstance_OnNativeAdLoadedAdmob;
            // RequestNativeAdLoad returns false when session ad data turns native ads off. The
            // view then hides itself and never loads, but stays subscribed until it is destroyed.
            if (!MediationManager.Instance.RequestNativeAdLoad())
            {
                gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            MediationManager.Instance.OnNativeAdLoadedAdmob -= SharedInstance_OnNativeAdLoadedAdmob;
        }

        public void DisposeAd()
        {
            Destroy(gameObject);
        }

        public void EnableDisableAdClicks(bool value)
        {
            admob.EnableDisableAdClicks(value);
        }

        /// <summary>
        /// The event is shared, so every subscribed view receives each ad that MediationManager
        /// loads.
        /// </summary>
        private void SharedInstance_OnNativeAdLoadedAdmob(UnifiedNativeAd arg0)
        {
            GetComponent<RectTransform>().sizeDelta = new Vector2(910, 360);
            loading.SetActive(false);

            ((MonoBehaviour)admob).gameObject.SetActive(true);
            admob.Init(arg0);
            UpdateNativeAdColors();
            AnalyticsManager.Instance.TrackContentEvent("native_ad", "Admob");
        }

        void UpdateNativeAdColors()
        {
            foreach (CustomizeUI ui in GetComponentsInChildren<CustomizeUI>())
            {
                ui.UpdateColors();
            }
        }
    }
}
