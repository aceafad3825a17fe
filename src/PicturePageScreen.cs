/*
 * Picture gallery screen that fetches its list each time it opens and spawns one "Picture" entry
 * per item under pictureDataParent. OpenPictureScreen starts the request and the slide-up and
 * fade-in tweens together, so entries appear when the reply arrives while the LoadingPanel shows.
 * Closing destroys the entries at once, slides the panel down, shows ChapterScreen again and
 * disables this object after 0.75 s. OnLoadGameData hides the panel and moves it off-screen.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Welsano;
using Welsano.Audio;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Helpers;
using Assets.Scripts.Api;
using Welsano.Helpers;

public class PicturePageScreen : MonoBehaviour
{
    public static PicturePageScreen instance;

    RectTransform rectTransform;

    /// <summary>
    /// One screen height below the anchor, taken from Screen.height at construction.
    /// </summary>
    Vector2 hiddenPosition = new Vector2(0, -Screen.height);

    public Transform pictureDataParent;
    public CanvasGroup canvasGroup;
    public Image imageView;

    List<PicturePageResponse.Items> pictureDataList = new List<PicturePageResponse.Items>();

    List<GameObject> spawnObjects = new List<GameObject>();

    void Awake()
    {
        instance = this;
        rectTransform = GetComponent<RectTransform>();

        ActionEvents.OnLoadGameData += OnLoadGameData;

        EnableDisableObject(false);
    }

    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);
    }

    void OnLoadGameData()
    {
        EnableDisableObject(false);

        rectTransform.anchoredPosition = hiddenPosition;
    }

    private void LoadPictureData()
    {
        // The loading panel covers the wait. The callback turns it off first, so replies with
        // errors or a logout also remove it.
        LoadingPanel.instance.EnableDisableObject(true);

        var reqConfig = new CSRequestHelper
        {
            Uri = RestApi.getAPI_GetPictureList(),
            Method = "GET",
            Headers = GameManager.Instance.getGameData().buildAuthDict(),
        };
        ClientServerManager.SendServerCall<String>(reqConfig, response =>
        {
            LoadingPanel.instance.EnableDisableObject(false);

            // The parsed payload.items becomes the list that SpawnPictureData walks through.
            var serializedResponse = JsonUtility.FromJson<PicturePageResponse.RootObject>(response);

            if (GameManager.Instance.Response_IsLoggedOut(serializedResponse))
            {
                return;
            }

            if (GameManager.Instance.Response_HasErrors(serializedResponse))
            {
                GameManager.Instance.Response_ShowErrors("getAPI_GetPictureList", serializedResponse);
                return;
            }

            // Items spawned earlier (by a reply that came after the screen closed) go first, so
            // repeated opens do not duplicate entries.
            ResetData();
            pictureDataList = serializedResponse.payload.items;
            SpawnPictureData();
        });
    }

    void SpawnPictureData()
    {
        for (int i = 0; i < pictureDataList.Count; i++)
        {
            GameObject spawnObject = Spawner.Spawn("Picture");
            DisplayPicture displayPictureScript = (DisplayPicture)spawnObject.GetComponent<DisplayPicture>();
            displayPictureScript.DisplayPictureData(pictureDataList[i]);
            spawnObject.transform.SetParent(pictureDataParent);
            // SetParent keeps world scale by default, so local scale is reset to 1 to match the
            // parent's layout.
            spawnObject.transform.localScale = new Vector3(1f, 1f, 1f);
            spawnObjects.Add(spawnObject);
        }
    }

    private void ResetData()
    {
        for (int i = 0; i < spawnObjects.Count; i++)
        {
            Spawner.Destroy(spawnObjects[i]);
        }
        spawnObjects.Clear();
        pictureDataList.Clear();
    }

    #region OTHER METHODS
    public void OpenPictureScreen()
    {
        // The request goes out before the panel is shown, so the reply may land during or after
        // the tween.
        LoadPictureData();

        canvasGroup.alpha = 0f;

        EnableDisableObject(true);

        rectTransform.DOAnchorPosY(0, 0.3f).SetEase(Ease.OutBack);
        canvasGroup.DOFade(1, 1f);
    }

    public void CloseClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        ChapterScreen.instance.EnableDisableObject(true);
        ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);

        rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.InBack);
        canvasGroup.DOFade(0, 0.5f);

        // Entries are removed at once, while the panel is still sliding out.
        ResetData();

        // 0.75 s outlasts both the 0.3 s slide and the 0.5 s fade.
        Invoke("WaitAndDisable", 0.75f);
    }

    public void WaitAndDisable()
    {
        EnableDisableObject(false);

        rectTransform.anchoredPosition = hiddenPosition;
    }
    #endregion

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseClickEvent();
        }
    }
}
