/*
 * Runs the contact and report form screen. EnableSubScreen clears the form, shows one of the
 * subScreens panels with the given title and description, and stores method, which later picks the
 * submit path. PostQueryToServerClickEvent validates the email and then posts either a contact or
 * a report message to the same endpoint; the two differ in which category id is set. Both paths
 * show the server's reply in a popup, and the contact path also refreshes energy and ads data from
 * the session. Opening and closing slide and fade like the FAQ screen, and Escape closes.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Welsano.Localization;
using Welsano;
using Welsano.Audio;
using UnityEngine.Events;
using Assets.Scripts.Helpers;
using Assets.Scripts.Api;

/// <summary>
/// One inspector-assigned form panel: its title and description texts, plus the root object that is
/// toggled on and off.
/// </summary>
[Serializable]
public class FAQSubSreen
{
    public Text txtTitle;
    public Text txtDescription;
    public GameObject gameObject;
}
public class SupportSubScreen : MonoBehaviour
{
    public static SupportSubScreen instance;
    #region Private Properties
    private RectTransform rectTransform;
    private Vector2 hiddenPosition = new Vector2(0, -400);
    public Image bg, imgLogo;
    public AspectRatioFitter logoRatio;

    public FAQSubSreen[] subScreens;
    /// <summary>
    /// -1 means no panel has been shown yet; otherwise it is the index of the visible panel, which
    /// is hidden before another panel is shown.
    /// </summary>
    private int lastIndex = -1;
    /// <summary>
    /// "ContactSend" routes a submit to the contact request; any other value, including the default
    /// empty string, routes it to the report request.
    /// </summary>
    private string method;
    public CanvasGroup canvasGroup;

    public InputField inputFieldEmail;
    public InputField inputFieldMessage;

    [SerializeField] private Text errorMessage;
    #endregion

    #region Unity Functions
    private void Awake()
    {
        instance = this;
        rectTransform = GetComponent<RectTransform>();

        ActionEvents.OnLoadGameData += OnLoadGameData;
        ActionEvents.OnLogoutPlayer += OnLogoutPlayer;

        EnableDisableObject(false);
    }
    #endregion

    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);
        if (value)
        {
            transform.Find("BtnBackArrow").GetComponent<CustomizeUI>().UpdateColors();
        }
    }

    void OnLoadGameData()
    {
        bg.sprite = Resources.Load<Sprite>("Default/chapter-background");
        imgLogo.sprite = Resources.Load<Sprite>("Default/logo");

        if (imgLogo.sprite != null)
        {
            logoRatio.aspectRatio = (float)imgLogo.sprite.texture.width / (float)imgLogo.sprite.texture.height;
        }
        rectTransform.anchoredPosition = hiddenPosition;
    }

    void OnLogoutPlayer()
    {
        // Logout only hides the screen; the next EnableSubScreen call clears the inputs.
        EnableDisableObject(false);
    }

    #region Custom Functions
    public void MenuButtonClickEvent()
    {
        Welsano.Audio.AudioManager.Instance.PlayButtonClickedSound();
        MenuScreen.instance.EnableDisableObject(true);
    }

    public void SettingsButtonClickEvent()
    {
        Welsano.Audio.AudioManager.Instance.PlayButtonClickedSound();
        SettingsScreen.instance.EnableDisableObject(true);
    }

    /// <summary>
    /// index must be valid for subScreens. For example, calling with 0 and then 2 hides panel 0,
    /// shows panel 2 and leaves lastIndex at 2; repeating an index hides that panel and then shows
    /// it again.
    /// </summary>
    public void EnableSubScreen(int index, string title, string description, string method = "")
    {
        inputFieldEmail.text = String.Empty;
        inputFieldMessage.text = String.Empty;
        errorMessage.text = String.Empty;

        this.method = method;
        if(lastIndex != -1)
        {
            subScreens[lastIndex].gameObject.SetActive(false);
        }
        subScreens[index].txtTitle.text = title;
        subScreens[index].txtDescription.text = description;
        subScreens[index].gameObject.SetActive(true);
        lastIndex = index;

        // This only activates the object; the slide and fade-in happen in OpenSubSupportScreen.
        EnableDisableObject(true);
    }

    public void OpenSubSupportScreen()
    {
        EnableDisableObject(true);
        canvasGroup.alpha = 0;
        rectTransform.DOAnchorPosY(0, 0.3f).SetEase(Ease.InQuad);
        canvasGroup.DOFade(1, 0.3f);
    }

    public void CloseClickEvent()
    {
        GoToSuportScreenClickEvent();
    }

    public void WaitAndDisable()
    {
        rectTransform.anchoredPosition = hiddenPosition;
        EnableDisableObject(false);
    }

    public void GoToSuportScreenClickEvent()
    {
        ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
        Welsano.Audio.AudioManager.Instance.PlayButtonClickedSound();
        rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.InQuad);
        canvasGroup.DOFade(0, 0.3f);
        // Deactivation waits 0.35 s, just past the 0.3 s tweens, and WaitAndDisable then snaps the
        // panel back to the hidden position.
        Invoke("WaitAndDisable", 0.35f);
    }
    #endregion

    #region Server Functions
    /// <summary>
    /// Sends the form as a contact message: contact_category_id is set to 1, and report_category_id
    /// keeps its default of 0.
    /// </summary>
    private void _SendContactInfo(string _email, string _message)
    {
        // The loading panel is shown before sending and hidden again in the success branch of the
        // callback.
        LoadingPanel.instance.EnableDisableObject(true, false);

        CSRequestHelper _request = new CSRequestHelper
        {
            Uri = RestApi.postAPI_PostContactDetails(),
            Method = "POST",
            Body = new ModelsPostMassage.PostMessage
            {
                email = _email,
                message = _message,
                contact_category_id = 1,
                clientVersion = Application.version,
                platform = RestApi.getPlatform(),
                device = SystemInfo.deviceModel
            },
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };

        ClientServerManager.SendServerCall<string>(_request,
            (response) =>
            {
                PostContact.RootObject serverResponse = JsonUtility.FromJson<PostContact.RootObject>(response);

                // A logged-out response ends handling here, before the error check.
                if (GameManager.Instance.Response_IsLoggedOut(serverResponse)) { return; }

                if (GameManager.Instance.Response_HasErrors(serverResponse))
                {
                    Welsano.GameManager.Instance.Response_ShowErrors("postAPI_PostContactDetails", serverResponse);
                    return;
                }

                // update energy info
                GameManager.Instance.getGameData().UpdateEnergyInfo(
                    serverResponse.session.avatar.energy_daily,
                    serverResponse.session.avatar.energy_premium,
                    serverResponse.session.avatar.coins
                );

                // update session ads info
                GameManager.Instance.UpdateSessionAdsData(serverResponse.session.ads);

                LoadingPanel.instance.EnableDisableObject(false, false);
                // Shows the server's reply text under the localized SUPPORT_TITLE heading, with
                // this component passed to the popup.
                PopupScreen.Instance.DisplayPopupClickEvent(
                    LocalizationManager.Instance.GetValueForKey("SUPPORT_TITLE"),
                    serverResponse.payload.message,
                    this,
                    true,
                    true
                );
            }
        );
    }

    /// <summary>
    /// Sends a report through the same endpoint as contact messages, but sets report_category_id to
    /// 1 and leaves contact_category_id at 0. Unlike the contact path, it does not refresh energy
    /// or ads data on success.
    /// </summary>
    private void _SendReportDetails(string _email, string _message)
    {
        LoadingPanel.instance.EnableDisableObject(true, false);

        CSRequestHelper _request = new CSRequestHelper
        {
            Uri = RestApi.postAPI_PostContactDetails(),
            Method = "POST",
            Body = new ModelsPostMassage.PostMessage
            {
                email = inputFieldEmail.text,
                message = inputFieldMessage.text,
                report_category_id = 1,
                clientVersion = Application.version,
                platform = RestApi.getPlatform(),
                device = SystemInfo.deviceModel
            },
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };

        ClientServerManager.SendServerCall<string>(_request,
            (response) =>
            {
                PostContact.RootObject serverResponse = JsonUtility.FromJson<PostContact.RootObject>(response);

                if (GameManager.Instance.Response_IsLoggedOut(serverResponse)) { return; }

                if (GameManager.Instance.Response_HasErrors(serverResponse))
                {
                    Welsano.GameManager.Instance.Response_ShowErrors("postAPI_PostReportDetails", serverResponse);
                    return;
                }

                LoadingPanel.instance.EnableDisableObject(false, false);
                PopupScreen.Instance.DisplayPopupClickEvent(
                    LocalizationManager.Instance.GetValueForKey("SUPPORT_TITLE"),
                    serverResponse.payload.message,
                    this,
                    true,
                    true
                );
            }
        );
    }

    public void PostQueryToServerClickEvent()
    {
        // Checks run in order: an empty email shows EMAIL_CANT_BE_EMPTY, and a malformed one shows
        // ENTER_VALID_EMAIL. Only a valid email is sent; the message text is not checked and may
        // be empty.
        if (inputFieldEmail.text != string.Empty)
        {
            if (isValidEmail(inputFieldEmail.text))
            {
                if (method == "ContactSend")
                {
                    _SendContactInfo(inputFieldEmail.text, inputFieldMessage.text);
                }
                else
                {
                    _SendReportDetails(inputFieldEmail.text, inputFieldMessage.text);
                }
            }
            else
            {
                errorMessage.text = LocalizationManager.Instance.GetValueForKey("ENTER_VALID_EMAIL");
            }
        }
        else
        {
            errorMessage.text = LocalizationManager.Instance.GetValueForKey("EMAIL_CANT_BE_EMPTY");
        }

    }

    /// <summary>
    /// Clears both inputs and the error text so the form is empty after the reply.
    /// </summary>
    public void PopupCallback()
    {
        inputFieldEmail.text = String.Empty;
        inputFieldMessage.text = String.Empty;
        errorMessage.text = String.Empty;
    }
    #endregion

    public static bool isValidEmail(string inputEmail)
    {
        string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" + @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" + @".)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
        // The pattern is compiled again on every call.
        Regex re = new Regex(strRegex);
        if (re.IsMatch(inputEmail))
            return (true);
        else
            return (false);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) // back button
        {
            CloseClickEvent();
        }
    }
}
