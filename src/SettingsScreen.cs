/*
 * Drives a settings panel that slides in from above. It is a singleton that starts inactive; when
 * game data loads it syncs its music and effects toggles from AudioManager and parks itself at
 * hiddenPosition. OpenSettingsScreen activates it, tweens it to y 0 with DOTween and fills the
 * account menu label with the username. The username is fetched from the server when game data has
 * none. Closing paths tween back to hiddenPosition and use Invoke to deactivate after 0.45 s,
 * which gives the 0.3 s tween time to finish. Logout resets the stored user, logs out of Facebook,
 * raises the logout event and switches to the splash state.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Welsano;
using Welsano.Audio;
using ThirdParty.Facebook;
using Welsano.Localization;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using Welsano.Helpers;
using UnityEngine.Events;

public class SettingsScreen : MonoBehaviour
{
    public static SettingsScreen instance;

    [SerializeField]
    private GameObject iPhoneXPadding;

    [SerializeField]
    private RectTransform rectTransform;

    [SerializeField]
    private GameObject quitBtn;

    [SerializeField]
    private GameObject logoutSeparator;

    [SerializeField]
    private Text menuItemMyAccounts;
    
    public Toggle musicToggle;
    public Toggle backgroundEffectToggle;

    RectTransform canvas;
    public CanvasGroup canvasGroup;
    /// <summary>
    /// Set when the component is created, so the off-screen offset is the screen height at that
    /// moment. WaitAndDisable and OnLoadGameData snap the panel back to it.
    /// </summary>
    Vector2 hiddenPosition = new Vector2(0, Screen.height);

    private void Awake()
    {
        instance = this;

        ActionEvents.OnLogoutPlayer += OnLogoutPlayer;
        ActionEvents.OnLoadGameData += OnLoadGameData;
        
        EnableDisableObject(false);

        quitBtn.SetActive(false);
        logoutSeparator.SetActive(false);
        
        iPhoneXPadding.SetActive(Utils.CheckIfSeriesX());
    }

    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);
    }

    /// <summary>
    /// Opening reuses OpenSettingsScreen. Closing runs the same slide and delayed disable as
    /// SettingsScreenClickEvent, but with an InQuad ease.
    /// </summary>
    private void EnableDisableObjectWithAnimation(bool value)
    {
        if (value == true)
        {
            OpenSettingsScreen();
        }
        else
        {
            rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f, false).SetEase(Ease.InQuad);
            Invoke("WaitAndDisable", 0.45f);
        }
    }

    void OnLogoutPlayer()
    {
        EnableDisableObject(false);
    }

    void OnLoadGameData()
    {
        musicToggle.isOn = AudioManager.Instance.IsMusicEnabled();
        backgroundEffectToggle.isOn = AudioManager.Instance.IsSfxEnabled();

        rectTransform.anchoredPosition = hiddenPosition;
    }

    public void SettingsScreenClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
       
        // Calls the chapter screen's UpdateOpenChildObject by name after 0.15 s, while this panel
        // is still sliding away.
        ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
        rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f, false).SetEase(Ease.OutQuad);
        Invoke("WaitAndDisable", 0.45f);
    }

    public void MyAccountClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        MyAccountScreen.instance.OpenMyAccountScreen();
        MyAccountScreen.instance.CustomInit();

        SupportScreen.instance.EnableDisableObject(false);
        SupportSubScreen.instance.EnableDisableObject(false);
        EnableDisableObjectWithAnimation(false);

        // The chapter screen is deactivated at 0.5 s, just after this panel's own 0.45 s disable,
        // so it stays active while the panel slides out.
        Invoke("DisableChapterScreenWithDelay", 0.5f);
    }


    public void SupportClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        SupportScreen.instance.OpenSupportScreen();
        EnableDisableObjectWithAnimation(false);

        Invoke("DisableChapterScreenWithDelay", 0.5f);
    }

    public void LogoutClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        // The user data is reset before the logout event is raised, so OnLogoutPlayer and other
        // listeners run after the persistent user is cleared.
        GameManager.Instance.getGameData().ResetPersistentUser(true);

        FBManager.Instance.LogoutUser();

        ActionEvents.LogoutPlayer();

        GameManager.Instance.SwitchTo(GameManager.GAMESTATE_SPLASH);
    }

    ////////////////////// Toggle Music Event /////////
    public void EnableMusicClickEvent()
    {
        AudioManager.Instance.ToggleMusicSettings();

        AudioManager.Instance.PlayButtonClickedSound();
    }

    /////////////////// Toggle Background Effect 
    public void EnableBackgroundClickEvent()
    {
        AudioManager.Instance.ToggleSfxSettings();

        AudioManager.Instance.PlayButtonClickedSound();
    }

    public void QuitClickEvent()
    {
        Application.Quit();
    }

    //////////// ANIMATION TRANSITIONS

    public void OpenSettingsScreen()
    {
        EnableDisableObject(true);

        rectTransform.DOAnchorPosY(0, 0.3f, false).SetEase(Ease.InQuad);

        LoadUserName();
    }

    void LoadUserName()
    {
        // The server is asked only when no username is cached. The callback stores the trimmed
        // name, so later openings use the cached branch unless that name trimmed to empty.
        if (string.IsNullOrEmpty(GameManager.Instance.getGameData().Username))
        {
            CSRequestHelper currentRequest = new CSRequestHelper()
            {
                Uri = RestApi.getAPI_GetUserName(GameManager.Instance.getGameData().GetAvatarId()),
                Method = "GET",
                Headers = GameManager.Instance.getGameData().buildAuthDict()
            };

            ClientServerManager.SendServerCall<string>(currentRequest, (response) =>
            {
                var rootObject = JsonUtility.FromJson<GetUserName.RootObject>(response);

                // A logged-out or error response returns early, leaving the label with whatever
                // text it held before.
                if (GameManager.Instance.Response_IsLoggedOut(rootObject))
                    return;
                else if (GameManager.Instance.Response_HasErrors(rootObject))
                {
                    GameManager.Instance.Response_ShowErrors("getAPI_GetUserName", rootObject);
                    return;
                }

                GameManager.Instance.getGameData().Username = rootObject.payload.username.Trim();

                if (string.IsNullOrEmpty(GameManager.Instance.getGameData().Username))
                {
                    menuItemMyAccounts.text = LocalizationManager.Instance.GetValueForKey("ACCOUNT_TITLE");
                }
                else
                {
                    // The name is added after the title, in parentheses and wrapped in italic
                    // rich-text tags.
                    menuItemMyAccounts.text = LocalizationManager.Instance.GetValueForKey("ACCOUNT_TITLE") + " <i>(" + GameManager.Instance.getGameData().Username + ")</i>";
                }
            });
        }
        else
        {
            menuItemMyAccounts.text = LocalizationManager.Instance.GetValueForKey("ACCOUNT_TITLE") + " <i>(" + GameManager.Instance.getGameData().Username + ")</i>";
        }

    }

    void WaitAndDisable()
    {
        rectTransform.anchoredPosition = hiddenPosition;
        EnableDisableObject(false);
    }

    void DisableChapterScreenWithDelay()
    {
        ChapterScreen.instance.EnableDisableObject(false);
    }

    void Update()
    {
        // Update runs only while the panel is active, so Escape closes it through the same path as
        // the close button.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SettingsScreenClickEvent();
        }
    }
}
