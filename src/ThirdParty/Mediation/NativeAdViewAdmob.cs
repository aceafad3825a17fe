/*
 * Shows one AdMob unified native ad on a UI canvas. Awake finds the tagged UI canvas and camera
 * and records each asset's BoxCollider and its starting size. OnEnable switches the canvas to
 * camera space, and OnDisable switches it back. Init stores the ad and sets a pending flag. Update
 * then fills the texts and images once the camera is active and registers the asset objects with
 * the ad. EnableDisableAdClicks collapses the colliders or restores them to their starting sizes.
 */
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;

namespace ThirdParty.Mediation
{
    public class NativeAdViewAdmob : MonoBehaviour
    {
        [Header("Ad Assets")]
        [SerializeField] GameObject adChoicesLogo;
        [SerializeField] GameObject callToActionText;
        [SerializeField] GameObject headlineText;
        [SerializeField] GameObject bodyText;
        [SerializeField] GameObject iconTexture;

        /// <summary>
        /// Set by Init and cleared by Update, so each ad's assets are filled and registered once.
        /// </summary>
        bool isloaded;
        UnifiedNativeAd nativeAd;
        Canvas canvas;
        Camera camera;
        /// <summary>
        /// Matches colliders index for index; slot 4 stays empty when there is no body text.
        /// </summary>
        Vector3[] colliderSizes;
        BoxCollider[] colliders;

        void Awake()
        {
            // The scene must hold objects tagged UICanvas and UICamera when this component first
            // wakes.
            canvas = GameObject.FindWithTag("UICanvas").GetComponent<Canvas>();
            camera = GameObject.FindWithTag("UICamera").GetComponent<Camera>();

            colliderSizes = new Vector3[5];
            colliders = new BoxCollider[5];
            // The AdChoices logo, call to action, headline and icon each need a BoxCollider; the
            // body text is optional.
            colliders[0] = adChoicesLogo.GetComponent<BoxCollider>();
            colliders[1] = callToActionText.GetComponent<BoxCollider>();
            colliders[2] = headlineText.GetComponent<BoxCollider>();
            colliders[3] = iconTexture.GetComponent<BoxCollider>();

            if (bodyText != null)
            {
                colliders[4] = bodyText.GetComponent<BoxCollider>();
            }

            // These starting sizes are what EnableDisableAdClicks(true) restores, not the
            // rect-based sizes that SetImage and SetText set later.
            colliderSizes[0] = colliders[0].size;
            colliderSizes[1] = colliders[1].size;
            colliderSizes[2] = colliders[2].size;
            colliderSizes[3] = colliders[3].size;
            if (bodyText != null)
            {
                colliderSizes[4] = colliders[4].size;
            }
        }

        void OnEnable()
        {
            // With no UI camera the object turns itself off, so Update never fills the ad.
            if (camera == null)
            {
                gameObject.SetActive(false);
                return;
            }

            // The UI camera is enabled only while this view is active; OnDisable turns it off
            // again.
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = camera;
            camera.enabled = true;
        }

        void OnDisable()
        {
            if (canvas != null)
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            }

            if (camera != null)
            {
                camera.enabled = false;
            }
        }

        public void Init(UnifiedNativeAd ad)
        {
            // Any previous ad is destroyed before it is replaced, so only one ad is held at a
            // time.
            if (nativeAd != null)
            {
                nativeAd.Destroy();
            }

            isloaded = true;
            nativeAd = ad;

            // Reactivates every child, including an icon that an earlier ad without an icon hid.
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(true);
            }
        }

        public void EnableDisableAdClicks(bool value)
        {
            // false sets each collider to zero size; true restores the sizes saved in Awake.
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i] != null)
                {
                    colliders[i].size = value ? colliderSizes[i] : Vector3.zero;
                }
            }
        }

        void Update()
        {
            // The flag is cleared first, so a failed asset call is not retried on later frames.
            if (isloaded && camera != null && camera.isActiveAndEnabled)
            {
                isloaded = false;
                SetImage(adChoicesLogo, nativeAd.GetAdChoicesLogoTexture());
                SetText(callToActionText, nativeAd.GetCallToActionText());
                SetText(headlineText, nativeAd.GetHeadlineText());
                if (bodyText != null)
                {
                    SetText(bodyText, nativeAd.GetBodyText());
                }
                // If reading the icon throws, only the icon object is hidden and the other assets
                // still show.
                try
                {
                    SetImage(iconTexture, nativeAd.GetIconTexture());
                }
                catch
                {
                    print("This ad doesn't contain an icon.");
                    iconTexture.SetActive(false);
                }
                RegisterAdAssets();
            }
        }

        void RegisterAdAssets()
        {
            // A failed registration is only logged and never retried.
            if (!nativeAd.RegisterAdChoicesLogoGameObject(adChoicesLogo))
            {
                print("AdChoices Logo asset not registered succesfully! Impressions and clicks on the corresponding " +
                  "native ad will not be recognized.");
            }
            if (!nativeAd.RegisterCallToActionGameObject(callToActionText))
            {
                print("Call To Action Text asset not registered succesfully! Impressions and clicks on the " +
                  "corresponding native ad will not be recognized.");
            }
            if (!nativeAd.RegisterHeadlineTextGameObject(headlineText))
            {
                print("Headline Text asset not registered succesfully! Impressions and clicks on the corresponding " +
                  "native ad will not be recognized.");
            }
            if (!nativeAd.RegisterIconImageGameObject(iconTexture))
            {
                print("Icon Texture asset not registered succesfully! Impressions and clicks on the corresponding " +
                  "native ad will not be recognized.");
            }
            if (!nativeAd.RegisterBodyTextGameObject(bodyText))
            {
                print("Body Text asset not registered succesfully! Impressions and clicks on the corresponding " +
                  "native ad will not be recognized.");
            }
        }


        /// <summary>
        /// The collider is fitted to the RectTransform, e.g. a 200×80 rect gives a collider of
        /// (200, 80, 1).
        /// </summary>
        void SetImage(GameObject targetObject, Texture2D targetImage)
        {
            targetObject.GetComponent<RawImage>().texture = targetImage;
            Rect rect = targetObject.GetComponent<RectTransform>().rect;
            targetObject.GetComponent<BoxCollider>().size = new Vector3(rect.width, rect.height, 1f);
        }

        void SetText(GameObject targetObject, string targetText)
        {
            targetObject.GetComponent<Text>().text = targetText;
            Rect rect = targetObject.GetComponent<RectTransform>().rect;
            targetObject.GetComponent<BoxCollider>().size = new Vector3(rect.width, rect.height, 1f);
        }
    }
}
