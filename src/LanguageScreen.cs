/*
 * Language picker that builds one toggle button per available language and applies the chosen one.
 * Buttons are spawned on OnLoadGameData and destroyed on logout, and opening the picker records
 * the active toggle so Cancel or Escape can restore it. Confirming asks the server to delete the
 * avatar cache when a user is logged in; only on a success status does it set the locale, raise
 * LanguageChanged, switch to the chapters state and rebuild the buttons, while guests skip the
 * request. Every hide schedules OnLanguagePopupClosed on the title and account screens if they
 * exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using poco;
using Proyecto26;
using Welsano;
using Welsano.Audio;
using Welsano.Helpers;
using Welsano.Localization;
using UnityEngine;
using UnityEngine.UI;

public class LanguageScreen : MonoBehaviour
{
    #region Properties
    public static LanguageScreen instance;

    public GameObject langObject;

    /// <summary>
    /// The toggle that was active when the picker opened; CancelClickEvent turns it back on.
    /// </summary>
    private Toggle preselected;

    public List<GameObject> langObjects = new List<GameObject>();

    public Transform langParent;

    public ToggleGroup tglGroup;
    #endregion

    #region Initialization/Inherited Methods
    void Awake()
    {
        instance = this;
        ActionEvents.OnLoadGameData += OnLoadGameData;
        ActionEvents.OnLogoutPlayer += OnLogoutPlayer;
        EnableDisableObject(false);
    }

    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);

        if (value)
        {
            // FirstOrDefault gives null when no toggle is on, and then Cancel has nothing to
            // restore.
            preselected = tglGroup.ActiveToggles().FirstOrDefault();
        }
        else
        {
            if (TitleScreen.instance != null)
            {
                // Sent 0.01 s later on every hide, including the one in Awake, to each screen
                // whose instance exists.
                TitleScreen.instance.Invoke("OnLanguagePopupClosed", 0.01f);
            }
            if (MyAccountScreen.instance != null)
            {
                MyAccountScreen.instance.Invoke("OnLanguagePopupClosed", 0.01f);
            }
        }
    }

    private void OnLogoutPlayer()
    {
        ResetData();
    }

    private void OnLoadGameData()
    {
        // Each available language code gets a spawned button registered with tglGroup, and each
        // button is tracked in langObjects for ResetData.
        for (int i = 0; i < LangaugeList.langaugeList.availables.Count; i++)
        {
            GameObject availableBtn = Spawner.Spawn("Lang1");
            DisplayLanguage displayLanguageComponent = availableBtn.GetComponent<DisplayLanguage>();
            displayLanguageComponent.DisplayLanguageData(LangaugeList.langaugeList.availables[i].code, tglGroup);

            availableBtn.transform.SetParent(langParent);
            availableBtn.transform.localScale = new Vector2(1f, 1f);
            availableBtn.transform.localPosition = Vector3.zero;
            langObjects.Add(availableBtn);
        }

    }
    #endregion

    #region UI Events
    public void UpdateLanguageClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        SendDeleteCacheRequest();
    }


    private void FinishChangingLanguage(bool showLoading)
    {
        if (tglGroup.ActiveToggles() != null)
        {
            Toggle activeToggle = tglGroup.ActiveToggles().FirstOrDefault();
            if (activeToggle != null)
            {
                // The active toggle's GameObject name is passed as the locale code.
                Utils.SetLocaleCode(activeToggle.name);
            }

            ActionEvents.LanguageChanged();

            if (showLoading)
            {
                // Only the logged-in path passes true, so only that path closes the account
                // screen.
                MyAccountScreen.instance.CloseFromLanguageScreen();
            }

            GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTERS);
            // The buttons are removed after applying the language and built again, so the picker
            // lists the languages when it is opened again.
            ResetData();
            OnLoadGameData();
            EnableDisableObject(false);
        }
    }
    #endregion

    #region Helper Methods
    private void SendDeleteCacheRequest()
    {
        if (GameManager.Instance.getGameData().IsUserLoggedIn())
        {
            CSRequestHelper deleteCacheRequest = new CSRequestHelper()
            {
                Uri = RestApi.getAPI_deleteAvatarsCurrentCache(),
                Method = "DELETE",
                Headers = GameManager.Instance.getGameData().buildAuthDict(),
            };


            ClientServerManager.SendServerCall<string>(deleteCacheRequest, (response) =>
            {
                BaseRootObject orderResponse = JsonUtility.FromJson<BaseRootObject>(response);

                // Any other status shows the errors and leaves the picker open with the language
                // unchanged.
                if (orderResponse.status == "success")
                {
                    FinishChangingLanguage(true);
                }
                else
                {
                    GameManager.Instance.Response_ShowErrors("getAPI_deleteAvatarsCurrentCache", orderResponse, false);
                }
            },
            true, false);
        }
        else
        {
            FinishChangingLanguage(false);
        }
    }

    public void ResetData()
    {
        for (int i = 0; i < langObjects.Count; i++)
        {
            Spawner.Destroy(langObjects[i]);
        }
        langObjects.Clear();
    }

    public void CancelClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();
        // Turns off the current choice and turns the recorded one back on, so an unconfirmed pick
        // is undone.
        if (tglGroup.ActiveToggles().Any())
        {
            Toggle activeToggle = tglGroup.ActiveToggles().FirstOrDefault();
            if (activeToggle != null)
            {
                activeToggle.isOn = false;
            }

            if (preselected != null)
            {
                preselected.isOn = true;
            }
        }
        EnableDisableObject(false);
    }
    #endregion

    #region Back key
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CancelClickEvent();
        }
    }
    #endregion
}
