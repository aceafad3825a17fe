/*
 * Runs the account sign-up screen, which registers either by email and password or through
 * Facebook. It starts inactive; when game data loads it sets its background and logo and parks
 * itself one canvas height below centre. OpenSignUpWelsanoAccount slides it up by the screen
 * height with iTween while fading its CanvasGroup in. Both sign-up paths post to the server with
 * the game data's auth headers and show the loading panel while waiting. On a logged state they
 * update energy and coins and return to the account screen. Closing slides and fades the panel
 * out, then after 0.75 s resets its position and deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;
using Welsano;
using Welsano.Localization;
using Welsano.Audio;
using ThirdParty.Facebook;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using UnityEngine.Events;

public class SignupWelsanoAccount : MonoBehaviour
{
    [SerializeField]
    private Image imgLogo;
    [SerializeField]
    private Button fbBtn;
    [SerializeField]
    private GameObject orTxt;

    public static SignupWelsanoAccount instance;

    /// <summary>
    /// Holds the off-screen y set in OnLoadGameData. WaitAndDisable and the Escape handler restore
    /// localPosition to it, so the next upward slide starts from the same place.
    /// </summary>
    float startingPos;

    public Image bg;
    public InputField inputEmailAddress;
    public InputField inputPassword;
    public InputField inputNameOfCharacter;

    public CanvasGroup canvasGroup;

    private void Awake()
    {
        instance = this;

        ActionEvents.OnLoadGameData += OnLoadGameData;
        ActionEvents.OnLogoutPlayer += OnLogoutPlayer;

        EnableDisableObject(false);
    }

    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);
    }

    void OnLoadGameData()
    {
        bg.sprite = Resources.Load<Sprite>("Default/homepage-background");

        imgLogo.sprite = Resources.Load<Sprite>("Default/logo");
        if (imgLogo.sprite != null)
        {
            imgLogo.GetComponent<AspectRatioFitter>().aspectRatio = (float)imgLogo.sprite.texture.width / (float)imgLogo.sprite.texture.height;
        }

        // A negative canvas height puts the panel one full canvas below centre, e.g. a canvas 1920
        // high gives y -1920.
        startingPos = -ChapterScreen.canvas.rect.height;
        transform.localPosition = new Vector2(0, startingPos);
    }

    void OnLogoutPlayer()
    {
        EnableDisableObject(false);
    }

    public void SignUpWithWelsanoAccountClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        string _email = inputEmailAddress.text;
        string _pwd = inputPassword.text;
        string _username = inputNameOfCharacter.text;

        // Email and password must be non-empty, and the password must be at least 4 characters, so
        // "abc" is rejected. The character name may be empty and is sent as it is.
        if (string.IsNullOrEmpty(_email) || string.IsNullOrEmpty(_pwd))
        {
            PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("ERROR"), LocalizationManager.Instance.GetValueForKey("EMAIL_OR_PASSWORD_CANT_BE_EMPTY"), this, true, true);
        }
        else if (_pwd.Length < 4)
        {
            PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("ERROR"), LocalizationManager.Instance.GetValueForKey("PASSWORD_TOO_SHORT"), this, true, true);
        }
        else
        {
            _SignupWithWelsanoAccount(_email, _pwd, _username);
        }
    }

    private void _SignupWithWelsanoAccount(string _email, string _pwd, string _username)
    {
        LoadingPanel.instance.EnableDisableObject(true, true);

        CSRequestHelper currentRequest = new CSRequestHelper()
        {
            Uri = RestApi.getAPI_welsanoUserLogin(false),
            Method = "POST",
            Headers = GameManager.Instance.getGameData().buildAuthDict(),
            Body = new LoginResponse.WelsanoSignupInputParams()
            {
                email = _email,
                password = _pwd,
                username = _username,
                adId = AdvertisingID.getAdvertisingID(),
                gameCenterId = SocialManager.SharedInstance.GetUserID()
            }
        };

        ClientServerManager.SendServerCall<string>(currentRequest, (response) =>
        {
            LoadingPanel.instance.EnableDisableObject(false);

            var rootObject = JsonUtility.FromJson<LoginResponse.RootObject>(response);

            // SetLoggedState decides success from the response. If it returns false and the errors
            // list is null or empty, no popup appears; only the loading panel is hidden.
            if (GameManager.Instance.getGameData().SetLoggedState(rootObject))
            {
                GameManager.Instance.getGameData().UpdateEnergyInfo(
                    rootObject.session.avatar.energy_daily, rootObject.session.avatar.energy_premium, rootObject.session.avatar.coins);
                MyAccountScreen.instance.EnableDisableObject(true);
                MyAccountScreen.instance.CustomInit();
                EnableDisableObject(false);

                // The inputs are cleared only after success, so a failed attempt keeps what the
                // player typed.
                inputEmailAddress.text = string.Empty;
                inputPassword.text = string.Empty;
                inputNameOfCharacter.text = string.Empty;
            }
            else if (rootObject.errors != null && rootObject.errors.Count > 0)
            {
                PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("ERROR"), rootObject.errors[0], this, true, true);
            }
        });
    }

    public void SignUpWithFacebookClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        // The handler is removed again inside LoginUserWithFB, so it stays attached only until a
        // profile arrives.
        FBManager.Instance.OnFacebookProfileLoaded += LoginUserWithFB;
        FBManager.Instance.LoginWithReadPerm();
    }

    public void OpenSignUpWelsanoAccount()
    {
        EnableDisableObject(true);

        canvasGroup.alpha = 0;

        // The slide starts after 0.12 s and lasts 0.5 s. The fade from 0 to 1 starts at 0.2 s,
        // calls ChangeMotionBlur on each update, and then OnCompleteBlur sets alpha to exactly 1.
        iTween.MoveBy(gameObject, iTween.Hash(
            "y", Screen.height, "delay", 0.12f, "easeType", "easeOutQuad", "time", 0.5f, "ignoretimescale", true));

        iTween.ValueTo(gameObject, iTween.Hash(
           "from", 0, "to", 1f, "delay", 0.2f, "time", 0.3f, "onupdate", "ChangeMotionBlur", "onupdatetarget", gameObject, "oncomplete", "OnCompleteBlur", "oncompleteparams", 1));
    }


    public void CloseClickEvent()
    {
        // The account screen is activated at once, before the exit animation starts.
        MyAccountScreen.instance.EnableDisableObject(true);
        MyAccountScreen.instance.CustomInit();
        

        iTween.MoveBy(gameObject, iTween.Hash(
            "y", -Screen.height, "easeType", "easeInQuad", "time", 0.5f, "ignoretimescale", true));

        iTween.ValueTo(gameObject, iTween.Hash(
            "from", 1, "to", 0f, "time", 0.25f, "onupdate", "ChangeMotionBlur", "onupdatetarget", gameObject, "oncomplete", "OnCompleteBlur", "oncompleteparams", 0));

        // The 0.75 s delay covers the 0.5 s slide before the position is reset and the object
        // deactivated.
        Invoke("WaitAndDisable", 0.75f);
    }


    public void WaitAndDisable()
    {
        transform.localPosition = new Vector2(0, startingPos);
        EnableDisableObject(false);
    }


    void ChangeMotionBlur(float newValue)
    {
        canvasGroup.alpha = newValue;
    }

    /// <summary>
    /// Receives the oncompleteparams value, 1 after opening and 0 after closing, so alpha ends on
    /// an exact value whatever the last update gave.
    /// </summary>
    void OnCompleteBlur(int value)
    {
        canvasGroup.alpha = value;
    }

    void LoginUserWithFB(string accToken, string fbID, string fbEmail, string fbUsername)
    {
        FBManager.Instance.OnFacebookProfileLoaded -= LoginUserWithFB;

        LoadingPanel.instance.EnableDisableObject(true, false);

        _LoginUserWithFB(accToken, fbID, fbEmail, fbUsername);
    }

    private void _LoginUserWithFB(string accToken, string fbID, string fbEmail, string fbUsername)
    {
        CSRequestHelper currentRequest = new CSRequestHelper()
        {
            Uri = RestApi.getAPI_FbRegisterUser(false),
            Method = "POST",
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

        ClientServerManager.SendServerCall<string>(currentRequest, (response) =>
        {
            LoadingPanel.instance.EnableDisableObject(false);

            var rootObject = JsonUtility.FromJson<LoginResponse.RootObject>(response);

            if (GameManager.Instance.getGameData().SetLoggedState(rootObject))
            {
                GameManager.Instance.getGameData().UpdateEnergyInfo(
                    rootObject.session.avatar.energy_daily, rootObject.session.avatar.energy_premium, rootObject.session.avatar.coins);

                // Of the two sign-up paths, only the Facebook one passes the session's ads data to
                // GameManager.
                GameManager.Instance.UpdateSessionAdsData(rootObject.session.ads);

                MyAccountScreen.instance.EnableDisableObject(true);
                MyAccountScreen.instance.CustomInit();
                EnableDisableObject(false);
            }
            else
            {
                InfoPanel.instance.ShowErrorMessage("SHOW THE ERROR MESSAGE TO USER!!!");
            }
        });
    }

    void Update()
    {
        // Escape skips the animation. It opens the support screen, snaps the panel back to its
        // starting position and deactivates it at once.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SupportScreen.instance.EnableDisableObject(true);
            transform.localPosition = new Vector2(0, startingPos);
            EnableDisableObject(false);
        }
    }
}
