/*
 * Drives the FAQ support screen. Awake subscribes to the game-data-load and logout events and then
 * hides the object. When game data loads, it sets the background and logo, parks the panel
 * off-screen and asks the server for the FAQ list. The returned items are spawned as rows under
 * faqParent and tracked, so ResetData can destroy them before a reload or on logout. Opening
 * slides the panel up from hiddenPosition while fading it in, and closing reverses this before
 * deactivating; Escape triggers the close.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using Assets.Scripts.Helpers;

public class SupportScreen : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake so other screens can reach this one; it holds whichever instance woke
    /// last.
    /// </summary>
    public static SupportScreen instance;
    #region Private Properties
    private RectTransform rectTransform;
    /// <summary>
    /// Offset 400 units below the shown position (y = 0); opening tweens from here to 0, and
    /// closing tweens back here.
    /// </summary>
    private Vector2 hiddenPosition = new Vector2(0, -400);
    List<GetContactFAQ.Item> faqList = new List<GetContactFAQ.Item>();
    /// <summary>
    /// Every FAQ row spawned by SpawnFAQQuestions, kept so that ResetData can destroy them.
    /// </summary>
    List<GameObject> spawnObjects = new List<GameObject>();
    #endregion

    #region Unity Components
    public Image bg;
    public Image imgLogo;
    public AspectRatioFitter logoRatio;
    public Transform faqParent;

    public CanvasGroup canvasGroup;
    #endregion

    #region Unity Functions
  
    private void Awake()
    {
        instance = this;
        rectTransform = GetComponent<RectTransform>();

        // These subscriptions are made before the object is deactivated below, so the screen still
        // reacts to these events while hidden.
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
            // Transform.Find with a plain name searches only direct children, so the back-arrow
            // button must be an immediate child that carries CustomizeUI.
            transform.Find("BtnBackArrow").GetComponent<CustomizeUI>().UpdateColors();
        }
    }
   
    void OnLoadGameData()
    {
        bg.sprite = Resources.Load<Sprite>("Default/homepage-background");
        imgLogo.sprite = Resources.Load<Sprite>("Default/logo");
        if (imgLogo.sprite != null)
        {
            // The float casts keep the fraction: a 300x200 texture gives 1.5, where integer
            // division would give 1.
            logoRatio.aspectRatio = (float)imgLogo.sprite.texture.width / (float)imgLogo.sprite.texture.height;
        }

        // Parking the panel here lets OpenSupportScreen's slide start from below.
        rectTransform.anchoredPosition = hiddenPosition;

        LoadFAQQuestions();
    }

    void ResetData()
    {
        for (int i = 0; i < spawnObjects.Count; i++)
        {
            Spawner.Destroy(spawnObjects[i]);
        }

        spawnObjects.Clear();
        faqList.Clear();
    }

    void OnLogoutPlayer()
    {
        ResetData();

        EnableDisableObject(false);
    }

    public void LoadFAQQuestions()
    {
        // Existing rows are cleared before the request, so reloading never shows duplicate rows.
        ResetData();

        CSRequestHelper _request = new CSRequestHelper
        {
            Uri = Assets.Scripts.Api.RestApi.getAPI_GetFaqList(),
            Method = "GET"
        };

        ClientServerManager.SendServerCall<string>(_request,
            (response) =>
            {
                GetContactFAQ.RootObject serverResponse = JsonUtility.FromJson<GetContactFAQ.RootObject>(response);

                // On an error response, the errors are shown and the list stays empty, because
                // ResetData already ran.
                if (Welsano.GameManager.Instance.Response_HasErrors(serverResponse))
                {
                    Welsano.GameManager.Instance.Response_ShowErrors("getAPI_GetFaqList", serverResponse);
                    return;
                }

                faqList = serverResponse.payload.items;
                SpawnFAQQuestions();
            }
        );
    }

    void SpawnFAQQuestions()
    {
        for (int i = 0; i < faqList.Count; i++)
        {
            // Each row comes from the "FAQ" spawner entry. After reparenting, its local position
            // and scale are reset, because SetParent keeps the world transform by default.
            GameObject glObj = Spawner.Spawn("FAQ");
            DisplayFAQQuestion pgsScript = glObj.GetComponent<DisplayFAQQuestion>();
            pgsScript.DisplayFAQData(faqList[i]);
            glObj.transform.SetParent(faqParent);
            glObj.transform.localPosition = new Vector3(0, 0, 0);
            glObj.transform.localScale = new Vector3(1, 1, 1);
            spawnObjects.Add(glObj);
        }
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

    public void SupportSelectionClickEvent(int index)
    {
        Welsano.Audio.AudioManager.Instance.PlayButtonClickedSound();
        EnableDisableObject(false);
    }

    public void OpenSupportScreen()
    {
        EnableDisableObject(true);
        // Alpha is zeroed first so the fade always starts from fully transparent.
        canvasGroup.alpha = 0;
        rectTransform.DOAnchorPosY(0, 0.3f).SetEase(Ease.InQuad);
        canvasGroup.DOFade(1, 0.3f);
    }

    public void CloseClickEvent()
    {
        Welsano.Audio.AudioManager.Instance.PlayButtonClickedSound();
        ChapterScreen.instance.EnableDisableObject(true);
        // Calls the chapter screen's method by name after 0.15 s.
        ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
        rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.InQuad);
        canvasGroup.DOFade(0, 0.3f);
        // Deactivation waits 0.75 s, well after the 0.3 s tweens have finished, so the slide and
        // fade are not cut off.
        Invoke("WaitAndDisable", 0.75f);

        PromoteGame.instance.DisplayPromoteData();
    }

    public void WaitAndDisable()
    {
        // Snapping back to the hidden position keeps the next open sliding in from below, even if
        // a tween did not finish.
        rectTransform.anchoredPosition = hiddenPosition;
        EnableDisableObject(false);
    }
    #endregion

     void Update()
    {
        // Update runs only while the object is active, so Escape closes this screen only when it
        // is showing.
        if (Input.GetKeyDown(KeyCode.Escape)) // back button
        {
            CloseClickEvent();
        }
    }
}
