/*
 * General confirm popup with a No button and a pair of Yes/Okay buttons, of which one is shown.
 * Like the network popup, it notifies either a MonoBehaviour, whose PopupCallback is invoked by
 * name 0.1 s after OK, or an Action<int> given DIALOG_OK or DIALOG_NO. Each overload clears the
 * other mode. Opening scales the first child up from zero over 0.15 s, and Escape counts as No.
 */
using System;
using Welsano;
using Welsano.Audio;
using Welsano.Localization;
using UnityEngine;
using UnityEngine.UI;

public class PopupScreen : MonoBehaviour {

    public static PopupScreen Instance;

	public const int DIALOG_OK = 1;
	public const int DIALOG_NO = 0;

    private MonoBehaviour scriptName = null;

    public Text txtTitle;
    public Text txtMessage;

    public Button btnNo;
    /// <summary>
    /// Element 0 is shown when Yes is visible and element 1 when Yes is hidden, so the array needs
    /// at least two entries.
    /// </summary>
    public Button[] btnYesOkay;

    private Action<int> optionEvent;

    private void Awake()
    {
        Instance = this;

        EnableDisableObject(false);
    }

    /// <summary>
    /// Enables the popup.
    /// </summary>
    public void EnableDisableObject(bool value)
	{
		gameObject.SetActive(value);

		if (value)
		{
			transform.GetChild(0).localScale = Vector3.zero;

			iTween.ScaleTo(transform.GetChild(0).gameObject, iTween.Hash("scale", Vector3.one, "time", 0.15f, "easetype", iTween.EaseType.linear));
		}
	}

    /// <summary>
    /// bool value state of popup
    /// </summary>
	public bool PopupState()
	{
		return gameObject.activeSelf;
    }   

    public void DisplayPopupClickEvent(string title, string msg, MonoBehaviour scriptName = null, bool isNoButtonHide = false, bool isYesButtonHide = true)
	{
        this.optionEvent = null;

        this.scriptName = scriptName as MonoBehaviour;
		txtTitle.text = title;
		txtMessage.text = msg;

		if (isNoButtonHide)
        {
            btnNo.gameObject.SetActive(false);
        }
        else
        {
            btnNo.gameObject.SetActive(true);
        }

        // With the default flags, No and element 1 are shown; passing isYesButtonHide false swaps
        // in element 0.
        if (isYesButtonHide)
        {
            btnYesOkay[0].gameObject.SetActive(false);
            btnYesOkay[1].gameObject.SetActive(true);
        }
        else
        {
            btnYesOkay[0].gameObject.SetActive(true);
            btnYesOkay[1].gameObject.SetActive(false);
        }

        EnableDisableObject(true);
    }

    public void DisplayPopupClickEvent(string title, string msg, Action<int> optionEvent, bool isNoButtonHide = false, bool isYesButtonHide = true)
    {
        this.optionEvent = optionEvent;

        this.scriptName = null;
        txtTitle.text = title;
        txtMessage.text = msg;

        if (isNoButtonHide)
        {
            btnNo.gameObject.SetActive(false);
        }
        else
        {
            btnNo.gameObject.SetActive(true);
        }

        // Same swap as the other overload: one of the two buttons is active at a time.
        if (isYesButtonHide)
        {
            btnYesOkay[0].gameObject.SetActive(false);
            btnYesOkay[1].gameObject.SetActive(true);
        }
        else
        {
            btnYesOkay[0].gameObject.SetActive(true);
            btnYesOkay[1].gameObject.SetActive(false);
        }

        EnableDisableObject(true);
    }

    //call from PopupScreen class Button Callbacks
    public void OkayClickEvent()
	{
        Welsano.Audio.AudioManager.Instance.PlayButtonClickedSound(null);

        // Both notification paths go through OK; at most one is set, because each overload clears
        // the other.
        if (scriptName != null)
            scriptName.Invoke("PopupCallback", 0.1f);

        EnableDisableObject(false);

        if(optionEvent != null)
        {
            optionEvent(PopupScreen.DIALOG_OK);
        }
    }

    public void NoClickEvent()
	{
        Welsano.Audio.AudioManager.Instance.PlayButtonClickedSound(null);

        // Hiding comes before the callback, so a callback that reopens the popup leaves it
        // visible.
        EnableDisableObject(false);

        if (optionEvent != null)
        {
            optionEvent(PopupScreen.DIALOG_NO);
        }
    }

    private void Update()
    {
        // Update runs only while the popup is active, so Escape answers No only when it is shown.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            NoClickEvent();
        }
    }
}
