/*
 * Shows a modal error popup with up to two buttons, and holds retry callbacks to run once the user
 * confirms. A caller either passes a MonoBehaviour, whose PopupCallback method is invoked by name
 * 0.1 s after OK, or an Action<int> that receives DIALOG_OK or DIALOG_NO. Each
 * DisplayPopupClickEvent overload clears the other mode, so only the latest caller is notified.
 * AddRetry queues RetryItem entries. OpenPopup shows a network-problem prompt; its OK branch
 * replays and empties the queue, and its other branch quits the application.
 */
using System;
using System.Collections.Generic;
using Welsano;
using Welsano.Audio;
using Welsano.Localization;
using UnityEngine;
using UnityEngine.UI;

public class NetErrorPopupScreen : MonoBehaviour {

    /// <summary>
    /// Set in Awake; OpenPopup shows the prompt through this handle.
    /// </summary>
    public static NetErrorPopupScreen Instance;

    /// <summary>
    /// Values passed to optionEvent: 1 for the OK/Yes button, 0 for No or Escape.
    /// </summary>
    public const int DIALOG_OK = 1;
    public const int DIALOG_NO = 0;

    /// <summary>
    /// Receiver of the by-name PopupCallback call on OK; null after the Action overload was used.
    /// </summary>
    private MonoBehaviour scriptName = null;

    public Text txtTitle;
    public Text txtMessage;

    public Button btnNo;
    public Button btnYes;

    private Action<int> optionEvent;

    /// <summary>
    /// Filled by AddRetry and kept across popups until an OK in OpenPopup runs and clears it.
    /// </summary>
    private List<RetryItem> retryItems = new List<RetryItem>();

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
            // The first child starts at zero scale so iTween grows it to full size over 0.15 s on
            // every open.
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

    /// <summary>
    /// By default No is shown and Yes hidden; clearing optionEvent stops a callback from an earlier
    /// display from firing.
    /// </summary>
    public void DisplayPopupClickEvent(string title, string msg, MonoBehaviour scriptName = null, bool isNoButtonHide = false, bool isYesButtonHide = true)
    {
        this.optionEvent = null;

        this.scriptName = scriptName;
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

        if (isYesButtonHide)
        {
            btnYes.gameObject.SetActive(false);
        }
        else
        {
            btnYes.gameObject.SetActive(true);
        }

        EnableDisableObject(true);
    }

    /// <summary>
    /// Same button rules as the other overload, but scriptName is cleared so only the Action is
    /// notified.
    /// </summary>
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

        if (isYesButtonHide)
        {
            btnYes.gameObject.SetActive(false);
        }
        else
        {
            btnYes.gameObject.SetActive(true);
        }

        EnableDisableObject(true);
    }

    public void OkayClickEvent()
    {
        Welsano.Audio.AudioManager.Instance.PlayButtonClickedSound(null);

        // The 0.1 s delay means the popup is already hidden when PopupCallback runs.
        if (scriptName != null)
            scriptName.Invoke("PopupCallback", 0.1f);

        // The popup is hidden before optionEvent runs, so a callback that opens a new popup leaves
        // it visible.
        EnableDisableObject(false);

        if (optionEvent != null)
        {
            optionEvent(DIALOG_OK);
        }
    }

    public void NoClickEvent()
    {
        Welsano.Audio.AudioManager.Instance.PlayButtonClickedSound(null);

        EnableDisableObject(false);

        if (optionEvent != null)
        {
            optionEvent(DIALOG_NO);
        }
    }

    private void Update()
    {
        // Unity calls Update only while this object is active, so Escape answers No only while the
        // popup is showing.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            NoClickEvent();
        }
    }

    public void OpenPopup()
    {
        // Skips when the popup is already visible, so repeated failures show one prompt while
        // retries keep queueing.
        if (!gameObject.activeSelf)
        {
            // Both buttons are forced visible. OK replays the queued retries, and any other result
            // (No or Escape) quits the app.
            Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("ALERT_ERRORS_TITLE"), LocalizationManager.Instance.GetValueForKey("NETWORK_PROBLEM_RETRY_ASK"), btnResult =>
            {
                if (btnResult == DIALOG_OK)
                {
                    CallAllRetryEvents();
                }
                else
                {
                    Application.Quit();
                }
            }, false, false);
        }
    }

    public void AddRetry(Action<int, bool, int> retryEvent, int x, bool y, int c)
    {
        retryItems.Add(new RetryItem(retryEvent, x, y, c));
    }

    public void AddRetry(Action<int, bool> retryEvent, int x, bool y)
    {
        retryItems.Add(new RetryItem(retryEvent, x, y));
    }

    public void AddRetry(Action retryEvent)
    {
        retryItems.Add(new RetryItem(retryEvent));
    }

    /// <summary>
    /// Each queued retry runs once, in the order added, and then the list is emptied.
    /// </summary>
    private void CallAllRetryEvents()
    {
        foreach (RetryItem retryItem in retryItems)
        {
            retryItem.call();
        }
        retryItems.Clear();
    }

    /// <summary>
    /// Holds one of three delegate shapes with its arguments; type records which constructor ran so
    /// call() uses the matching field.
    /// </summary>
    private class RetryItem
    {
        public Action retryEvent1;
        public Action<int, bool> retryEvent2;
        public Action<int, bool, int> retryEvent3;
        public int x;
        public bool y;
        public int c;
        private int type;

        public RetryItem(Action retryEvent)
        {
            retryEvent1 = retryEvent;
            type = 1;
        }

        public RetryItem(Action<int, bool> retryEvent, int x, bool y)
        {
            retryEvent2 = retryEvent;
            type = 2;
            this.x = x;
            this.y = y;
        }

        public RetryItem(Action<int, bool, int> retryEvent, int x, bool y, int c)
        {
            retryEvent3 = retryEvent;
            type = 3;
            this.x = x;
            this.y = y;
            this.c = c;
        }

        public void call()
        {
            if (type == 1)
            {
                retryEvent1();
            }
            else if (type == 2)
            {
                retryEvent2(x, y);
            }
            else if (type == 3)
            {
                retryEvent3(x, y, c);
            }
        }
    }
}
