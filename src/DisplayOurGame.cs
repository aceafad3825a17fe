/*
 * Shows one promoted game. It sets the button title and stores the image, logo, name and Android
 * store URL. It then has AssetCache download the background and logo under fixed local names. Once
 * both load, the sprites are applied and each aspect-ratio fitter follows its texture; on failure
 * a retry prompt runs the download again. The button tracks a tap and opens the Android store URL.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Welsano;
using Welsano.Audio;
using Welsano.Helpers;
using ThirdParty.Analytics;
using System.IO;

public class DisplayOurGame : MonoBehaviour
{
    public Text txtButtonTitle;

    public Image imgGameBg;
    public Image imgGameLogo;

    public AspectRatioFitter aspectRatio;
    public AspectRatioFitter aspectRatioLogo;

    string url;
    /// <summary>
    /// Inside this class, name means this field, which holds the promoted game's name and not the
    /// GameObject's.
    /// </summary>
    string imageUrl, logoUrl,name;

    public void DisplayOurGameData(OurGamesResponse.Items item)
    {
        txtButtonTitle.text = item.button;

 
        imageUrl = item.asset.src;
        logoUrl = item.logo;
        name = item.name;
        url = item.store.android;

        // Local names are a prefix plus the URL's file name, so a background URL ending in
        // "bg.png" is cached as "promote_ui_back_bg.png".
        string promoteGfx = "promote_ui_back_" + Path.GetFileName(imageUrl);     
        string promoteGfxLogo = "promote_ui_logo_" + Path.GetFileName(logoUrl);
     
        _downloadPromoGfx(promoteGfx, promoteGfxLogo);
    }

    void _downloadPromoGfx(string promoteGfxName, string promoteGfxLogo)
    {
        Dictionary<string, Asset> _asset = new Dictionary<string, Asset>
            {
                    {promoteGfxName,  new Asset {srcUrl = imageUrl, isExpirable = false, forceLocalFileName = promoteGfxName} },
                    {promoteGfxLogo,  new Asset {srcUrl = logoUrl, isExpirable = false, forceLocalFileName = promoteGfxLogo} }
            };

        AssetCache.Instance.EnqueueResAndWait(_asset, OnImagesLoaded);
    }

    void OnImagesLoaded(bool success)
    {
        if (!success)
        {
            // The retry rebuilds both names from the stored URLs, so it depends on the fields set
            // in DisplayOurGameData.
            GameManager.Instance.Response_ErrorRetry(0, () => {
                string retryGfx = "promote_ui_back_" + Path.GetFileName(imageUrl);
                string retryGfxLogo = "promote_ui_logo_" + Path.GetFileName(logoUrl);
                _downloadPromoGfx(retryGfx, retryGfxLogo);
                    });
            return;
        }
        string promoteGfx = "promote_ui_back_" + Path.GetFileName(imageUrl);     
        imgGameBg.sprite = AssetCache.Instance.LoadSprite(promoteGfx);
        // Each fitter is updated only when its sprite actually loaded, so a missing file keeps the
        // previous ratio.
        if (imgGameBg.sprite != null)
            aspectRatio.aspectRatio = imgGameBg.sprite.texture.width / (float)imgGameBg.sprite.texture.height;
        string promoteGfxLogo = "promote_ui_logo_" + Path.GetFileName(logoUrl);     
        imgGameLogo.sprite = AssetCache.Instance.LoadSprite(promoteGfxLogo);
        if (imgGameLogo.sprite != null)
            aspectRatioLogo.aspectRatio = imgGameLogo.sprite.texture.width / (float)imgGameLogo.sprite.texture.height;
    }

    public void DicoverButtonClickEvent()
    {
        AnalyticsManager.Instance.TrackContentEvent("tap_promote", name);
        Application.OpenURL(url);
    }
}
