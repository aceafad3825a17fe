using System;
using Assets.Scripts.Api;
using Welsano;
using Welsano.Helpers;
using Welsano.Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Persistent rate-the-app prompt; only one instance survives scene loads and later copies destroy
/// themselves.
/// </summary>
public class RateUs : MonoBehaviour
{
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text descriptionText;

    private static RateUs _instance;
    private const String IS_RATED_PLAYER_PREFS_KEY = "is_rated";
    private const String LAST_SHOWN_AT = "last_rate_shown_at";
    private const String NEXT_SHOW_AT = "next_rate_show_at";

    /// <summary>
    /// Wait in days between prompts, stepping 1, 7, 14, then 30.
    /// </summary>
    private readonly int[] RATE_DAYS = {1, 7, 14, 30};

    public static RateUs SharedInstance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
            EnableDisableObject(false);
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    void Start()
    {
        titleText.text = LocalizationManager.Instance.GetValueForKey("APP_RATE_TITLE").Replace("{{ name }}", Config.GetConfigString("appName"));
        descriptionText.text = LocalizationManager.Instance.GetValueForKey("APP_RATE_MESSAGE").Replace("{{ name }}", Config.GetConfigString("appName"));
    }

    /// <summary>
    /// Enables the popup.
    /// </summary>
    public void EnableDisableObject(Boolean value)
    {
        if (value && gameObject.activeSelf)
        {
            return;
        }
        gameObject.SetActive(value);

        if (value)
        {
            transform.GetChild(0).localScale = Vector3.zero;

            iTween.ScaleTo(transform.GetChild(0).gameObject, iTween.Hash("scale", Vector3.one, "time", 0.15f, "easetype", iTween.EaseType.linear));
        }
    }

    /// <summary>
    /// Shows the rate us on day basis when called. Shows after 1 day, 7 days, 14 days and 30 days respectively.
    /// </summary>
    public void ShowRateUsOnDayBasis()
    {
        // On the first call the timer is only started, with a one-day wait, and nothing is shown.
        if (PlayerPrefs.HasKey(LAST_SHOWN_AT))
        {
            if (ShouldShow())
            {
                ShowRateUs();
                // The schedule advances even when ShowRateUs shows nothing because the player has
                // already rated.
                UpdateNextShow();
            }
            
        }
        else
        {
            PlayerPrefs.SetString(LAST_SHOWN_AT, DateTime.Now.ToString());
            PlayerPrefs.SetInt(NEXT_SHOW_AT, 1);
        }
    }

    /// <summary>
    /// Determines if show should be triggered or not
    /// </summary>
    /// <returns><c>true</c> if should show; otherwise, <c>false</c>.</returns>
    private Boolean ShouldShow()
    {
        // The date is stored with DateTime.ToString and read back with DateTime.Parse, both
        // culture-dependent, so the stored format follows the device culture.
        DateTime lastShownAt = DateTime.Parse(PlayerPrefs.GetString(LAST_SHOWN_AT));
        int showAtDay = PlayerPrefs.GetInt(NEXT_SHOW_AT, 1);

        if ((DateTime.Now - lastShownAt).TotalDays >= showAtDay)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Updates after each time when user has dismissed it. Increase the value of next show to show after i+1 days
    /// </summary>
    private void UpdateNextShow()
    {
        int nextShowAtDays = PlayerPrefs.GetInt(NEXT_SHOW_AT, 1);
        int nextShowAtDay = -1;

        // Stops before the last entry, so a current value of 30 finds no successor and leaves
        // nextShowAtDay at -1.
        for (int i = 0; i < RATE_DAYS.Length - 1; i++)
        {
            if (nextShowAtDays == RATE_DAYS[i])
            {
                nextShowAtDay = RATE_DAYS[i + 1];
                break;
            }
        }

        // With no successor the wait stays at the last step, so from then on the prompt comes at
        // most every 30 days.
        if (nextShowAtDay <= -1)
        {
            nextShowAtDay = RATE_DAYS[RATE_DAYS.Length - 1];
        }

        PlayerPrefs.SetString(LAST_SHOWN_AT, DateTime.Now.ToString());
        PlayerPrefs.SetInt(NEXT_SHOW_AT, nextShowAtDay);
    }

    public void ShowRateUs(Boolean showForced = false)
    {
        if (PlayerPrefs.GetInt(IS_RATED_PLAYER_PREFS_KEY, 0) == 0 || showForced)
        {
            EnableDisableObject(true);
        }
    }

    #region BUTTON CALLBACKS
    public void OnRateClickEvent()
    {
        string website = Utils.GetStoreLink();
        Application.OpenURL(website);
        EnableDisableObject(false);
        // The flag is set so ShowRateUs stays hidden unless forced.
        PlayerPrefs.SetInt(IS_RATED_PLAYER_PREFS_KEY, 1);
    }


    public void OnLaterClickEvent()
    {
        EnableDisableObject(false);
    }


    public void OnCancelClickEvent()
    {
        EnableDisableObject(false);
        // Cancel sets the same flag as rating, so the prompt no longer appears on its own.
        PlayerPrefs.SetInt(IS_RATED_PLAYER_PREFS_KEY, 1);
    }
    #endregion

    /// <summary>
    /// bool value state of popup
    /// </summary>
    public Boolean PopupState()
    {
        return gameObject.activeSelf;
    }
}
