using System;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using Welsano;
using Welsano.Audio;
using Welsano.Helpers;
using Welsano.Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The chapter list (GameManager.GAMESTATE_CHAPTERS): one DisplayChapter tile per chapter of the
/// player's avatar, the promoted game banner, and the buttons that open the side menu and the
/// settings. Screens opened over it set isOpenChildObject through the buttons here and clear it
/// again through UpdateOpenChildObject, which they call by name when they close.
/// </summary>
public class ChapterScreen : MonoBehaviour
{
    public static ChapterScreen instance;

    /// <summary>
    /// The chapter the server last reported as the avatar's current one (session.avatar.chapter_id).
    /// </summary>
    public static int currentChapterId;

    /// <summary>
    /// The root canvas; other screens size their hidden positions from its height in
    /// OnLoadGameData, so it is set in Awake.
    /// </summary>
    public static RectTransform canvas;

    [SerializeField]
    private RectTransform canvasRectTransform;

    public Transform chapterDataParent;
    public Image bg;
    public AspectRatioFitter bgRatio;

    /// <summary>
    /// Shown when a chest reward can be collected; the menu hides it when free rewards open.
    /// </summary>
    public GameObject chestAnimation;

    List<GameObject> spawnObjects = new List<GameObject>();
    List<ChaptersGroupResponse.Chapter> chapterDataList = new List<ChaptersGroupResponse.Chapter>();

    ChaptersGroupResponse.Promote promoteData;

    /// <summary>
    /// True while the menu or the settings opened from here cover the list; Escape is then left
    /// to them.
    /// </summary>
    bool isOpenChildObject;

    /// <summary>
    /// The avatar whose chapters are shown; -1 when the list is empty.
    /// </summary>
    int loadedAvatarId = -1;

