/*
 * Shows one chapter entry in the chapter list and starts or restarts that chapter.
 * DisplayChapterData stores the chapter record and styles the entry. A locked chapter is grayed
 * out with a lock icon; an unlocked one may show a restart button, and completion and continue
 * flags toggle a check mark and a play icon. Play and restart both send a PUT for the chapter id
 * with the player's auth headers and stop on logged-out or error responses. Otherwise they record
 * the returned chapter id in ChapterScreen.currentChapterId and call StartChapter, which switches
 * to the chapter title state and starts gameplay music.
 */
using Assets.Scripts.Api;
using Assets.Scripts.Helpers;
using Welsano;
using Welsano.Audio;
using Proyecto26;
using ThirdParty.Analytics;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Welsano.Localization;

public class DisplayChapter : MonoBehaviour
 {
    public Text txtChapterTitle;
    public Image imgBg;
    public GameObject imgLock;
    public AspectRatioFitter bgRatio;
    public Button btnReload;
    public Image[] imgChapters;
    public Material grayMaterial;
    [SerializeField]
    GameObject checkMark;
    [SerializeField]
    GameObject playIcon;

    /// <summary>
    /// Set by DisplayChapterData. Every click handler and request reads it, so the entry must be
    /// filled before any button is used.
    /// </summary>
    ChaptersGroupResponse.Chapter chapterDetail;
    static Action<int> aap;

    public void DisplayChapterData(int index, Sprite sprite, ChaptersGroupResponse.Chapter chapterDetail)
    {
        this.chapterDetail = chapterDetail;

        // The ratio comes from the bundled default background, not from the sprite passed in, so
        // every entry gets the same frame shape. For example, a 1024x512 texture gives 2.0.
        Sprite spriteLoad = Resources.Load<Sprite>("Default/chapter-background");
        bgRatio.aspectRatio = spriteLoad.texture.width / (float)spriteLoad.texture.height;
        imgBg.sprite = sprite;
        txtChapterTitle.text = chapterDetail.slug;
        // Both overlays are reset first so that calling this again for another chapter does not
        // keep the previous chapter's lock or restart state.
        btnReload.gameObject.SetActive(false);
        imgLock.gameObject.SetActive(false);

        // locked.parent alone decides the locked look: gray tint plus grayMaterial on the
        // background, the title and the first element of imgChapters.
        if (chapterDetail.locked.parent)
        {
            imgLock.SetActive(true);
            imgBg.color = Color.gray;
            txtChapterTitle.color = Color.gray;
            imgChapters[0].color = Color.gray;
            imgBg.material = grayMaterial;
            txtChapterTitle.material = grayMaterial;
            imgChapters[0].material = grayMaterial;
        }
        else
        {
            // Restores the white tint and default materials, undoing gray styling left by an
            // earlier locked chapter.
            imgBg.color = Color.white;
            txtChapterTitle.color = Color.white;
            imgChapters[0].color = Color.white;
            imgBg.material = null;
            txtChapterTitle.material = null;
            imgChapters[0].material = null;

            // Restart is only offered on unlocked chapters that allow it.
            if (chapterDetail.can_restart)
            {
                btnReload.gameObject.SetActive(true);
            }
        }

        checkMark.SetActive(chapterDetail.completed);
        playIcon.SetActive(chapterDetail.can_continue);
    }

    public void ReloadClickEvent()
    {
        // Asks for confirmation before restarting; the popup receives this component rather than a
        // callback lambda, and PopupCallback is the entry point that performs the restart.
        PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("CHAPTER_RESTART_TITLE"),
            LocalizationManager.Instance.GetValueForKey("CHAPTER_RESTART_TEXT"),
            this,
            false,     false);
    }
    public void _RestartChapter()
    {
        LoadingPanel.instance.EnableDisableObject(true);

        CSRequestHelper _param = new CSRequestHelper
        {
            Uri = RestApi.getAPI_ChapterRestart(chapterDetail.id),
            Method = "PUT",
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };


        ClientServerManager.SendServerCall(_param, (string response) =>
        {
            ChapterDataResponse.RootObject rootObj = JsonUtility.FromJson<ChapterDataResponse.RootObject>(response);
            // Logged-out and error responses end the flow here, so the chapter is neither started
            // nor tracked.
            if (GameManager.Instance.Response_IsLoggedOut(rootObj))
            {
                return;
            }
            if (GameManager.Instance.Response_HasErrors(rootObj))
            {
                GameManager.Instance.Response_ShowErrors("getAPI_ChapterRestart", rootObj);
                return;
            }
            // The current chapter id is taken from the server session, not from chapterDetail.id.
            ChapterScreen.currentChapterId = rootObj.session.avatar.chapter_id;

            StartChapter();

            AnalyticsManager.Instance.TrackContentEvent("chapter_restart", string.Empty);
        });
    }

    public void PopupCallback()
    {
        _RestartChapter();
    }

    public void PlayButtonClickEvent()
    {
        _PlayChapter();
    }

    /// <summary>
    /// Same flow as _RestartChapter but against the chapter start endpoint, with a chapter_start
    /// analytics event.
    /// </summary>
    public void _PlayChapter()
    {
        LoadingPanel.instance.EnableDisableObject(true);

        CSRequestHelper _param = new CSRequestHelper
        {
           
            Uri = RestApi.getAPI_ChapterStart(chapterDetail.id),
            Method = "PUT",
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };


        ClientServerManager.SendServerCall(_param, (string response) =>
        {
            ChapterDataResponse.RootObject rootObj = JsonUtility.FromJson<ChapterDataResponse.RootObject>(response);
            if (GameManager.Instance.Response_IsLoggedOut(rootObj))
            {
                return;
            }
            if (GameManager.Instance.Response_HasErrors(rootObj))
            {
                GameManager.Instance.Response_ShowErrors("getAPI_ChapterStart", rootObj);
                return;
            }
            ChapterScreen.currentChapterId = rootObj.session.avatar.chapter_id;

            StartChapter();

            AnalyticsManager.Instance.TrackContentEvent("chapter_start", string.Empty);
        });
    }

    /// <summary>
    /// Only locked entries react; the popup's close handler does nothing.
    /// </summary>
    public void LockedChapterClickEvent()
    {
        if(chapterDetail.locked.parent)
        {
            PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("CHAPTER_LOCKED_TITLE"),
                    LocalizationManager.Instance.GetValueForKey("CHAPTER_LOCKED_TEXT"), (buttonID) =>
                    {
                        // btn closed event
                    }
                   , true, true);
           
        }
    }

    void StartChapter()
    {
        // The title state receives the chapter's id, slug and title.
        GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTER_TITLE,chapterDetail.id, chapterDetail.slug, chapterDetail.title);
        AudioManager.Instance.PlayGamePlayMusic(true);
    }
}
