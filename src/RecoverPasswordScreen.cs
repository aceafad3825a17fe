/*
 * Runs the password-recovery screen. It starts hidden and, once game data loads, reskins its
 * background and logo from Resources. On submit it posts the typed email to the recover-password
 * endpoint. Awake registers the singleton and subscribes to ActionEvents.OnLoadGameData, so the
 * sprites are set only when that event fires. A non-empty email is sent with the game data's auth
 * headers, and the server reply either shows its payload message or its first error. Sign-in and
 * close both return to the login screen by toggling the two screens' active states.
 */
using UnityEngine;
using UnityEngine.UI;
using Welsano;
using Welsano.Audio;
using Welsano.Helpers;
using Welsano.Localization;
using Assets.Scripts.Helpers;
using UnityEngine.Events;

public class RecoverPasswordScreen : MonoBehaviour
{
    public static RecoverPasswordScreen instance;

    public Image bg;
    public Image imgLogo;
    public AspectRatioFitter logoRatio;

    public InputField inputFieldEmail;

    private void Awake()
    {
        instance = this;

        ActionEvents.OnLoadGameData += OnLoadGameData;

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
            // Keeps the logo's shape by setting the ratio from the texture size, e.g. a 400x200
            // texture gives 2.0. The casts force float division; without them 400/300 would give
            // 1.
            logoRatio.aspectRatio = (float)imgLogo.sprite.texture.width / (float)imgLogo.sprite.texture.height;
        }
    }

    public void RecoverPasswordClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        string _email = inputFieldEmail.text;

        // Only null or empty text is rejected here, so a whitespace-only address still goes to the
        // server.
        if (string.IsNullOrEmpty(_email))
        {
            PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("ERROR"), LocalizationManager.Instance.GetValueForKey("EMAIL_CANT_BE_EMPTY"), this, true, true);
        }
        else
        {
            _RecoverPassword(_email);
        }
    }

    private void _RecoverPassword(string _email)
    {
        CSRequestHelper currentRequest = new CSRequestHelper()
        {
            Uri = Assets.Scripts.Api.RestApi.getAPI_recoverPassword(),
            Method = "POST",
            Headers = GameManager.Instance.getGameData().buildAuthDict(),
            Body = new RecoverPasswordResponse.InputParams()
            {
                email = _email
            }
        };

        ClientServerManager.SendServerCall<string>(currentRequest, (response) =>
        {
            var rootObject = JsonUtility.FromJson<RecoverPasswordResponse.RootObject>(response);

            // A null or empty errors list counts as success. The field is cleared only in that
            // case, so a rejected address stays editable.
            if (rootObject.errors == null || rootObject.errors.Count <= 0)
            {
                PopupScreen.Instance.DisplayPopupClickEvent("", rootObject.payload.message, this, true, true);
                inputFieldEmail.text = string.Empty;
            }
            else if (rootObject.errors != null && rootObject.errors.Count > 0)
            {
                PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("ERROR"), rootObject.errors[0], this, true, true);
            }
        });
    }

    public void SignInNowClickEvent()
    {
        LoginScreen.instance.EnableDisableObject(true);
        EnableDisableObject(false);
    }

    public void CloseClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        EnableDisableObject(false);

        LoginScreen.instance.EnableDisableObject(true);
    }
}
