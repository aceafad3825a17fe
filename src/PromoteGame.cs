/*
 * Promotional banner for another game. It fills a button label, background image and logo, either
 * from a server request or from data passed in, and the discover button opens the store link. Both
 * paths store the URLs in fields and build cache keys from a prefix plus each URL's file name, so
 * OnImagesLoaded can rebuild the same keys to load the sprites. A failed download hands
 * _DownloadPromoteImage to the game's retry prompt. The aspect-ratio fitters take each texture's
 * width over its height.
 */
using System;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using Welsano;
using Welsano.Helpers;
using Welsano.Localization;
using ThirdParty.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PromoteGame : MonoBehaviour
{

    public static PromoteGame instance;

    public Text txtButtonName;

    public Image imgBg;
    public Image imgGameLogo;
    public AspectRatioFitter aspectRatio;
    public AspectRatioFitter aspectRatioLogo;

    /// <summary>
    /// Store link opened by the discover button; both loaders fill it from the Android store entry.
    /// </summary>
    string url;
    string imageUrl;
    string logoUrl;
    /// <summary>
    /// Game name sent with the tap analytics event. Inside this class the field hides the inherited
    /// Object.name.
    /// </summary>
    string name;

    void Awake()
    {
        instance = this;

        EnableDisableObject(false);
    }

    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);
    }

    public void DisplayPromoteData()
    {
        // Nothing is requested when no user is logged in, and the current contents stay as they
        // are.
        if (GameManager.Instance.getGameData().IsUserLoggedIn())
        {
            // Clears the old sprites and shows a localized loading label until the reply fills
            // them in.
            imgBg.sprite = null;
            imgGameLogo.sprite = null;
            txtButtonName.text = LocalizationManager.Instance.GetValueForKey("LOADING3");
            _GetPromoteDetails();
        }
    }

    void _GetPromoteDetails()
    {
        var reqConfig = new CSRequestHelper
        {
            Uri = RestApi.getAPI_GetPromoteDetails(),
            Method = "GET",
            Headers = GameManager.Instance.getGameData().buildAuthDict(),
        };
        ClientServerManager.SendServerCall<String>(reqConfig, response =>
        {
            var serializedResponse = JsonUtility.FromJson<PromoteWelsanoGames.RootObject>(response);

            txtButtonName.text = serializedResponse.payload.item.button;
            imageUrl = serializedResponse.payload.item.asset.src;
            logoUrl = serializedResponse.payload.item.logo;
            name = serializedResponse.payload.item.name;

            // Key example: an image URL ending in "/bg.png" gives "promote_ui_back_bg.png", and
            // OnImagesLoaded rebuilds that same key.
            var assets= new System.Collections.Generic.Dictionary<string, Welsano.Helpers.Asset> {
                { "promote_ui_back_" + System.IO.Path.GetFileName(imageUrl), new Welsano.Helpers.Asset
                    {
                        srcUrl = serializedResponse.payload.item.asset.src,
                    }
                },
                { "promote_ui_logo_" + System.IO.Path.GetFileName(logoUrl), new Welsano.Helpers.Asset
                    {
                        srcUrl = serializedResponse.payload.item.logo,
                    }
                },
            };

            url = serializedResponse.payload.item.store.android;
            
            // OnImagesLoaded receives one success flag covering both downloads.
            AssetCache.Instance.EnqueueResAndWait(assets, OnImagesLoaded);
        });
    }

    public void DisplayPromoteData(ChaptersGroupResponse.Promote promoteData)
    {
        txtButtonName.text = promoteData.item.button;
        imageUrl = promoteData.item.asset.src;
        logoUrl = promoteData.item.logo;
        name = promoteData.item.name;

        url = promoteData.item.store.android;

        // Images go through _DownloadPromoteImage, which is also the method called on retry.
        _DownloadPromoteImage();
    }

    void _DownloadPromoteImage()
    {
        var assets = new System.Collections.Generic.Dictionary<string, Welsano.Helpers.Asset> {
                { "promote_ui_back_" + System.IO.Path.GetFileName(imageUrl), new Welsano.Helpers.Asset
                    {
                        srcUrl = imageUrl,
                    }
                },
                { "promote_ui_logo_" + System.IO.Path.GetFileName(logoUrl), new Welsano.Helpers.Asset
                    {
                        srcUrl = logoUrl,
                    }
                },
            };
        AssetCache.Instance.EnqueueResAndWait(assets, OnImagesLoaded);
    }

    private void OnImagesLoaded(bool success)
    {
        if (!success)
        {
            // The retry re-enqueues both images from the stored URLs; it does not request the
            // details again.
            GameManager.Instance.Response_ErrorRetry(0, _DownloadPromoteImage);
            return;
        }
        
        try
        {
            var bgImgKey = "promote_ui_back_" + System.IO.Path.GetFileName(imageUrl);
            imgBg.sprite = AssetCache.Instance.LoadSprite(bgImgKey);
            if (imgBg.sprite!=null)
                aspectRatio.aspectRatio = (float)imgBg.sprite.texture.width / (float)imgBg.sprite.texture.height;

            var logoImgKey = "promote_ui_logo_" + System.IO.Path.GetFileName(logoUrl);
            imgGameLogo.sprite = AssetCache.Instance.LoadSprite(logoImgKey);
            if (imgGameLogo.sprite != null)
                aspectRatioLogo.aspectRatio = (float)imgGameLogo.sprite.texture.width / (float)imgGameLogo.sprite.texture.height;
        }
        catch (Exception)
        {
        }
    }

    #region BUTTON CALLBACKS
    public void DicoverButtonClickEvent()
    {
        AnalyticsManager.Instance.TrackContentEvent("tap_promote", name);
        // Opens the store link that the last loader stored.
        Application.OpenURL(url);
    }
    #endregion
}
