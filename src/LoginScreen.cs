/*
 * Runs the email and Facebook sign-in panel and the slide-out side menu. LoginScreen checks the
 * typed credentials and sends a PUT login request. For Facebook it waits for the SDK to report a
 * profile and then sends a Facebook login request. On success it passes the parsed response to the
 * game data's logged state and switches the game to state 3. Both classes register a static
 * instance in Awake and subscribe to ActionEvents.OnLoadGameData to load their default sprites
 * from Resources. MenuScreen slides its RectTransform in from x = -900 with DOTween; each menu
 * button opens another screen, snaps the menu back to hidden and disables the chapter screen half
 * a second later.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Welsano;
using ThirdParty.Facebook;
using Welsano.Localization;
using ThirdParty.Analytics;
using Assets.Scripts.Api;
using UnityEngine.Events;
using Assets.Scripts.Helpers;
using Welsano.Audio;

public class LoginScreen : MonoBehaviour
{
    [SerializeField]
    private Button fbBtn;

    [SerializeField]
    private GameObject orTxt;


    /// <summary>
    /// Assigned in Awake; other screens open this panel through it, so it stays null until this
    /// object has run Awake.
    /// </summary>
    public static LoginScreen instance;
    public Image bg;
    public Image imgLogo;
    public AspectRatioFitter logoRatio;
    public Text txtFacebook;
    public CustomizeUI closeButton;
    public InputField inputEmailAddress;
    public InputField inputPassword;

    private void Awake()
    {
        instance = this;
        // The static event keeps a reference to this instance, so OnLoadGameData still runs after
        // the next line deactivates the panel.
        ActionEvents.OnLoadGameData += OnLoadGameData;
        EnableDisableObject(false);
    }

    private void OnLoadGameData()
    {
        bg.sprite = Resources.Load<Sprite>("Default/" + "homepage-background");
        txtFacebook.text = "Login with Facebook";
        imgLogo.sprite = Resources.Load<Sprite>("Default/" + "logo");
        if (imgLogo.sprite != null)
        {
            // The float cast keeps the fraction: an 800x600 logo gives 1.333, where integer
            // division would give 1. If the sprite did not load, the previous ratio is kept.
            logoRatio.aspectRatio = (float)imgLogo.sprite.texture.width / imgLogo.sprite.texture.height;
        }

        closeButton.UpdateColors();
    }

    public void EnableDisableObject(bool value)
    {
        this.gameObject.SetActive(value);
    }


    /// <summary>
    /// Both fields must be non-empty and the password at least four characters: "abc" is rejected
    /// and "abcd" passes. Each failure shows a localized error popup and returns before the loading
    /// panel is shown or any request is sent.
    /// </summary>
    public void SignInWithWelsanoAccountClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        string _email = inputEmailAddress.text.ToString();
        string _password = inputPassword.text.ToString();

        if (string.IsNullOrEmpty(_email) || string.IsNullOrEmpty(_password))
        {
            PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("ERROR", false),
                        LocalizationManager.Instance.GetValueForKey("EMAIL_OR_PASSWORD_CANT_BE_EMPTY", false), this, true, true);
            return;
        }

        if (_password.Length < 4)
        {
            PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("ERROR", false),
                        LocalizationManager.Instance.GetValueForKey("PASSWORD_TOO_SHORT", false), this, true, true);
            return;
        }

        // The loading panel is shown only after validation passes, and the response handler hides
        // it again on failure.
        LoadingPanel.instance.EnableDisableObject(true, true);
        _SignInWithWelsanoccount(_email, _password);
    }

    private void _SignInWithWelsanoccount(string _email, string _pwd)
    {

        // The body carries the typed email and password together with the advertising ID and the
        // social-platform user ID, and the headers come from the game data's auth dictionary.
        CSRequestHelper requestHelper = new CSRequestHelper()
        {

            Uri = RestApi.getAPI_welsanoUserLogin(false),
            Method = "PUT",
            Headers = GameManager.Instance.getGameData().buildAuthDict(),
            Body = new LoginResponse.WelsanoLoginInputParams()
            {
                email = _email,
                password = _pwd,
                adId = AdvertisingID.getAdvertisingID(),
                gameCenterId = SocialManager.SharedInstance.GetUserID()
            }
        };

        ClientServerManager.SendServerCall<string>(
            requestHelper,
            delegate (string response)
            {
                // The loading panel and its splash stay visible while the response is parsed and
                // the game switches state.
                LoadingPanel.instance.EnableDisableObject(true);
                LoadingPanel.instance.EnableSplashBackground(true);
                // get data
                var jsonResponseObject = JsonUtility.FromJson<LoginResponse.RootObject>(response);
                // SetLoggedState decides success from the parsed response. On success the fields
                // are cleared, so the next time the panel opens it shows no earlier credentials.
                if (GameManager.Instance.getGameData().SetLoggedState(jsonResponseObject))
                {
                    GameManager.Instance.SwitchTo(3);
                    EnableDisableObject(false);
                    inputEmailAddress.text = string.Empty;
                    inputPassword.text = string.Empty;
                }
                else
                {
                    // Only the first server error is shown. If the error list is null or empty, no
                    // popup appears and only the loading panel is hidden.
                    if (jsonResponseObject.errors != null && jsonResponseObject.errors.Count > 0)
                    {
                        PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("ERROR", false), jsonResponseObject.errors[0], this, true, true);

                    }
                    LoadingPanel.instance.EnableDisableObject(false);
                }
            },
            true
        );
    }




    /// <summary>
    /// Handlers are attached per click and removed in both outcome handlers, so a single Facebook
    /// result is handled once. Clicking again before a result arrives replaces the earlier pair.
    /// </summary>
    public void LoginWithFacebookClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
       
        FBManager.Instance.OnFacebookProfileLoaded -= LoginUserWithFB;
        FBManager.Instance.OnFacebookProfileError -= HandleOnFacebookProfileError;
        FBManager.Instance.OnFacebookProfileLoaded += LoginUserWithFB;
        FBManager.Instance.OnFacebookProfileError += HandleOnFacebookProfileError;
        // This starts the Facebook login; its outcome arrives later through one of the two events
        // attached just above.
        FBManager.Instance.LoginWithReadPerm();


    }


    /// <summary>
    /// Swaps this panel for the password recovery screen without touching any game state.
    /// </summary>
    public void RecoverAPasswordClickEvent()
    {
        RecoverPasswordScreen.instance.EnableDisableObject(true);
        EnableDisableObject(false);
    }

    public void CloseClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
        EnableDisableObject(false);
    }

    private void LoginUserWithFB(string accToken, string fbID, string fbEmail, string fbUsername)
    {
        //Handle if login FB is successful
        FBManager.Instance.OnFacebookProfileLoaded -= LoginUserWithFB;
        FBManager.Instance.OnFacebookProfileError -= HandleOnFacebookProfileError;

        // The four profile values from the Facebook SDK are forwarded unchanged to the server
        // login request.
        _LoginUserWithFB(accToken, fbID, fbEmail, fbUsername);
    }

    private void HandleOnFacebookProfileError(int arg0)
    {
        //Handle if loging FB fail
        FBManager.Instance.OnFacebookProfileLoaded -= LoginUserWithFB;
        FBManager.Instance.OnFacebookProfileError -= HandleOnFacebookProfileError;
        // A profile error is only logged with its numeric code; no popup is shown and the loading
        // panel is not changed here.
        Debug.Log("HandleOnFacebookProfileError = " + arg0);
    }

    private void _LoginUserWithFB(string accToken, string fbID, string fbEmail, string fbUsername)
    {
        // Same request shape as the email login, except the body sends the Facebook ID, email,
        // username and access token instead of a password.
        CSRequestHelper requestHelper = new CSRequestHelper()
        {

            Uri = RestApi.getAPI_FbLoginUser(),
            Method = "PUT",
            Headers = GameManager.Instance.getGameData().buildAuthDict(),
            Body = new LoginResponse.FBInputParams()
            {
                facebook_id = fbID,
                email = fbEmail,
                adId = AdvertisingID.getAdvertisingID(),
                username = fbUsername,
                accessToken = accToken,
                gameCenterId = SocialManager.SharedInstance.GetUserID()
            }
        };

        ClientServerManager.SendServerCall<string>(
            requestHelper,
            delegate (string response)
            {
                LoadingPanel.instance.EnableDisableObject(true);
                LoadingPanel.instance.EnableSplashBackground(true);
                // get data
                var jsonResponseObject = JsonUtility.FromJson<LoginResponse.RootObject>(response);

                // On failure with errors, the shared error display is used and the loading panel
                // is left to it. On failure without errors, the panel and its splash are hidden here.
                if (GameManager.Instance.getGameData().SetLoggedState(jsonResponseObject))
                {
                    // Unlike the email path, there are no input fields to clear here.
                    GameManager.Instance.SwitchTo(3);
                    EnableDisableObject(false);
                }
                else if (GameManager.Instance.Response_HasErrors(jsonResponseObject))
                {
                    GameManager.Instance.Response_ShowErrors("getAPI_FbLoginUser", jsonResponseObject);
                    return;
                }
                else
                {
                    LoadingPanel.instance.EnableSplashBackground(false);
                    LoadingPanel.instance.EnableDisableObject(false);
                }
            },
            true
        );
    }
}

public class MenuScreen : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the account screen and other screens reach the menu through this reference.
    /// </summary>
    public static MenuScreen instance;

	[SerializeField]
	private RectTransform rectTransform;
    public AspectRatioFitter bgRatio;
    public AspectRatioFitter logoRatio;
    public Image bg;
    public Image logo;
    /// <summary>
    /// Each panel is shown or hidden from its matching flag below whenever game data loads.
    /// </summary>
    public GameObject memoriesPanel, dressupPanel, coinsPanel;
    /// <summary>
    /// These flags are hidden from the Inspector and are read only when game data loads, or for
    /// coins, on each player-info update.
    /// </summary>
    [HideInInspector]
    public bool isMemoriesEnabled = false;
    [HideInInspector]
    public bool isDressupEnabled = false;
    [HideInInspector]
    public bool isCoinsEnabled = false;
    public Text txtEnergy;
    public Image imgEnergyFillBar;
    public Text txtEnergyPremium;
    public Image imgEnergyPremiumFillBar;
    public Text txtCoins;
    /// <summary>
    /// Static and shared by all instances. UpdatePlayerInfo divides by it, so it must be positive
    /// before the first call.
    /// </summary>
    public static int maxDaily;
    public static int startEnergy;
    public CanvasGroup canvasGroup;
    /// <summary>
    /// The resting position while the menu is closed. OpenMenuScreen tweens x from here to 0, and
    /// every close path snaps or tweens back to it.
    /// </summary>
    private Vector2 hiddenPosition = new Vector2(-900, 0);

    private void Awake()
    {
        instance = this;
        ActionEvents.OnLoadGameData += OnLoadGameData;
        ActionEvents.OnLogoutPlayer += OnLogoutPlayer;
        EnableDisableObject(false);
    }

    public void EnableDisableObject(bool value)
    {
        this.gameObject.SetActive(value);
    }

    private void OnLogoutPlayer()
    {
        EnableDisableObject(false);
    }

    /// <summary>
    /// Activates the menu, loads its sprites and resets it to the hidden position. It then applies
    /// the three panel flags and deactivates the menu again, so every data load leaves the menu
    /// closed.
    /// </summary>
    private void OnLoadGameData()
    {
        EnableDisableObject(true);
        bg.sprite = Resources.Load<Sprite>("Default/" + "chapter-background");
        if (bg.sprite != null)
        {
            bgRatio.aspectRatio = (float)bg.sprite.texture.width / bg.sprite.texture.height;
        }

        logo.sprite = Resources.Load<Sprite>("Default/" + "logo");

        rectTransform.anchoredPosition = hiddenPosition;
        memoriesPanel.SetActive(isMemoriesEnabled);
        dressupPanel.SetActive(isDressupEnabled);
        coinsPanel.SetActive(isCoinsEnabled);

        EnableDisableObject(false);
    }

    /// <summary>
    /// Example: energyDaily 12 with maxDaily 20 gives the text "12/20" and a fill of 0.6. Premium
    /// energy is scaled against 3000, so 1500 fills half the bar. Unity clamps fillAmount to the 0
    /// to 1 range, so values above 3000 show a full bar.
    /// </summary>
    public void UpdatePlayerInfo(int energyDaily, int energyPremium, int coins)
    {
        txtEnergy.text = energyDaily + "/" + maxDaily;
        imgEnergyFillBar.fillAmount = (float)energyDaily / (float)maxDaily;
        txtEnergyPremium.text = energyPremium.ToString();
        imgEnergyPremiumFillBar.fillAmount = energyPremium / 3000.0f;

        if (isCoinsEnabled)
        {
            txtCoins.text = coins.ToString();
        }
    }

    public void OpenMenuScreen()
    {
        EnableDisableObject(true);
        // Tweens from the current anchored position, which is normally hiddenPosition, to x = 0
        // over 0.4 s with an ease-out.
        rectTransform.DOAnchorPosX(0, 0.4f).SetEase(Ease.OutQuad);
    }

    public void MenuScreenClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
        // Methods called with Invoke are found by their string name, so renaming
        // UpdateOpenChildObject or WaitAndDisable silently breaks these delayed calls.
        ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
        rectTransform.DOAnchorPosX(hiddenPosition.x, 0.2f).SetEase(Ease.InQuad);
        // The 0.25 s delay is longer than the 0.2 s slide-out, so the tween finishes before the
        // object is deactivated.
        Invoke("WaitAndDisable", 0.25f);
    }

    public void WaitAndDisable()
    {
        EnableDisableObject(false);
        // Snapping back to the hidden position ensures the next OpenMenuScreen slides in from x =
        // -900.
        rectTransform.anchoredPosition = hiddenPosition;
    }

    public void ChaptersClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
    }

    public void BankClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        // The menu snaps to hidden without a tween, and the chapter screen stays active for
        // another 0.5 s while the bank screen opens over it.
        InAppPurchaseScreen.instance.OpenBankScreen(false);
        rectTransform.anchoredPosition = hiddenPosition;
        EnableDisableObject(false);
        Invoke("DisableChapterScreenWithDelay", 0.5f);

        // Records a "bank" content event with an empty second value.
        AnalyticsManager.Instance.TrackContentEvent("bank", string.Empty);
    }

    public void FreeApClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        // Chest rewards are loaded before the screen opens, and the chapter screen's chest
        // animation is turned off.
        FreeApScreen.instance.LoadChestRewards();
        FreeApScreen.instance.OpenFreeAppScreen();
        rectTransform.anchoredPosition = hiddenPosition;
        EnableDisableObject(false);
        ChapterScreen.instance.chestAnimation.SetActive(false);
        Invoke("DisableChapterScreenWithDelay", 0.5f);
    }

    public void MemoriesClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        PicturePageScreen.instance.OpenPictureScreen();
        rectTransform.anchoredPosition = hiddenPosition;
        EnableDisableObject(false);
        Invoke("DisableChapterScreenWithDelay", 0.5f);
    }

    public void DressUpClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        Assets.Scripts.DressUp.DressUpScreen.instance.OpenDressUpScreen(false);
        rectTransform.anchoredPosition = hiddenPosition;
        EnableDisableObject(false);
        Invoke("DisableChapterScreenWithDelay", 0.5f);
    }

    public void OurGamesClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        rectTransform.anchoredPosition = hiddenPosition;
        EnableDisableObject(false);

        // Opens a fixed store page outside the app through Application.OpenURL after hiding the
        // menu.
        string _url = "https://play.google.com/store/apps/dev?id=YOUR_DEVELOPER_ID";
        Application.OpenURL(_url);
    }

    public void ActuLinkClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
        rectTransform.anchoredPosition = hiddenPosition;
        EnableDisableObject(false);
        // The link is read from the loaded big config, so that config must be present when the
        // button is pressed.
        Application.OpenURL(GameManager.Instance.getGameData().GetBigConfig().payload.links.actu);
    }

    /// <summary>
    /// Called only through Invoke by its string name from the menu buttons above.
    /// </summary>
    private void DisableChapterScreenWithDelay()
    {
        ChapterScreen.instance.EnableDisableObject(false);
    }

    void Update()
    {
        // Update runs only while the menu is active. On Android, Unity also reports the back
        // button as KeyCode.Escape.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            MenuScreenClickEvent();
        }
    }
}
