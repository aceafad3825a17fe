/*
 * Shows a chapter's title card while that chapter's data loads, then hands off to gameplay.
 * CustomInit resets the layout, fills in the texts, starts the intro tweens and asks the gameplay
 * wrapper to start the chapter, passing OnProgress and OnChapterStartDataLoaded as callbacks. When
 * loading ends, timed Invoke calls run the closing cover animation and then switch the game state,
 * so the card stays up for at least about three seconds. CustomDone stops this sequence early by
 * finishing all tweens and cancelling the pending Invokes.
 */
using UnityEngine;
using UnityEngine.UI;
using Welsano;
using Welsano.Localization;
using DG.Tweening;
using UnityEngine.Events;
using Assets.Scripts.Api;
using ThirdParty.Notifications;

public class ChapterTitleScreen : MonoBehaviour {
    public static ChapterTitleScreen instance = null;
    public Image imgBackground;
    public Image imgCoverTransparent;
    public Image imgCoverClosing1;
    public Image imgCoverClosing2;

    public RectTransform textFrame;
    public RectTransform textFrameShadows;

    public Text textTitle;
    public Text textDesc;
    public Text textLoadingProgress;

    public Text textTitleShadow;
    public Text textDescShadow;

    public Image imgProgressBar;

    private void Awake()
    {
        // Sets the static instance, then starts hidden; while inactive, Update does not run, so
        // Escape only works while the card is shown.
        instance = this;
        EnableDisableObject(false);
    }

    public void EnableDisableObject(bool value)
    {
        this.gameObject.SetActive(value);
    }

    public void CustomDone()
    {
        // CompleteAll finishes every running DOTween tween, not just this screen's, and
        // CancelInvoke drops the scheduled GoToNextScreen and StartClosingAnim calls.
        DOTween.CompleteAll();
        this.CancelInvoke();
    }


    private int currentChapterId;
    private float startTick;
    private Vector3 baseCoverPosition;
    private Vector3 baseTextFramePosition;
    private Vector3 baseTextFrameShadowsPosition;

    bool firstInit = false;
    public void CustomInit(int vId , string vSlug , string vTitle )
    {
        // Base positions are read once, before any tween has moved these objects, so each later
        // call restores the same layout.
        if (!firstInit)
        {
            firstInit = true;
            baseCoverPosition = imgCoverTransparent.transform.localPosition;
            baseTextFramePosition = textFrame.transform.localPosition;
            baseTextFrameShadowsPosition = textFrameShadows.transform.localPosition;
        }

        imgCoverClosing1.enabled = false;
        imgCoverClosing2.enabled = false;


        imgCoverTransparent.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);

        startTick = Time.fixedTime;
        this.currentChapterId = vId;

        OneSignalManager.SharedInstance.AddTag("current_chapter_id", currentChapterId.ToString());

        // The localized template has its "{{ slug }}" placeholder replaced; the result is kept in
        // sTitle so that GoToNextScreen can pass it on.
        string v1 = LocalizationManager.Instance.GetValueForKey("CHAPTER_SLUG");
        v1 = v1.Replace("{{ slug }}", vSlug);
        sTitle = v1;
        textTitle.text = v1;
        textDesc.text = vTitle;
        textTitleShadow.text = textTitle.text;
        textDescShadow.text = textDesc.text;

        imgBackground.sprite = Resources.Load<Sprite>("Default/chapter-background");


        this.textLoadingProgress.text = "";

        startTick = Time.fixedTime;


        // The cover starts 1600 units below its resting spot and slides up to the cached y over
        // two seconds.
        imgCoverTransparent.transform.localPosition = new Vector3(baseCoverPosition.x, -1600, baseCoverPosition.z);
        textFrame.transform.localPosition = baseTextFramePosition;
        textFrameShadows.transform.localPosition = baseTextFrameShadowsPosition;

        RectTransform rt = GetComponent<RectTransform>();

