/*
 * Runs the title screen. Awake subscribes to the game-data-load event and hides the object. When
 * data loads, it sets the title art, enables the play and login buttons, hides the quit button,
 * starts the Facebook, analytics and notification managers, loads stored game data for a persisted
 * user, and picks the language flag. Play Now logs in as a guest and moves GameManager to state 3
 * on success. Escape opens an exit-confirmation popup unless the language screen was opened, and
 * PopupCallback quits the app. Each Facebook handler unsubscribes itself when it fires.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Welsano.Localization;
using Welsano;
using Welsano.Audio;

using ThirdParty.Facebook;
using ThirdParty.Notifications;
using ThirdParty.Analytics;
using Welsano.Helpers;
using UnityEngine.Events;
using Assets.Scripts.Helpers;
using Assets.Scripts.Api;

public class TitleScreen : MonoBehaviour
{
    public static TitleScreen instance;

    #region Unity Components
    [SerializeField] private Button playNowBtn;
    [SerializeField] private Button loginBtn;
    [SerializeField] private GameObject quitBtn;
    #endregion

    #region Private Properties
    /// <summary>
    /// Set when the language screen opens and cleared by OnLanguagePopupClosed; while it is true,
    /// Escape does not show the exit popup.
    /// </summary>
    private bool isLangPopupShown = false;
    #endregion

    /// <summary>
    /// At least three entries are needed: 0 is the background, 1 is the character art, and 2 is the
    /// logo, which must carry an AspectRatioFitter.
    /// </summary>
    public Image[] imgTitleScreens;
    public Image langFlag;

    #region Unity Functions
    private void Awake()
    {
        instance = this;
        ActionEvents.OnLoadGameData += OnLoadGameData;

        EnableDisableObject(false);
    }
    #endregion


    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);
    }

    void OnLoadGameData()
    {
        imgTitleScreens[0].sprite = Resources.Load<Sprite>("Default/homepage-background");
        imgTitleScreens[1].sprite = Resources.Load<Sprite>("Default/npc-default");
        imgTitleScreens[2].sprite = Resources.Load<Sprite>("Default/logo");
        if (imgTitleScreens[2].sprite != null)
        {
            // The ratio is computed in floats, so a 1024x512 logo gives 2.
            imgTitleScreens[2].GetComponent<AspectRatioFitter>().aspectRatio = (float)imgTitleScreens[2].sprite.texture.width / (float)imgTitleScreens[2].sprite.texture.height;
        }

        playNowBtn.interactable = true;
        loginBtn.interactable = true;
        quitBtn.SetActive(false);

        FBManager.Instance.Init();
        AnalyticsManager.Instance.Init();
        OneSignalManager.SharedInstance.Init();

        // Stored game and picture data are loaded only when a user session has been saved.
        if (GameManager.Instance.getGameData().IsUserPersisted())
        {
            GameManager.Instance.LoadOurGamesAndPictureData();
        }

        // The flag sprite is looked up by locale code under Flags/; if no sprite has that name,
        // Resources.Load returns null and the image has no sprite.
        langFlag.sprite = Resources.Load<Sprite>("Flags/" + Utils.GetLocaleCode());
    }

    #region Custom Functions
    public void PlayNowClickEvent()
    {
        Welsano.Audio.AudioManager.Instance.PlayButtonClickedSound();

        CSRequestHelper _request = new CSRequestHelper{
            Uri = RestApi.getAPI_LoginGuest(),
            Method = "POST"
        };

        ClientServerManager.SendServerCall<string>(_request,
            (response) =>
            {
                // The loading panel and splash appear only once the response has arrived, before
                // it is parsed.
                LoadingPanel.instance.EnableDisableObject(true, false);
                LoadingPanel.instance.EnableSplashBackground(true);

                LoginResponse.RootObject serverResponse = JsonUtility.FromJson<LoginResponse.RootObject>(response);

                // set response, and continue loading the game.
                if (GameManager.Instance.getGameData().SetLoggedState(serverResponse))
                {
                    GameManager.Instance.SwitchTo(3);
                }
                else
                {
                    InfoPanel.instance.ShowErrorMessage("SHOW THE ERROR MESSAGE TO USER!!!");
                    // On a failed login, the splash and loading panel are hidden so the title
                    // screen can be used again.
                    LoadingPanel.instance.EnableSplashBackground(false);
                    LoadingPanel.instance.EnableDisableObject(false);
                }
            },
            false
        );
    }

    public void LoginClickEvent()
    {
        Welsano.Audio.AudioManager.Instance.PlayButtonClickedSound();
        LoginScreen.instance.EnableDisableObject(true);
    }

    public void ChangeLanguageClickEvent()
    {
        Welsano.Audio.AudioManager.Instance.PlayButtonClickedSound();
        LanguageScreen.instance.EnableDisableObject(true);

        isLangPopupShown = true;
    }

    public void QuitClickEvent()
    {
        Application.Quit();
    }

    /// <summary>
    /// Quitting is the confirm action of the exit popup that BackEvent opens with this component.
    /// </summary>
    public void PopupCallback()
    {
        Application.Quit();
    }

    void OnLanguagePopupClosed()
    {
        // Clearing the flag lets Escape show the exit popup again.
        isLangPopupShown = false;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !isLangPopupShown) // back button
        {
            BackEvent();
        }
    }

    void BackEvent()
    {
        PopupScreen.Instance.DisplayPopupClickEvent(
            LocalizationManager.Instance.GetValueForKey("EXIT_GAME_TITLE"),
            LocalizationManager.Instance.GetValueForKey("EXIT_GAME_BODY"),
            this,
            isNoButtonHide: false
        );
    }

    #endregion

    #region Fcebook
    /// <summary>
    /// Detaches itself first so it runs only once per subscription, then starts a read-permission
    /// login if Facebook has no logged-in user.
    /// </summary>
    private void HandleOnFacebookInitialized(bool result)
    {
        FBManager.Instance.OnFacebookInitialized -= HandleOnFacebookInitialized;

        if (!FBManager.Instance.IsLoggedIn())
        {
            FBManager.Instance.LoginWithReadPerm();
        }
    }
    /// <summary>
    /// Both profile handlers are detached together, so whichever of loaded or error fires first
    /// removes the other too. The profile values are not read; only the buttons are re-enabled.
    /// </summary>
    private void HandleOnFacebookProfileLoaded(string accToken, string fbId, string fbEmail, string fbUsername)
    {
        FBManager.Instance.OnFacebookProfileLoaded -= HandleOnFacebookProfileLoaded;
        FBManager.Instance.OnFacebookProfileError -= HandleOnFacebookProfileError;

        playNowBtn.interactable = true;
        loginBtn.interactable = true;
    }

    private void HandleOnFacebookProfileError(int errorCode)
    {
        FBManager.Instance.OnFacebookProfileLoaded -= HandleOnFacebookProfileLoaded;
        FBManager.Instance.OnFacebookProfileError -= HandleOnFacebookProfileError;
        
        // Hands a retry to GameManager with code 0; the retry starts a new read-permission login,
        // but the profile handlers are no longer attached.
        GameManager.Instance.Response_ErrorRetry(0,
            () => {
                FBManager.Instance.LoginWithReadPerm();
            }
        );
    }
    #endregion
}
