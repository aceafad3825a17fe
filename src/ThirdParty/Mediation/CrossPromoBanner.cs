using System;
using ThirdParty.Analytics;
using Welsano.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace ThirdParty.Mediation
{
    /// <summary>
    /// Banner placement that advertises the studio's own promoted game: LoadAd builds the banner
    /// (hidden) under the given parent and raises OnAdLoaded once its picture is there, ShowAd
    /// shows it, DisposeAd removes it. A tap opens the game's store page.
    /// </summary>
    public static class CrossPromoBanner
    {
        public static event Action OnAdLoaded;

        private static GameObject bannerObject;
        private static string storeUrl;
        private static string gameName;
        private static int placementId;

        /// <summary>
        /// Moved on by every load and dispose, so an answer for a banner already disposed is
        /// dropped.
        /// </summary>
        private static int loadCounter;

        public static void LoadAd(Transform parent, int placement)
        {
            DisposeAd();

            int requestNumber = loadCounter;
            placementId = placement;

            CrossPromo.LoadPromotion((item) =>
            {
                if (requestNumber != loadCounter || parent == null || item == null)
                    return;

                Sprite sprite = AssetCache.Instance.LoadSprite(CrossPromo.BackgroundKey(item));
                if (sprite == null)
                    return;

                storeUrl = item.store != null ? item.store.android : null;
                gameName = item.name;

                bannerObject = new GameObject("CrossPromoBanner", typeof(Image), typeof(Button));
                bannerObject.SetActive(false);
                bannerObject.transform.SetParent(parent, false);

                RectTransform rect = bannerObject.GetComponent<RectTransform>();
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;

                Image image = bannerObject.GetComponent<Image>();
                image.sprite = sprite;
                image.preserveAspect = true;

                bannerObject.GetComponent<Button>().onClick.AddListener(OnBannerClick);

                Action handler = OnAdLoaded;
                if (handler != null)
                {
                    handler();
                }
            });
        }

        public static void ShowAd()
        {
            if (bannerObject == null)
                return;

            bannerObject.SetActive(true);
            AnalyticsManager.Instance.TrackContentEvent("cross_promo_banner", gameName + " (placement " + placementId + ")");
        }

        public static void DisposeAd()
        {
            loadCounter++;

            if (bannerObject != null)
            {
                UnityEngine.Object.Destroy(bannerObject);
            }
            bannerObject = null;
        }

        private static void OnBannerClick()
        {
            AnalyticsManager.Instance.TrackContentEvent("tap_cross_promo_banner", gameName);

            if (!string.IsNullOrEmpty(storeUrl))
            {
                Application.OpenURL(storeUrl);
            }
        }
    }
}
