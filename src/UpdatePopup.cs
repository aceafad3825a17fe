/*
 * Shows an app-update prompt. DisplayUpdatePopup shows only the Update button when the update is
 * forced, or Update and Later otherwise, and stores an optional callback. Either button hides the
 * popup and reports DIALOG_UPDATE (1) or DIALOG_LATER (0) to the callback; Update also opens the
 * store link.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdatePopup : MonoBehaviour {
    public static UpdatePopup instance;
    public const int DIALOG_UPDATE = 1, DIALOG_LATER = 0;

    [SerializeField] private GameObject btnUpdate, btnLater;

    private UnityEngine.Events.UnityAction<int> callback;

    private void Awake()
    {
        instance = this;
        EnableDisableObject(false);
    }

    private void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);
    }

    public void DisplayUpdatePopup(bool isForced, UnityEngine.Events.UnityAction<int> _callback = null)
    {
        // In dev mode every prompt becomes optional, so Later is always offered.
        if (Assets.Scripts.Api.Config.IS_DEV_MODE) {
            isForced = false;
        }

        // Passing null keeps the previously stored callback, so an earlier listener is still
        // notified.
        if (_callback != null) {
            callback = _callback;
        }

        if (isForced)
        {
            btnUpdate.SetActive(true);
            btnLater.SetActive(false);
        }
        else
        {
            btnUpdate.SetActive(true);
            btnLater.SetActive(true);
        }

        EnableDisableObject(true);
    }

    #region Custom Functions
    public void OnUpdateClickEvent()
    {
        EnableDisableObject(false);

        string storeLink = Welsano.Helpers.Utils.GetStoreLink();
        Application.OpenURL(storeLink);

        if (callback != null) {
            callback(DIALOG_UPDATE);
        }
    }

    public void OnLaterClickEvent()
    {
        EnableDisableObject(false);
        
        if (callback != null) {
            callback(DIALOG_LATER);
        }
    }
    #endregion
}