        // With anchors (0,0.5) to (1,1), the frame fills the top half of its parent. The relative
        // tweens below shift both anchors by -0.5 over one second, ending at (0,0) to (1,0.5),
        // which is the bottom half.
        textFrame.anchorMin = new Vector2(0, 0.5f);
        textFrame.anchorMax = Vector2.one;
        textFrame.anchoredPosition = Vector2.zero;
       
        textFrameShadows.anchorMin = new Vector2(0, 0.5f);
        textFrameShadows.anchorMax = Vector2.one;
        textFrameShadows.anchoredPosition = Vector2.zero;

        DOTween.Sequence()
            .Join(DOTween.To(() => textFrame.anchorMin, x => textFrame.anchorMin = x, new Vector2(0, -0.5f), 1f))
            .Join(DOTween.To(() => textFrame.anchorMax, x => textFrame.anchorMax = x, new Vector2(0, -0.5f), 1f))
            .SetRelative(true).Play();

        DOTween.Sequence()
          .Join(DOTween.To(() => textFrameShadows.anchorMin, x => textFrameShadows.anchorMin = x, new Vector2(0, -0.5f), 1f))
          .Join(DOTween.To(() => textFrameShadows.anchorMax, x => textFrameShadows.anchorMax = x, new Vector2(0, -0.5f), 1f))
          .SetRelative(true).Play();


        imgCoverTransparent.transform.DOLocalMoveY(baseCoverPosition.y, 2f);
        
        ReadChapterStart();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackEvent();
        }
    }

    void BackEvent()
    {
        GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTERS);
    }

    private void ReadChapterStart()
    {
        GamePlayScreen.Instance.wrapper.StartChapter(this.currentChapterId , OnChapterStartDataLoaded, OnProgress);
    }
    private void OnProgress(string assetName, int index, int allCnt)
    {
        // Progress is shown only when the total is positive, formatted like "(3/10)" after the
        // localized label.
        if (allCnt > 0) {
            this.textLoadingProgress.text = LocalizationManager.Instance.GetValueForKey("LOADING_IN_PROGRESS") + (" (" + index + "/" + allCnt + ")");
        }
    }

    private void OnChapterStartDataLoaded()
    {
        LoadingPanel.instance.EnableDisableObject(false);
        // The card is shown for at least three seconds. For example, if loading took 1.2 s, the
        // closing covers start 1.8 s later (t=3.0) and the switch comes 2.3 s later (t=3.5).
        // Invoke finds both methods by name, so renaming them breaks this schedule.
        float diffTime = (Time.fixedTime - startTick);
        if (diffTime < 3)
        {
            this.Invoke("GoToNextScreen", 3.5f - diffTime);
            this.Invoke("StartClosingAnim", 3f - diffTime);
        }
        else
        {
            this.Invoke("GoToNextScreen", 0.5f);
            StartClosingAnim();
        }
    }

    private void StartClosingAnim()
    {
        imgCoverClosing1.enabled = true;
        imgCoverClosing2.enabled = true;

        // The two covers start 1600 units below and above, then meet around the base y over 0.5 s,
        // ending 4 units above and 4 units below it. This fits the half-second gap before
        // GoToNextScreen.
        imgCoverClosing1.transform.localPosition = new Vector3(baseCoverPosition.x, -1600, baseCoverPosition.z);
        imgCoverClosing2.transform.localPosition = new Vector3(baseCoverPosition.x, 1600, baseCoverPosition.z);
        imgCoverClosing1.transform.DOLocalMoveY(baseCoverPosition.y + 4, 0.5f);
        imgCoverClosing2.transform.DOLocalMoveY(baseCoverPosition.y - 4, 0.5f);
    }

    private string sTitle;
    private void GoToNextScreen()
    {
        // If the screen was hidden before the delayed call arrived, no state switch happens.
        if (this.gameObject.activeSelf == true) {
            GameManager.Instance.SwitchTo(GameManager.GAMESTATE_INGAMEPLAY, this.currentChapterId, sTitle , textDesc.text);
        }
    }
}