    void Awake()
    {
        instance = this;
        canvas = canvasRectTransform;

        ActionEvents.OnLoadGameData += OnLoadGameData;
        ActionEvents.OnLogoutPlayer += OnLogoutPlayer;
        ActionEvents.OnChestRewardIsAvailable += OnChestRewardIsAvailable;

        chestAnimation.SetActive(false);

        EnableDisableObject(false);
    }

    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);

        // The promoted game banner belongs to this screen: it shows with it once a promotion
        // came with the chapter list.
        if (PromoteGame.instance != null)
        {
            PromoteGame.instance.EnableDisableObject(value && promoteData != null);
        }
    }

    void OnLoadGameData()
    {
        bg.sprite = Resources.Load<Sprite>("Default/chapter-background");
        if (bg.sprite != null)
        {
            bgRatio.aspectRatio = (float)bg.sprite.texture.width / bg.sprite.texture.height;
        }
    }

    void OnLogoutPlayer()
    {
        ResetData();
        chestAnimation.SetActive(false);
        EnableDisableObject(false);
    }

    void OnChestRewardIsAvailable()
    {
        chestAnimation.SetActive(true);
    }

    /// <summary>
    /// Called by GameManager.SwitchTo when the list becomes the current state. value is the state
    /// it stands in for: GAMESTATE_TITLE when the splash opens it for a remembered player, 0
    /// otherwise. Either way the list is asked from the server again, since a chapter may just
    /// have been played.
    /// </summary>
    public void CustomInit(int value)
    {
        GameManager.SetRotationAuto();
        isOpenChildObject = false;

        // The title loads them for a user saved on the device; a log-in in this session has not.
        if (value != GameManager.GAMESTATE_TITLE && loadedAvatarId != GameManager.Instance.getGameData().GetAvatarId())
        {
            GameManager.Instance.LoadOurGamesAndPictureData();
        }

        LoadChapterList();

        RateUs.SharedInstance.ShowRateUsOnDayBasis();
    }

    void LoadChapterList()
    {
        int avatarId = GameManager.Instance.getGameData().GetAvatarId();

        LoadingPanel.instance.EnableDisableObject(true);

        CSRequestHelper currentRequest = new CSRequestHelper()
        {
            Uri = RestApi.getAPI_GetChapters(),
            Method = "GET",
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };

        ClientServerManager.SendServerCall<string>(currentRequest, (response) =>
        {
            var rootObject = JsonUtility.FromJson<ChaptersGroupResponse.RootObject>(response);

            if (GameManager.Instance.Response_IsLoggedOut(rootObject))
                return;

            if (GameManager.Instance.Response_HasErrors(rootObject))
            {
                // Going "back to the chapters" would do nothing here, this already is that state.
                GameManager.Instance.Response_ShowErrors("getAPI_GetChapters", rootObject, false);
                return;
            }

            GameManager.Instance.getGameData().UpdateEnergyInfo(rootObject.session.avatar.energy_daily,
                rootObject.session.avatar.energy_premium, rootObject.session.avatar.coins);
            GameManager.Instance.UpdateSessionAdsData(rootObject.session.ads);

            ResetData();
            loadedAvatarId = avatarId;

            for (int i = 0; i < rootObject.payload.items.Count; i++)
            {
                chapterDataList.AddRange(rootObject.payload.items[i].items);
            }

            DisplayPromote(rootObject.payload.promote);

            DownloadChapterImages();
        });
    }

    void DisplayPromote(ChaptersGroupResponse.Promote promote)
    {
        if (string.IsNullOrEmpty(promote.item.asset.src) || string.IsNullOrEmpty(promote.item.logo))
        {
            promoteData = null;
            PromoteGame.instance.EnableDisableObject(false);
            return;
        }

        promoteData = promote;
        PromoteGame.instance.EnableDisableObject(gameObject.activeSelf);
        PromoteGame.instance.DisplayPromoteData(promote);
    }

    static string ChapterImageKey(ChaptersGroupResponse.Chapter chapter)
    {
        return "chapter_" + chapter.id + "_" + Path.GetFileName(chapter.media);
    }

    /// <summary>
    /// Fetches the chapter backgrounds into the asset cache, then builds the tiles. A chapter
    /// without an image, or whose image could not be fetched, shows the bundled default.
    /// </summary>
    void DownloadChapterImages()
    {
        // The request's own loading panel went away with its answer; it stays up until the tiles
        // are built.
        LoadingPanel.instance.EnableDisableObject(true);

        var assets = new Dictionary<string, Asset>();
        for (int i = 0; i < chapterDataList.Count; i++)
        {
            var chapter = chapterDataList[i];
            if (string.IsNullOrEmpty(chapter.media))
                continue;

            string key = ChapterImageKey(chapter);
            if (!assets.ContainsKey(key))
            {
                assets.Add(key, new Asset { srcUrl = chapter.media, isExpirable = false, forceLocalFileName = key });
            }
        }

        AssetCache.Instance.EnqueueResAndWait(assets, (success) =>
        {
            if (!success)
            {
                Debug.Log("ChapterScreen: some chapter images could not be loaded, the default is shown");
            }

            SpawnChapterData();
            LoadingPanel.instance.EnableDisableObject(false);
            LoadingPanel.instance.EnableSplashBackground(false);
        });
    }

    void SpawnChapterData()
    {
        Sprite defaultSprite = Resources.Load<Sprite>("Default/chapter-background");

        for (int i = 0; i < chapterDataList.Count; i++)
        {
            var chapter = chapterDataList[i];

            Sprite sprite = null;
            if (!string.IsNullOrEmpty(chapter.media))
            {
                sprite = AssetCache.Instance.LoadSprite(ChapterImageKey(chapter));
            }
            if (sprite == null)
            {
                sprite = defaultSprite;
            }

            GameObject spawnObject = Spawner.Spawn("DisplayChapter");
            spawnObject.transform.SetParent(chapterDataParent);
            spawnObject.transform.localScale = new Vector3(1f, 1f, 1f);
            spawnObject.transform.localPosition = Vector3.zero;

            DisplayChapter displayChapterScript = spawnObject.GetComponent<DisplayChapter>();
            displayChapterScript.DisplayChapterData(i, sprite, chapter);
            spawnObjects.Add(spawnObject);
        }
    }

    public void ResetData()
    {
        for (int i = 0; i < spawnObjects.Count; i++)
        {
            Spawner.Destroy(spawnObjects[i]);
        }
        spawnObjects.Clear();
        chapterDataList.Clear();
        loadedAvatarId = -1;
    }

    /// <summary>
    /// Reached by name (Invoke) from the screens that close back onto this one. When one of them
    /// switched the account (my account, sign-up), the list of the new avatar is loaded.
    /// </summary>
    public void UpdateOpenChildObject()
    {
        isOpenChildObject = false;
        GameManager.SetRotationAuto();

        if (gameObject.activeSelf && GameManager.Instance.getGameData().IsUserLoggedIn()
            && loadedAvatarId != GameManager.Instance.getGameData().GetAvatarId())
        {
            LoadChapterList();
        }
    }

    #region BUTTON CALLBACKS
    public void MenuClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        isOpenChildObject = true;
        MenuScreen.instance.OpenMenuScreen();
    }

    public void SettingsClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound();

        isOpenChildObject = true;
        SettingsScreen.instance.OpenSettingsScreen();
    }

    /// <summary>
    /// Confirming the exit popup opened by BackEvent quits.
    /// </summary>
    public void PopupCallback()
    {
        Application.Quit();
    }
    #endregion

    void BackEvent()
    {
        PopupScreen.Instance.DisplayPopupClickEvent(
            LocalizationManager.Instance.GetValueForKey("EXIT_GAME_TITLE"),
            LocalizationManager.Instance.GetValueForKey("EXIT_GAME_BODY"),
            this,
            false,
            true);
    }

    void Update()
    {
        // The back key asks to quit, as on the title screen, unless a screen opened from here or
        // a popup is in front.
        if (Input.GetKeyDown(KeyCode.Escape) && !isOpenChildObject && !PopupScreen.Instance.PopupState())
        {
            BackEvent();
        }
    }
}
