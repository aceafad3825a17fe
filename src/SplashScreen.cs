/*
 * Runs the splash sequence, which loads the app configuration and then routes to the next game
 * state. logoId tracks progress through the calls to CustomInit. The configuration is read from
 * the app_config text asset once an advertising ID is available. It is stored in game data, may
 * raise an update popup, and then feeds MenuScreen and the language list. After that, mediation is
 * initialised and ActionEvents.LoadGameData is raised. Persisted users go to the chapters state
 * behind the loading panel; everyone else is authenticated and sent to the title state.
 */
using UnityEngine;
using UnityEngine.UI;
using Welsano;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using Welsano.Helpers;
using Welsano.Localization;
using UnityEngine.Events;
using DG.Tweening;
using ThirdParty.Mediation;

public class SplashScreen : MonoBehaviour
{
    public static SplashScreen instance;

    public Image imgBackground;
    public AspectRatioFitter arfBack;

    float startTick;

    public Sprite nextLogoSprite;

    int logoId;


    private void Awake()
    {
        instance = this;

        EnableDisableObject(false);
    }

    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);

        // Once the second logo is in use, the background scale is reset to 1 on every toggle.
        if(logoId>1)
        {
            imgBackground.transform.localScale = Vector3.one;
        }
    }

    public void CustomInit()
    {
        startTick = Time.fixedTime;

        // First call: logoId 0 becomes 1 and loading starts with no fade. Second call: the swap
        // below sets logoId to 2, so the else branch fades the background in over 0.5 s and loads
        // when the fade completes.
        if (logoId == 1)
        {
            ReplaceLogoImage();
        }

        if (logoId == 0)
        {
            logoId = 1;
            imgBackground.color = Color.white;
            LoadingPanel.instance.EnableSplashBackground(false);
            LoadBigConfig();
        }
        else
        {
            imgBackground.DOFade(1.0f, 0.5f).OnComplete(LoadBigConfig);
        }
    }

    void GoToNextScreenEvent()
    {
        EnableDisableObject(false);

        if (GameManager.Instance.getGameData().IsUserPersisted())
        {
            CrossPromoInterstitial.LoadInterstitial();

            LoadingPanel.instance.EnableDisableObject(true, false);
            LoadingPanel.instance.EnableSplashBackground(true);
            GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTERS, GameManager.GAMESTATE_TITLE);
        }
        else
        {
            SocialManager.SharedInstance.AuthenticateUser();
            GameManager.Instance.SwitchTo(GameManager.GAMESTATE_TITLE);
        }
    }

    void LoadBigConfig()
    {
        LoadDataFromLocalStorage();
    }

    void LoadDataFromLocalStorage()
    {
        LoadingPanel.instance.EnableDisableObject(false);

        // Loading waits for an advertising ID by re-invoking itself every 0.1 s until one is
        // non-empty; there is no retry limit.
        if (string.IsNullOrEmpty(AdvertisingID.getAdvertisingID()))
        {
            Invoke("LoadDataFromLocalStorage", 0.1f);
            return;
        }

        string jsonStr = Resources.Load<TextAsset>("app_config").text;
        ConfigBig.RootObject bigConfigRoot = JsonUtility.FromJson<ConfigBig.RootObject>(jsonStr);
        UpdateGameData(bigConfigRoot);
    }

    void LoadDataFromServer()
    {
        LoadingPanel.instance.EnableDisableObject(false);

        if (string.IsNullOrEmpty(AdvertisingID.getAdvertisingID()))
        {
            Invoke("LoadDataFromServer", 0.2f);
            return;
        }

        CSRequestHelper currentRequest = new CSRequestHelper()
        {
            Uri = RestApi.getAPI_BigConfiguration(),
            Method = "GET",
        };

        ClientServerManager.SendServerCall<string>(currentRequest, (response) =>
        {
            var rootObject = JsonUtility.FromJson<ConfigBig.RootObject>(response);

            if (rootObject == null)
            {
                ErrorReporting.Send(currentRequest, response, "ERR01 rootObject==null");
            }
            else if (rootObject.payload == null)
            {
                ErrorReporting.Send(currentRequest, response, "ERR02 rootObject.payload==null");
            }
            else if (rootObject.payload.game == null)
            {
                ErrorReporting.Send(currentRequest, response, "ERR03 rootObject.payload.game==null");
            }

            UpdateGameData(rootObject);
        }, false, false);
    }

    void UpdateGameData(ConfigBig.RootObject rootObject)
    {
        if(rootObject.payload.game.appCacheVersion != null)
        {
            string appCacheVersion = string.Empty;
            // The stored version defaults to empty, so any non-null received version clears the
            // cache on a first run. Later, a stored "v1" against a received "v2" also clears it.
            if (PlayerPrefs.HasKey("_payload_appCacheVersion"))
            {
                appCacheVersion = PlayerPrefs.GetString("_payload_appCacheVersion");
            }

            if (!rootObject.payload.game.appCacheVersion.Equals(appCacheVersion))
            {
                AssetCache.Instance.ClearAllCache();
            }
        }
            

        GameManager.Instance.getGameData().SetBigConfig(rootObject);

        if (!string.IsNullOrEmpty(rootObject.payload.game.updateRequired))
        {
            LocalizationManager.Instance.LoadDictionary();

            bool forceFlag = false;
            // TryParse leaves forceFlag false when updateForce is missing or is not "true" or
            // "false" text.
            bool.TryParse(rootObject.payload.game.updateForce, out forceFlag);

            UpdatePopup.instance.DisplayUpdatePopup(forceFlag, (buttonID) =>
            {
                // Only button 0 continues into LoadGame; any other button ID does not call it from
                // here.
                if (buttonID == 0)
                {
                    LoadGame(rootObject);
                }
            });
        }
        else
        {
            LoadGame(rootObject);
        }
    }

    void LoadGame(ConfigBig.RootObject response)
    {
        MenuScreen.maxDaily = response.payload.game.ux.player.energy.daily;

        LangaugeList.langaugeList = response.payload.game.ux.languages;
        LangaugeList.defaultLang = response.payload.game.ux.languages.@default;

        MenuScreen.instance.isMemoriesEnabled = response.payload.game.ux.plugins.collect.enable;
        MenuScreen.instance.isDressupEnabled = response.payload.game.ux.plugins.dressing.enable;
        MenuScreen.instance.isCoinsEnabled = response.payload.game.ux.plugins.dollars.enable;

        OnConfigLoaded();
    }

    void OnConfigLoaded()
    {
        MediationManager.Instance.Init(GameManager.Instance.getGameData().GetBigConfig().payload.mediation);

        ActionEvents.LoadGameData();

        LoadingPanel.instance.EnableDisableObject(false);

        // With logoId at 1 or lower, the splash waits 0.5 s and fades out over 1 s before moving
        // on. Once the second logo is in use (2), it moves on straight away.
        if (logoId <= 1)
        {
            Invoke("FadeOut", 0.5f);
        }
        else
        {
            GoToNextScreenEvent();
        }
    }

    void FadeOut()
    {
        imgBackground.DOFade(0f, 1.0f).OnComplete(GoToNextScreenEvent);
    }

    void ReplaceLogoImage()
    {
        // Marks the second logo as shown and makes the background envelope its parent at a square
        // ratio, so nextLogoSprite fills the screen.
        logoId = 2;
        imgBackground.transform.localScale = Vector3.one;
        arfBack.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
        arfBack.aspectRatio = 1f;
        imgBackground.sprite = nextLogoSprite;
    }
}
