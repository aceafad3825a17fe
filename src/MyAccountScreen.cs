/*
 * Shows the player's account screen. It lists avatar ID, email and app version, edits the
 * username, and opens the login, signup, language, settings and menu screens. It can also delete
 * the account. Awake registers a static instance, caches the RectTransform and subscribes to the
 * load-data and logout events. The screen opens by sliding up from y = -400 while fading in, and
 * closes in reverse. When closing, it re-enables the chapter screen and deactivates itself 0.75 s
 * later through Invoke. Each server call builds a CSRequestHelper with the game data's auth
 * headers and parses the JSON reply. It stops on a logged-out or error response; otherwise it
 * copies the session's energy, coins and ads data into GameManager.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Welsano;
using Assets.Scripts.Helpers;
using Assets.Scripts.Api;
using Welsano.Localization;
using ThirdParty.Facebook;
using Welsano.Helpers;
using Welsano.Audio;

public class MyAccountScreen : MonoBehaviour
{
    public static MyAccountScreen instance;

    private RectTransform rectTransform;
    /// <summary>
    /// Set when the language screen opens and cleared by OnLanguagePopupClosed; while it is true,
    /// Escape does not close this screen.
    /// </summary>
    private bool isLangPopupShown = false;

    [SerializeField]
    private GameObject mergeAccountSection;
    public Image flag;
    public Text Language;
    public Image bg;
    public Image imgLogo;
    public AspectRatioFitter logoRatio;
    public Text textMyInformation;
    public Text textChangeNameInformation;
    public InputField inputFieldUserName;
    public CanvasGroup canvasGroup;
    public Toggle deleteAccountThisGame;
    public Toggle deleteAccountAllGames;

    private Vector2 hiddenPosition = new Vector2(0, -400);

    private void Awake()
    {
        instance = this;
        rectTransform = GetComponent<RectTransform>();

        ActionEvents.OnLoadGameData += OnLoadGameData;
        ActionEvents.OnLogoutPlayer += OnLogoutPlayer;

        EnableDisableObject(false);
    }

    /// <summary>
    /// Runs on every activation. A user ID of 0 counts as a guest: the merge section is shown and
    /// the all-games delete toggle is hidden; any other ID gets the reverse. The ID check sets
    /// mergeAccountSection again, so its result is the one that remains.
    /// </summary>
    void OnEnable()
    {
        mergeAccountSection.SetActive(GameManager.Instance.getGameData().IsGuestUser);

        if (GameManager.Instance.getGameData().GetUserId() == 0) // Guest user
        {
            mergeAccountSection.SetActive(true);
            deleteAccountAllGames.gameObject.SetActive(false);
        }
        else
        {
            mergeAccountSection.SetActive(false);
            deleteAccountAllGames.gameObject.SetActive(true);
        }

        if (GameManager.Instance != null)
        {
            inputFieldUserName.text = GameManager.Instance.getGameData().Username;
        }
    }

    public void EnableDisableObject(bool value)
    {
        this.gameObject.SetActive(value);
    }

    private void OnLoadGameData()
    {
        bg.sprite = Resources.Load<Sprite>("Default/" + "chapter-background");
        imgLogo.sprite = Resources.Load<Sprite>("Default/" + "logo");
        if (imgLogo.sprite != null)
        {
            logoRatio.aspectRatio = (float)imgLogo.sprite.texture.width / imgLogo.sprite.texture.height;
        }

        // The flag sprite is loaded from the Flags folder under the current locale code, and the
        // label shows that locale's language name.
        flag.sprite = Resources.Load<Sprite>("Flags/" + Utils.GetLocaleCode());
        Language.text = Utils.GetLanguageName(Utils.GetLocaleCode());

        // Placing the screen at the hidden position means the first OpenMyAccountScreen slides up
        // from y = -400.
        rectTransform.anchoredPosition = hiddenPosition;
    }

    public void LoadUserName()
    {
        CSRequestHelper requestHelper = new CSRequestHelper()
        {

            Uri = RestApi.getAPI_GetUserName(GameManager.Instance.getGameData().GetAvatarId()),
            Method = "GET",
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };

        ClientServerManager.SendServerCall<string>(
            requestHelper,
            delegate (string response)
            {
                // get data
                var jsonResponseObject = JsonUtility.FromJson<GetUserName.RootObject>(response);

                // A logged-out response is checked first and ends handling before errors or
                // session data are read.
                if (GameManager.Instance.Response_IsLoggedOut(jsonResponseObject))
                    return;

                if (GameManager.Instance.Response_HasErrors(jsonResponseObject))
                {
                    GameManager.Instance.Response_ShowErrors("getAPI_GetUserName", jsonResponseObject);
                    return;
                }

                GameManager.Instance.getGameData().UpdateEnergyInfo(
                    jsonResponseObject.session.avatar.energy_daily,
                    jsonResponseObject.session.avatar.energy_premium,
                    jsonResponseObject.session.avatar.coins
                );

                GameManager.Instance.UpdateSessionAdsData(jsonResponseObject.session.ads);

                GameManager.Instance.getGameData().Username = jsonResponseObject.payload.username;
                GameManager.Instance.getGameData().ChangePAPrice = jsonResponseObject.payload.price;
                inputFieldUserName.text = "" + jsonResponseObject.payload.username;

                if (GameManager.Instance.getGameData().ChangePAPrice <= 0)
                {
                    textChangeNameInformation.text = LocalizationManager.Instance.GetValueForKey("CHANGE_GAME_NAME_FREE_TEXT", false);
                }
                else
                {
                    // A price of 0 or less selects the free text. Otherwise "{{ price }}" in the
                    // template is replaced, so a price of 50 puts "50" into the sentence.
                    textChangeNameInformation.text = LocalizationManager.Instance.GetValueForKey("CHANGE_GAME_NAME_TEXT", false).Replace("{{ price }}", GameManager.Instance.getGameData().ChangePAPrice.ToString());
                }
            },
            true
        );
    }

    private void HandleOnLanguageChange(int selected)
    {
        AudioManager.Instance.PlayButtonClickedSound();
        // The selected index is used directly on the available-language list, so it must fall
        // within that list's range.
        string code = LangaugeList.langaugeList.availables[selected].code;
        Utils.SetLocaleCode(code);
    }

    public void ChangeLanguageClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
        LanguageScreen.instance.EnableDisableObject(true);
        isLangPopupShown = true;
    }

    private void OnLogoutPlayer()
    {
        EnableDisableObject(false);
    }

    public void MenuButtonClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
        MenuScreen.instance.EnableDisableObject(true);
    }

    public void SettingsButtonClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
        SettingsScreen.instance.EnableDisableObject(true);
    }

    public void OpenMyAccountScreen()
    {
        EnableDisableObject(true);
        // Alpha starts at 0 so the 0.3 s fade runs in step with the 0.3 s slide to y = 0.
        canvasGroup.alpha = 0;
        rectTransform.DOAnchorPosY(0, 0.3f).SetEase(Ease.InQuad);
        canvasGroup.DOFade(1, 0.3f);
    }

    public void CloseClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
        // The chapter screen is re-enabled before the slide-out so it is already active
        // underneath. Deactivation waits 0.75 s, longer than both the 0.3 s slide and the 0.4 s
        // fade.
        ChapterScreen.instance.EnableDisableObject(true);
        ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
        rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.OutQuad);
        canvasGroup.DOFade(0, 0.4f);
        Invoke("WaitAndDisable", 0.75f);

        PromoteGame.instance.DisplayPromoteData();
    }

    /// <summary>
    /// Same close path as CloseClickEvent, but with no click sound, a 0.5 s fade and no
    /// promote-data refresh.
    /// </summary>
    public void CloseFromLanguageScreen()
    {
        rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.OutQuad);
        canvasGroup.DOFade(0, 0.5f);
        Invoke("WaitAndDisable", 0.75f);

        ChapterScreen.instance.EnableDisableObject(true);
        ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
    }

    private void WaitAndDisable()
    {
        rectTransform.anchoredPosition = hiddenPosition;
        EnableDisableObject(false);
    }

    public void AlreadyWelsanoAccountClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
        // The login panel belongs to the title, whose state a log-in leaves for the chapter list.
        GameManager.Instance.SwitchTo(GameManager.GAMESTATE_TITLE);
        // The login panel is activated right away, and this screen deactivates 0.75 s later
        // through CloseWithDelay, which is called by name.
        LoginScreen.instance.EnableDisableObject(true);
        Invoke("CloseWithDelay", 0.75f);
    }

    public void DontHaveWelsanoClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
        SignupWelsanoAccount.instance.OpenSignUpWelsanoAccount();
        Invoke("CloseWithDelay", 0.75f);
    }



    private void CloseWithDelay()
    {
        EnableDisableObject(false);
    }

    public void DeleteAccountClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        string _url = string.Empty;
        // The all-games toggle is checked first, so if both toggles are on, the all-games deletion
        // is used. If neither is on, the URL stays empty and nothing happens.
        if (deleteAccountAllGames.isOn)
        {
            _url = RestApi.getAPI_deleteAccountAllGames();
        }
        else if (deleteAccountThisGame.isOn)
        {
            _url = RestApi.getAPI_deleteAccountThisGame();
        }

        if (_url != string.Empty)
        {
            PopupScreen.Instance.DisplayPopupClickEvent(
                LocalizationManager.Instance.GetValueForKey("WARNING_TITLE", false),
                LocalizationManager.Instance.GetValueForKey("WARNING_REMOVE_ACCOUNT_TEXT", false),
                delegate (int buttonID)
                {
                    // Only the confirm button with ID 1 sends the DELETE request; any other button
                    // dismisses the dialog without a request.
                    if (buttonID == 1)
                    {
                        CSRequestHelper requestHelper = new CSRequestHelper()
                        {
                            Uri = _url,
                            Method = "DELETE",
                            Headers = GameManager.Instance.getGameData().buildAuthDict()
                        };

                        ClientServerManager.SendServerCall<string>(
                            requestHelper,
                            delegate (string response)
                            {
                                var jsonResponseObject = JsonUtility.FromJson<LoginResponse.RootObject>(response);

                                if (jsonResponseObject.status == "success")
                                {
                                    OnUserDeleted();
                                }
                                else
                                {
                                    // Any status other than "success" offers a retry that calls
                                    // this method again from the start, so it reads the toggles
                                    // again and shows the confirmation again.
                                    GameManager.Instance.Response_ErrorRetry(0, DeleteAccountClickEvent);
                                }
                            },
                            true
                        );
                    }
                },
                false,
                true
            );
        }
    }

    /// <summary>
    /// Resets the saved user, logs out of Facebook and raises the logout event, which hides this
    /// screen and the menu, then switches the game to state 1.
    /// </summary>
    private void OnUserDeleted()
    {
        GameManager.Instance.getGameData().ResetPersistentUser(false);
        FBManager.Instance.LogoutUser();
        ActionEvents.LogoutPlayer();
        GameManager.Instance.SwitchTo(1);
    }

    public void CustomInit()
    {
        textMyInformation.text = BuildMyInformation();

        // Registered users get an extra email line in the info text, so its parent is made 50
        // units taller. The growth adds up on every call.
        if (GameManager.Instance.getGameData().GetUserId() != 0)
        {
            RectTransform tr = textMyInformation.transform.parent.GetComponent<RectTransform>();
            Vector2 sd = tr.sizeDelta;
            sd.y += 50;
            tr.sizeDelta = sd;
        }
    }

    public void UpdateUserName(InputField inputField)
    {
        // The trimmed text is compared with the stored name, so "  Ana " against "Ana" sends no
        // request and leaves the loading panel hidden.
        if (inputField.text.Trim() != GameManager.Instance.getGameData().Username)
        {
            LoadingPanel.instance.EnableDisableObject(true, false);
            _UpdateUserName(inputField);
        }
    }

    private void _UpdateUserName(InputField inputField)
    {
        CSRequestHelper requestHelper = new CSRequestHelper()
        {
            Uri = RestApi.postAPI_PostUpdateUserName(GameManager.Instance.getGameData().GetAvatarId(), inputField.text),
            Method = "PUT",
            Headers = GameManager.Instance.getGameData().buildAuthDict(),
            Body = new GetUserName.WelsanoChangeUserNameInputParams()
            {
                username = inputField.text.Trim()
            }
        };

        ClientServerManager.SendServerCall<string>(
            requestHelper,
            delegate (string response)
            {
                // get data
                var jsonResponseObject = JsonUtility.FromJson<GetUserName.RootObject>(response);

                if (GameManager.Instance.Response_IsLoggedOut(jsonResponseObject))
                    return;

                if (GameManager.Instance.Response_HasErrors(jsonResponseObject))
                {
                    GameManager.Instance.Response_ShowErrors("postAPI_PostUpdateUserName", jsonResponseObject);
                    return;
                }
                // The loading panel is hidden only on success; on the two early returns above it
                // is left to the shared logged-out and error handling.
                LoadingPanel.instance.EnableDisableObject(false, false);
                GameManager.Instance.getGameData().UpdateEnergyInfo(
                   jsonResponseObject.session.avatar.energy_daily,
                   jsonResponseObject.session.avatar.energy_premium,
                   jsonResponseObject.session.avatar.coins
               );
                GameManager.Instance.UpdateSessionAdsData(jsonResponseObject.session.ads);
                GameManager.Instance.getGameData().Username = jsonResponseObject.payload.username;

                // The field is refilled from the name the server returned, not from the text that
                // was typed.
                inputField.text = "" + GameManager.Instance.getGameData().Username;
                PopupScreen.Instance.DisplayPopupClickEvent("", LocalizationManager.Instance.GetValueForKey("UPDATE_DONE", false), this, true, true);
            },
            true
        );
    }

    private string BuildMyInformation()
    {
        string mTxt = string.Empty;
        mTxt += LocalizationManager.Instance.GetValueForKey("YOUR_AVATAR_ID", false);
        mTxt += " <b>";
        mTxt += GameManager.Instance.getGameData().GetAvatarId();
        mTxt += "</b>\n";

        // The email line is added only for a non-zero user ID whose email is not the fixed guest
        // address. Otherwise a single blank line keeps the spacing before the version.
        if (GameManager.Instance.getGameData().GetUserId() != 0 &&
                GameManager.Instance.getGameData().EmailId != "guest@welsano.com")
        {
            mTxt += LocalizationManager.Instance.GetValueForKey("EMAIL", false);
            mTxt += " <b>";
            mTxt += GameManager.Instance.getGameData().EmailId;
            mTxt += "</b>\n\n";
        }
        else
        {
            mTxt += "\n";
        }

        mTxt += LocalizationManager.Instance.GetValueForKey("VERSION", false);
        // The localized VERSION template holds "{{ version }}", which is replaced with the app
        // version in bold.
        mTxt = mTxt.Replace("{{ version }}", "<b>" + Application.version + "</b>");

        return mTxt;
    }

    void OnLanguagePopupClosed()
    {
        isLangPopupShown = false;
    }

    void Update()
    {
        // Escape closes the screen only while the language popup flag is false.
        if (Input.GetKeyDown(KeyCode.Escape) && !isLangPopupShown)
        {
            CloseClickEvent();
        }
    }
}
