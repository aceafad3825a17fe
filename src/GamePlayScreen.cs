/*
 * Runs the in-chapter story screen. It keeps two states: the one being shown and the one shown
 * before it. When the player taps, picks an answer or submits text, it asks the wrapper for the
 * next state and animates from the old state to the new one. A step runs SendDelayedChapterAnswer,
 * then _PutChapterAnswer, which copies the shown state into prevState, then the wrapper callback
 * OnDataParsed, then SetupChapterData, and after old bubbles fade ShowElements, Anim_ApplyNewView
 * and Anim_ApplyBubblesShow. The scene view and weather take their snapshot in the same step, so
 * they compare the same pair of states.
 */
using Assets.Scripts.DressUp;
using Assets.Scripts.GamePlay;
using DG.Tweening;
using MoreMountains.NiceVibrations;
using RedBlueGames.Tools.TextTyper;
using System;
using System.Collections.Generic;
using Welsano;
using Welsano.Audio;
using Welsano.Helpers;
using ThirdParty.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Implements IPointerClickHandler, so a tap on this object's raycast targets reaches
/// OnPointerClick.
/// </summary>
public class GamePlayScreen : MonoBehaviour, IPointerClickHandler
{
	/// <summary>
	/// Set in both Awake and Start; other components reach this screen through it.
	/// </summary>
	public static GamePlayScreen Instance = null;
	/// <summary>
	/// Fade durations in seconds for every bubble panel. Anim_ClosePrevItems returns FADEOUT as its
	/// wait, and Anim_ApplyBubblesShow uses FADEIN as the least delay before taps are accepted
	/// again.
	/// </summary>
	private const float TIME_BUBBLE_FADEOUT = 0.5f;
	private const float TIME_BUBBLE_FADEIN = 0.5f;
	/// <summary>
	/// Least number of seconds between one request to the wrapper and the next; see
	/// SendDelayedChapterAnswer.
	/// </summary>
	private const float RESTAPI_MINIMUM_DELAY = 1f;
	public Assets.Scripts.GamePlay.BaseGameWrapper wrapper { get; private set; }
	/// <summary>
	/// currState is the state shown, or about to be shown. prevState is the snapshot StartAdding
	/// takes before each request. It decides which panels fade out, which phone animations play and
	/// whether the avatar fades.
	/// </summary>
	private Assets.Scripts.GamePlay.GamePlayScreenState currState = null;
	private Assets.Scripts.GamePlay.GamePlayScreenState prevState = null;
	public const int GAMEPLAYSTATE_ENTERING = 1;
	public const int GAMEPLAYSTATE_NORMAL = 2;
	/// <summary>
	/// Stays 0 until CustomInit sets ENTERING. The next ShowExtraEvents switches it to NORMAL and
	/// hides the splash background, so the splash covers only the first state of a chapter.
	/// </summary>
	private int gamePlayState = 0;
	/// <summary>
	/// Overwritten by CustomInit; used only in the end-of-chapter analytics label.
	/// </summary>
	private int currentChapterId = 29;
	public Camera gameCamera;
	/// <summary>
	/// One-based answer index sent by _PutChapterAnswer. SetupChapterData resets it to 1, and
	/// OnAnswerButton stores the button index plus one.
	/// </summary>
	private int answerSelected = 0;
	/// <summary>
	/// Time.fixedTime of the last request, or of CustomInit, compared against
	/// RESTAPI_MINIMUM_DELAY.
	/// </summary>
	private float startTick = 0;
	private float startTick0 = 0;
	/// <summary>
	/// Lets a tap anywhere on the screen advance. It is false while answers or an input box are
	/// shown and after the chapter ends, so only the buttons can proceed then.
	/// </summary>
	private bool clicksAnywhereEnabled = true;
    [SerializeField]
    private TakeScreenshot takeScreenshot;
    [SerializeField]
    private GameObject bottomTapCatcher;
	public GameObject eventImageHolder;
	public Image eventImage;
	public GameObject eventImageFrame;
	public AspectRatioFitter eventImageRatio;
	public CanvasGroup npcPanel;
	public Text textNPCMiddle;
    public TextTyper textNPCMiddleTextTyper;
    public Text textNPCHeader;
	public Image imageNPCHeaderBackground;
	public Image imageNPCVoiceTriangle;
	public Text textAskDialogBoxHeader;
	public Text textAskDialogInputField;
	public Text textAskDialogInputPlaceholder;
	public CanvasGroup inputBoxPanel;
	public CanvasGroup narrativePanel;
    public TextTyper textNarrativeTextTyper;
    public GameObject phonePanel;
	public GameObject callPhonePanel;
	public CanvasGroup mePanel;
    public Text mePanelText;
    public TextTyper mePanelTextTyper;
    public Image mePanelHeaderBackground;
	public Text mePanelHeaderText;
	public CanvasGroup mePanelThoughts;
    public Text mePanelThoughtsText;
    public TextTyper mePanelThoughtsTextTyper;
    public Image mePanelThoughtsHeaderBackground;
	public Text mePanelThoughtsHeaderText;
	public Transform answersContainer;
    public CanvasGroup answersPanel;
	/// <summary>
	/// Filled in order by Anim_ApplyBubblesShow, which indexes up to eight entries of both arrays,
	/// so each needs at least eight.
	/// </summary>
	public GameObject[] answerObj;
	public Text[] answerObjText;
	public GameObject btnDressUp;
	[SerializeField]
	private RectTransform slideInTopPanel;
	[SerializeField]
	private Text slideInTopPanelText;
	[SerializeField]
	private RectTransform slideInBottomDressUpButton;
	/// <summary>
	/// True once the bubbles have faded in. Every advance path clears it before sending, so a
	/// second tap cannot send twice.
	/// </summary>
	private bool nextEnabled = false;
    /// <summary>
    /// isTextTyping marks a typer that is still printing. currentTextTyping is the last typer
    /// Anim_ApplyBubblesShow started, and it is the one a tap skips.
    /// </summary>
    private bool isTextTyping = false;
    private TextTyper currentTextTyping;
    /// <summary>
    /// Deactivates all seven dialogue panel groups. Awake and CustomInit both call it, so no panel
    /// from an earlier chapter stays visible.
    /// </summary>
    private void HideGamePlayUIElements()
	{
		EnableDisableInputBox(false);
		EnableDisableNarrative(false);
		EnableDisableNPCPanel(false);
		EnableDisableMePanel(false);
		EnableDisableMePanelThoughts(false);
		EnableDisableAnswersPanel(false);
		EnableDisableEventImage(false);
	}
	void Awake()
	{
		Instance = this;

		// The screen starts inactive. The wrapper is handed to the scene view and the SMS phone,
		// so all three use the same data source.
		EnableDisableObject(false);
		HideGamePlayUIElements();

		wrapper = Assets.Scripts.GamePlay.GameDataWrapper.Instance;
		GameSceneView.Instance.wrapper = wrapper;
		GamePlayPhoneSMS.Instance.wrapper = wrapper;
		// All four typers report completion to the same handler. It clears isTextTyping and arms
		// the tap hint.
		textNarrativeTextTyper.PrintCompleted.AddListener(OnTypeTextCompleted);
		textNPCMiddleTextTyper.PrintCompleted.AddListener(OnTypeTextCompleted);
		mePanelTextTyper.PrintCompleted.AddListener(OnTypeTextCompleted);
		mePanelThoughtsTextTyper.PrintCompleted.AddListener(OnTypeTextCompleted);
		// Both states exist from the start, so CustomInit can call Reset and CopyTo on them right
		// away.
		currState = new Assets.Scripts.GamePlay.GamePlayScreenState();
		prevState = new Assets.Scripts.GamePlay.GamePlayScreenState();
	}
	void Start()
	{
		Instance = this;
	}

	/// <summary>
	/// Deactivating also clears the dress-up avatar objects. Activating does not reload them;
	/// CustomInit does that through LoadCurrentDressing.
	/// </summary>
	public void EnableDisableObject(bool value)
	{
		this.gameObject.SetActive(value);
		if(!value)
		{
			GamePlayDressUp.Instance.ClearAvatarObjects();
		}
	}
	/// <summary>
	/// The options, dress-up and bank buttons set the static isOpenChildObject. It blocks taps and
	/// Escape here until UpdateOpenChildObject or CustomInit clears it.
	/// </summary>
	public void GamesOptionsClickEvent()
	{
		isOpenChildObject = true;
		AudioManager.Instance.PlayButtonClickedSound();
		GameOptionsScreen.instance.OpenSettingsScreen();
	}
	public void DressUpClickEvent()
	{
		isOpenChildObject = true;
		AudioManager.Instance.PlayButtonClickedSound();
		DressUpScreen.instance.OpenDressUpScreen(true);
	}
	public void ScreenshotClickEvent()
	{
		AudioManager.Instance.PlayButtonClickedSound();
		// The slide-in panels are snapped back first so they do not appear in the capture.
		HideSlidingPanelsWithoutAnimation();
        takeScreenshot.Capture();
	}
	public void InAppClickEvent()
	{
		isOpenChildObject = true;
		AudioManager.Instance.PlayButtonClickedSound();
		InAppPurchaseScreen.instance.OpenBankScreen(true);
		AnalyticsManager.Instance.TrackContentEvent("bank", string.Empty);
	}
	public void CustomDone()
	{
		// With no argument, CancelInvoke drops every pending Invoke on this component: delayed
		// bubble shows, the tap hint, the top panel's auto-close and delayed requests.
		CancelInvoke();
		GameSceneView.Instance.CustomDone();
	}
	/// <summary>
	/// Resets everything for a chapter and shows its first state. Both states are reset, then
	/// MoveCurrStateToPrev copies the reset current state into prevState, so Anim_ClosePrevItems
	/// has nothing from an earlier chapter to fade. The title shows sTitle1 and sTitle2 joined with
	/// ", ", e.g. "A" and "B" give "A, B".
	/// </summary>
	public void CustomInit(int chapterIndex, string sTitle1, string sTitle2)
	{
		GameManager.SetRotationAuto();
		currentChapterId = chapterIndex;
		startTick = Time.fixedTime;
		startTick0 = startTick;
		gamePlayState = GAMEPLAYSTATE_ENTERING;
		wrapper.EnableLoadingPanelSplashBackground(true);

		currState.Reset();
		prevState.Reset();

		GameSceneView.Instance.EnableDisable(true);
		GameSceneView.Instance.CustomInit();

		GameSceneWeather.instance.EnableDisable(true);
		GameSceneWeather.instance.CustomInit();

		GamePlayPhoneCall.instance.CustomInit();
		GamePlayPhoneSMS.Instance.CustomInit();

		isOpenChildObject = false;

		isTextTyping = false;

		mePanelHeaderBackground.color = wrapper.GetColor(1);
		mePanelThoughtsHeaderBackground.color = wrapper.GetColor(1);
		mePanelHeaderText.color = wrapper.GetColor(4);
		mePanelThoughtsHeaderText.color = wrapper.GetColor(4);
		DisableTapHelper();
		HideGamePlayUIElements();

		if (GamePlayDressUp.Instance.HasDressUpAvatarEnabled())
		{
			btnDressUp.SetActive(true);
			GamePlayDressUp.Instance.LoadCurrentDressing();
		}
		else
		{
			btnDressUp.SetActive(false);
		}

		// Places the top panel above the screen at y 100 and the button below at y -140.
		// OnTopScreenClicked then sees y > -100 and slides both in for five seconds.
		CancelInvoke(nameof(OnTopScreenClicked));
		slideInTopPanel.anchoredPosition = new Vector2(0, 100);
		slideInTopPanelText.text = (sTitle1 + ", " + sTitle2);
		slideInBottomDressUpButton.anchoredPosition = new Vector2(0, -140);
		OnTopScreenClicked();

		MoveCurrStateToPrev();
		currState = wrapper.GetInitialGamePlayScreenState();

		nextEnabled = false;
		SetupChapterData();
	}
	/// <summary>
	/// Copying before resetting keeps the shown state as prevState. MoveCurrStateToPrev runs this
	/// together with the same step on the scene view and weather.
	/// </summary>
	public void StartAdding()
	{
		currState.CopyTo(prevState);
		currState.Reset();
	}
	/// <summary>
	/// Starts the scene view and weather transitions and waits for the longer of the two before
	/// showing bubbles. For example, 0.3 and 0.8 give a 0.8 s wait; a result of 0 or less shows
	/// them at once. Phone SMS and call animations play only when the mode changes between
	/// prevState and currState.
	/// </summary>
	public void Anim_ApplyNewView()
	{
		float fSceneViewWaitTimeout = GameSceneView.Instance.Anim_ApplyNewSceneView();
		fSceneViewWaitTimeout = Math.Max(fSceneViewWaitTimeout, GameSceneWeather.instance.Anim_ApplyNewSceneView());

		// The SMS history is cleared when there is no NPC (id 0) or the NPC changed.
		if (currState.npc_id == 0 || currState.npc_id != prevState.npc_id)
		{
			GamePlayPhoneSMS.Instance.ClearMessagesContainer();
		}

		if (!prevState.isSMSMode && currState.isSMSMode)
		{
			GamePlayPhoneSMS.Instance.ShowPhoneInAnim((int)currState.npc_id);
		}
		if (prevState.isSMSMode && !currState.isSMSMode)
		{
			GamePlayPhoneSMS.Instance.HidePhoneOutAnim();
		}

		if (!prevState.isCallMode && currState.isCallMode)
		{
			GamePlayPhoneCall.instance.ShowPhoneInAnim();
		}
		if (prevState.isCallMode && !currState.isCallMode)
		{
			GamePlayPhoneCall.instance.HidePhoneOutAnim();
		}

		// nameof gives only the method name. Invoke is called on the SMS component, so the resize
		// runs there 0.4 s later.
		GamePlayPhoneSMS.Instance.Invoke(nameof(GamePlayPhoneSMS.Instance.TriggerAnswerTextComponentsResize), 0.4f);

		if (fSceneViewWaitTimeout > 0f)
		{
			Invoke(nameof(Anim_ApplyBubblesShow), fSceneViewWaitTimeout);
		}
		else
		{
			Anim_ApplyBubblesShow();
		}
	}
	/// <summary>
	/// Called by all four typers. The tap hint appears 3 s after printing ends unless
	/// DisableTapHelper cancels it first.
	/// </summary>
	public void OnTypeTextCompleted()
	{
		isTextTyping = false;
        GameSceneView.Instance.StopSpeakAnimation();
        Invoke(nameof(EnableTapHelper), 3f);
    }
	/// <summary>
	/// Shows each bubble the current state asks for and fades it in over TIME_BUBBLE_FADEIN. Every
	/// text bubble types the same currState.text; when more than one applies, currentTextTyping
	/// ends on the last one started. In SMS mode, NPC and Me lines go to the phone coroutines, and
	/// ShowElements sets up the answers instead.
	/// </summary>
	private void Anim_ApplyBubblesShow()
	{
		float fSceneTextWaitTimeout = 0f;

		if (currState.sceneHasNarrative)
		{
            EnableDisableNarrative(true);

            if (textNarrativeTextTyper.isActiveAndEnabled)
            {
                textNarrativeTextTyper.TypeText(currState.text);
            }

            currentTextTyping = textNarrativeTextTyper;
            isTextTyping = true;
			narrativePanel.alpha = 0;
			narrativePanel.DOFade(1f, TIME_BUBBLE_FADEIN);

			fSceneTextWaitTimeout = Math.Max(fSceneTextWaitTimeout, TIME_BUBBLE_FADEIN);

			MonoBehaviour.print
			(
                "Narrative.text=" + currState.text
			);
		}

		if (currState.sceneHasNPC)
		{
			if (currState.isSMSMode)
			{
				StartCoroutine(GamePlayPhoneSMS.Instance.SetupNPC(currState));
			}
			else
			{
				EnableDisableNPCPanel(true);
				npcPanel.alpha = 0;
				npcPanel.DOFade(1f, TIME_BUBBLE_FADEIN);

				textNPCHeader.text = currState.npcHeaderText;
                if (textNPCMiddleTextTyper.isActiveAndEnabled)
                {
                    textNPCMiddleTextTyper.TypeText(currState.text);
                }
                
                currentTextTyping = textNPCMiddleTextTyper;

				MonoBehaviour.print
				(
					"NPC[" + currState.npcHeaderText + "].text=" + currState.text
				);

                isTextTyping = true;

				fSceneTextWaitTimeout = Math.Max(fSceneTextWaitTimeout, TIME_BUBBLE_FADEIN);
			}
		}

		if (currState.sceneHasMe)
		{
			if (currState.isSMSMode)
			{
				StartCoroutine(GamePlayPhoneSMS.Instance.SetupMe(currState.npcHeaderText, currState.text));
			}
			else
			{
				EnableDisableMePanel(true);

                if (mePanelTextTyper.isActiveAndEnabled)
                {
                    mePanelTextTyper.TypeText(currState.text);
                }

                currentTextTyping = mePanelTextTyper;

                isTextTyping = true;

                mePanelHeaderText.text = currState.npcHeaderText;
				mePanel.alpha = 0;
				mePanel.DOFade(1f, TIME_BUBBLE_FADEIN);

				// The avatar fades in only when neither Me panel was shown before, so it does not
				// fade again between two Me lines in a row; Anim_ClosePrevItems has the matching
				// fade-out.
				if (GamePlayDressUp.Instance.HasDressUpAvatarEnabled() && !prevState.sceneHasMe && !prevState.sceneHasMeThoughts)
				{
					GamePlayDressUp.Instance.FadeInAvatar(TIME_BUBBLE_FADEIN);
				}

				fSceneTextWaitTimeout = Math.Max(fSceneTextWaitTimeout, TIME_BUBBLE_FADEIN);

				MonoBehaviour.print
				(
					"Me[" + currState.npcHeaderText + "].text=" + currState.text
				);
			}
		}

		if (currState.sceneHasMeThoughts)
		{
			EnableDisableMePanelThoughts(true);

            if (mePanelThoughtsTextTyper.isActiveAndEnabled)
            {
                mePanelThoughtsTextTyper.TypeText(currState.text);
            }

            currentTextTyping = mePanelThoughtsTextTyper;

            isTextTyping = true;

			mePanelThoughtsHeaderText.text = currState.npcHeaderText;
			mePanelThoughts.alpha = 0f;
			mePanelThoughts.DOFade(1f, TIME_BUBBLE_FADEIN);

			if (GamePlayDressUp.Instance.HasDressUpAvatarEnabled() && !prevState.sceneHasMe && !prevState.sceneHasMeThoughts)
			{
				GamePlayDressUp.Instance.FadeInAvatar(TIME_BUBBLE_FADEIN);
			}

			fSceneTextWaitTimeout = Math.Max(fSceneTextWaitTimeout, TIME_BUBBLE_FADEIN);

			MonoBehaviour.print
			(
				"MeTh[" + currState.npcHeaderText + "].text=" + currState.text
			);
		}

		// With a non-full-screen dress-up avatar the name headers are hidden. Otherwise they show
		// and the text gets a 20 px left padding.
		if (currState.sceneHasMeThoughts || currState.sceneHasMe)
		{
			if (GamePlayDressUp.Instance.HasDressUpAvatarEnabled() && !GamePlayDressUp.Instance.HasFullScreenAvatar())
			{
				mePanelHeaderBackground.gameObject.SetActive(false);
				mePanelThoughtsHeaderBackground.gameObject.SetActive(false);
			}
			else
			{
				mePanelHeaderBackground.gameObject.SetActive(true);
				mePanelThoughtsHeaderBackground.gameObject.SetActive(true);
				mePanelThoughtsText.transform.parent.GetComponent<VerticalLayoutGroup>().padding.left = 20;
				mePanelText.transform.parent.GetComponent<VerticalLayoutGroup>().padding.left = 20;
			}
		}

		if (currState.sceneHasAnswers && !currState.isSMSMode)
		{
			EnableDisableAnswersPanel(true);
		
			// n carries over into the second loop. With 3 answers, slots 0 to 2 are filled and
			// slots 3 to 7 are hidden.
			int n = 0;
			string sT = string.Empty;
			for(; n < currState.answerTexts.Count; n++)
			{
				sT += currState.answerTexts[n] + " | ";
				answerObj[n].gameObject.SetActive(true);
				answerObjText[n].text = currState.answerTexts[n];
			}
			MonoBehaviour.print
			(
				"Answers.text=" + sT
			);
			for(; n < 8; n++)
			{
				answerObj[n].SetActive(false);
			}

			answersPanel.alpha = 0f;
			answersPanel.DOFade(1f, TIME_BUBBLE_FADEIN);

			fSceneTextWaitTimeout = Math.Max(fSceneTextWaitTimeout, TIME_BUBBLE_FADEIN);
		}

		if (currState.sceneHasInputPanel)
		{
			textAskDialogInputPlaceholder.text = currState.sceneInputPanelPlaceholderText;

			EnableDisableInputBox(true);

			inputBoxPanel.alpha = 0;
			inputBoxPanel.DOFade(1f, TIME_BUBBLE_FADEIN);

			fSceneTextWaitTimeout = Math.Max(fSceneTextWaitTimeout, TIME_BUBBLE_FADEIN);
		}

		// Each shown panel sets the wait to TIME_BUBBLE_FADEIN, and this clamp covers a state with
		// none. Either way, taps come back 0.5 s after the bubbles start.
		if (fSceneTextWaitTimeout < TIME_BUBBLE_FADEIN)
		{
			fSceneTextWaitTimeout = TIME_BUBBLE_FADEIN;
		}

		Invoke(nameof(SetAllowClicksTrue), fSceneTextWaitTimeout);
	}
	/// <summary>
	/// Keeps requests at least RESTAPI_MINIMUM_DELAY apart, measured from startTick. A tap 0.3 s
	/// after the last request waits 0.7 s more; after 1 s or longer it sends at once. The loading
	/// panel goes up right away, which blocks answer buttons and taps in the meantime.
	/// </summary>
	private void SendDelayedChapterAnswer()
	{
		nextEnabled = false;

		wrapper.EnableLoadingPanel(true);

		float fElapsedTime = Time.fixedTime - startTick;
		if (fElapsedTime < RESTAPI_MINIMUM_DELAY)
		{
			Invoke(nameof(_PutChapterAnswer), RESTAPI_MINIMUM_DELAY - fElapsedTime);
		}
		else
		{
			_PutChapterAnswer();
		}
	}
	/// <summary>
	/// Copies the shown state into prevState before sending, so the following SetupChapterData can
	/// compare old and new. Input-panel states send the typed text, or the placeholder when it is
	/// empty; all others send answerSelected. Both paths pass OnDataParsed as the callback.
	/// </summary>
	private void _PutChapterAnswer()
	{
		wrapper.EnableLoadingPanel(true);

		startTick = Time.fixedTime;
		if (currState.sceneHasInputPanel)
		{
			MoveCurrStateToPrev();
			MonoBehaviour.print("Entered InputPanelText: " + ReadDialogInputFieldText());
			wrapper.SendInputString(ReadDialogInputFieldText(), OnDataParsed);
		}
		else
		{
			MoveCurrStateToPrev();
			wrapper.SendAnswer(answerSelected, OnDataParsed);
		}
	}
	/// <summary>
	/// Takes the next state as current, builds it, then hides the loading panel so input is
	/// accepted again.
	/// </summary>
	private void OnDataParsed(Assets.Scripts.GamePlay.GamePlayScreenState state)
	{
		currState = state;

		SetupChapterData();

		wrapper.EnableLoadingPanel(false);
	}
	private void LaunchEventImageFrameAnim()
	{
		RectTransform rt = eventImageFrame.GetComponent<RectTransform>();

		// The frame slides down by its own height over 0.5 s, then from 2.5 s slides back to 0,
		// finishing at 3 s.
		var seq = DOTween.Sequence();
		seq.Insert(0f, eventImageFrame.transform.DOLocalMoveY(-rt.rect.height, 0.5f));
		seq.Insert(2.5f, eventImageFrame.transform.DOLocalMoveY(0, 0.5f));
	}

	private void MoveCurrStateToPrev()
	{
		GameSceneView.Instance.StartAdding();
		GameSceneWeather.instance.StartAdding();
		StartAdding();
	}
	/// <summary>
	/// Builds the scene for currState. An end-of-chapter state passes the next-chapter values to
	/// EndOfChapter and clears the scene view and weather. It shows the final view after the old
	/// bubbles fade and turns both input flags off. Any other state sets the background and
	/// characters, fades the old bubbles, then shows the new elements after that delay.
	/// ShowExtraEvents runs at once without waiting.
	/// </summary>
	private void SetupChapterData()
	{
		if (currState.endOfChapter_Completed)
		{
			EndOfChapter.Instance.nextChapterValue = currState.endOfChapter_Next;
			EndOfChapter.Instance.nextChapterValue_Slug = currState.endOfChapter_NextSlug;
			EndOfChapter.Instance.nextChapterValue_Title = currState.endOfChapter_NextTitle;
			EndOfChapter.Instance.OnChapterEnded();

			AnalyticsManager.Instance.TrackContentEvent("end_of_chapter", "End Of Chapter {" + currentChapterId + "}");

			GameSceneView.Instance.CleanForEndOfChapter();
			GameSceneWeather.instance.CleanForEndOfChapter();

			float fHideTime = Anim_ClosePrevItems();
			if (fHideTime > 0)
			{
				Invoke(nameof(Anim_ApplyNewView), fHideTime); //Wait for all previous items to hide
			}
			else
			{
				Anim_ApplyNewView();
			}

			nextEnabled = false;
			clicksAnywhereEnabled = false;
			return;
		}

		// Default answer for a plain tap; the answer buttons overwrite it.
		answerSelected = 1;

		GameSceneView.Instance.SetBackgroundParallaxType(currState.backgroundParallaxType);
		if (!string.IsNullOrEmpty(currState.sceneBackgroundUrl))
		{
			GameSceneView.Instance.SetBackground(AssetCache.Instance.LoadSprite(currState.sceneBackgroundUrl));
		}

		GameSceneView.Instance.SetNumberOfCharacters(0);
		// Characters are skipped only when a full-screen dress-up avatar is enabled and the state
		// shows Me or Me thoughts; in every other case each listed character is added.
		if (!GamePlayDressUp.Instance.HasDressUpAvatarEnabled() || (!GamePlayDressUp.Instance.HasFullScreenAvatar() || !currState.sceneHasMe && !currState.sceneHasMeThoughts))
		{
			for (int n = 0; n < currState.characters.Count; n++)
			{
				Assets.Scripts.GamePlay.GamePlayScreenState.Character ch = currState.characters[n];
				if (ch.isAnimation)
				{
					GameSceneView.Instance.AddCharacterAnimation(ch.characterName, (int)ch.npc_id, ch.mediaUrl);
				}
				else
				{
					// An empty mediaUrl still adds the character, with a null sprite.
					if (!string.IsNullOrEmpty(ch.mediaUrl))
					{
						GameSceneView.Instance.AddCharacterImage(ch.characterName, (int)ch.npc_id, AssetCache.Instance.LoadSprite(ch.mediaUrl));
					}
					else
					{
						GameSceneView.Instance.AddCharacterImage(ch.characterName, (int)ch.npc_id, null);
					}
				}
			}
		}

		DisableTapHelper();

		float fHideTime2 = Anim_ClosePrevItems();
		if (fHideTime2 > 0)
		{
			Invoke(nameof(ShowElements), fHideTime2);
		}
		else
		{
			ShowElements();
		}
		ShowExtraEvents();
	}
	/// <summary>
	/// Plays the new state's side effects. It stops the cached sound when the previous state had
	/// sound and this one does not. It then loads and shows an event image, vibrates, and loads and
	/// plays a sound. The image and sound are fetched through AssetCache under Utils.UrlAsKey of
	/// the URL and handled in callbacks.
	/// </summary>
	private void ShowExtraEvents()
	{
		if (prevState.events_hasSound && !currState.events_hasSound)
		{
			AudioManager.Instance.StopAssetCacheSound();
		}

		if (currState.events_hasImage)
		{
			string sUrl = currState.events_imageUrl;
			AssetCache.Instance.EnqueueOneResAndWait
			(
				Utils.UrlAsKey(sUrl),
				sUrl, delegate (bool success) {
					if (!success)
					{
						// When the image download fails, the retry callback runs ShowExtraEvents
						// again from the top.
						GameManager.Instance.Response_ErrorRetry(1, delegate () { 
							ShowExtraEvents();
						});
						return;
					}

					EnableDisableEventImage(true);

					Sprite sp = AssetCache.Instance.LoadSprite(Utils.UrlAsKey(sUrl));

					// The aspect ratio is width over height, e.g. a 1200x800 texture gives 1.5.
					eventImageRatio.aspectRatio = ((float)sp.texture.width / (float)sp.texture.height);
					eventImage.sprite = sp;
					Invoke(nameof(LaunchEventImageFrameAnim), 0.5f);

					AnalyticsManager.Instance.TrackContentEvent("picture_unlocked", string.Empty);
				}, 
				false
			);
		}

		if (currState.events_hasVibrate)
		{
			VibrateByPlanEvent(currState.events_vibrationPlan);
		}

		if (currState.events_hasSound)
		{
			string sUrl = currState.events_soundUrl;
			AssetCache.Instance.EnqueueOneResAndWait
			(
				Utils.UrlAsKey(sUrl),
				sUrl, delegate (bool success) {
					if (success)
					{
						AudioManager.Instance.PlayAssetCacheSound(Utils.UrlAsKey(sUrl));
					}
				},
				false
			);
		}

		if (gamePlayState == GAMEPLAYSTATE_ENTERING)
		{
			gamePlayState = GAMEPLAYSTATE_NORMAL;
			wrapper.EnableLoadingPanelSplashBackground(false);
		}
	}
	/// <summary>
	/// The plan is a list of integer durations separated by commas, e.g. "0,200,100,300" becomes
	/// {0,200,100,300}. An empty or non-numeric entry makes int.Parse throw FormatException. In
	/// Android's vibration-pattern convention, a repeat index of -1 plays the pattern once.
	/// </summary>
	private void VibrateByPlanEvent(string vibPlan)
	{
		string[] pS = vibPlan.Split(',');
		long[] vP = new long[pS.Length];
		for (int n = 0; n < pS.Length; n++)
		{
			vP[n] = int.Parse(pS[n]);
		}
		MMVibrationManager.AndroidVibrate(vP, -1);
	}
	/// <summary>
	/// Runs after the old bubbles have faded. Applies weather and filters, sets up phone answers
	/// and NPC focus, then calls Anim_ApplyNewView. clicksAnywhereEnabled is set true first and
	/// turned off again when the state needs a button or text input.
	/// </summary>
	private void ShowElements()
	{
		clicksAnywhereEnabled = true;

		GameSceneWeather.instance.SetWeather(currState);

		if (currState.filters.Count > 0)
		{
			// Each filter name is checked on its own, so several can apply, in this fixed order;
			// unknown names are ignored.
			if (currState.filters.Contains("black"))
			{
				GameSceneView.Instance.SetFilter_Black();
			}

			if (currState.filters.Contains("black-and-white"))
			{
				GameSceneView.Instance.SetFilter_Grayscale();
			}

			if (currState.filters.Contains("blood"))
			{
				GameSceneView.Instance.SetFilter_Blood();
			}

			if (currState.filters.Contains("flashback"))
			{
				GameSceneView.Instance.SetFilter_Flashback();
			}

			if (currState.filters.Contains("blur"))
			{
				GameSceneView.Instance.SetFilter_Blur();
			}

			if (currState.filters.Contains("trauma"))
			{
				GameSceneView.Instance.SetFilter_Trauma();
			}

			if (currState.filters.Contains("drunk"))
			{
				GameSceneView.Instance.SetFilter_Drunk();
			}

			if (currState.filters.Contains("thoughts"))
			{
				GameSceneView.Instance.SetFilter_Thought();
			}
		}

		if (currState.isSMSMode)
		{
			GamePlayPhoneSMS.Instance.ClearAnswers();
		}

		if (currState.sceneHasInputPanel || currState.sceneHasAnswers)
		{
			clicksAnywhereEnabled = false;
		}

		if (currState.sceneHasAnswers && currState.isSMSMode)
		{
			GamePlayPhoneSMS.Instance.SetupAnswers(currState);
		}

		if (currState.sceneHasNPC)
		{
			SetupNPC();
		}

		if (currState.isCallMode || currState.isSMSMode)
		{
			// Phone call and SMS states show no scene characters.
			GameSceneView.Instance.ForceNoCharacters();
		}

		Anim_ApplyNewView();
	}

	/// <summary>
	/// Fades out each panel prevState showed and returns how long to wait: TIME_BUBBLE_FADEOUT if
	/// any fade started, else 0. The event image is hidden at once. Each fade's completion checks
	/// currState, which by then holds the new state, so a panel the new state also uses stays
	/// active and is faded back in.
	/// </summary>
	private float Anim_ClosePrevItems()
	{
		EnableDisableEventImage(false);

		float fTimeNeeded = 0f;

		if (prevState.sceneHasNarrative)
		{
			narrativePanel.DOFade(0f, TIME_BUBBLE_FADEOUT).OnComplete(delegate
			{
				if (!currState.sceneHasNarrative)
				{
					EnableDisableNarrative(false);
				}
			});
			fTimeNeeded = TIME_BUBBLE_FADEOUT;
		}

		// In SMS mode the NPC and Me lines were on the phone, not on these panels, so nothing is
		// faded here.
		if (prevState.sceneHasNPC && !prevState.isSMSMode)
		{
			npcPanel.DOFade(0f, TIME_BUBBLE_FADEOUT).OnComplete(delegate
			{
				if (!currState.sceneHasNPC)
				{
					EnableDisableNPCPanel(false);
				}
			});
			fTimeNeeded = TIME_BUBBLE_FADEOUT;
		}

		if (prevState.sceneHasMe && !prevState.isSMSMode)
		{
			mePanel.DOFade(0f, TIME_BUBBLE_FADEOUT).OnComplete(delegate
			{
				if (!currState.sceneHasMe)
				{
					EnableDisableMePanel(false);
				}
			});
			fTimeNeeded = TIME_BUBBLE_FADEOUT;

			if (GamePlayDressUp.Instance.HasDressUpAvatarEnabled() && !currState.sceneHasMe && !currState.sceneHasMeThoughts)
			{
				GamePlayDressUp.Instance.FadeOutAvatar(TIME_BUBBLE_FADEOUT);
			}
		}

		if (prevState.sceneHasMeThoughts)
		{
			mePanelThoughts.DOFade(0f, TIME_BUBBLE_FADEOUT).OnComplete(delegate
			{
				if (!currState.sceneHasMeThoughts)
				{
					EnableDisableMePanelThoughts(false);
				}
			});
			fTimeNeeded = TIME_BUBBLE_FADEOUT;

			if (GamePlayDressUp.Instance.HasDressUpAvatarEnabled() && !currState.sceneHasMe && !currState.sceneHasMeThoughts)
			{
				GamePlayDressUp.Instance.FadeOutAvatar(TIME_BUBBLE_FADEOUT);
			}
		}

		if (prevState.sceneHasAnswers)
		{
			answersPanel.DOFade(0f, TIME_BUBBLE_FADEOUT).OnComplete(delegate
			{
				if (!currState.sceneHasAnswers)
				{
					EnableDisableAnswersPanel(false);
				}
			});
			fTimeNeeded = TIME_BUBBLE_FADEOUT;
		}

		if (prevState.sceneHasInputPanel)
		{
			inputBoxPanel.DOFade(0f, TIME_BUBBLE_FADEOUT).OnComplete(delegate
			{
				if (!currState.sceneHasInputPanel)
				{
					EnableDisableInputBox(false);
				}
			});
			fTimeNeeded = TIME_BUBBLE_FADEOUT;
		}

		return fTimeNeeded;
	}
	/// <summary>
	/// Invoked once the bubbles fade in. Until then, taps and answers are ignored unless
	/// OnAnswerButton gets ignoreNextEnabled.
	/// </summary>
	private void SetAllowClicksTrue()
	{
		nextEnabled = true;
	}

	/// <summary>
	/// Hides the tap hint, cancels a pending EnableTapHelper and shows bottomTapCatcher again;
	/// EnableTapHelper does the reverse.
	/// </summary>
	private void DisableTapHelper()
	{
		CancelInvoke(nameof(EnableTapHelper));
		TapAnimation.instance.EnableDisableObject(false);
		bottomTapCatcher.SetActive(true);
	}

	private void EnableTapHelper()
	{
		TapAnimation.instance.EnableDisableObject(true);
		bottomTapCatcher.SetActive(false);
	}

	/// <summary>
	/// Focuses the speaking character and zooms in when npcZoom is set. A face of "hide" or "voice"
	/// hides the character and shows the voice triangle. Gender "male" or "female" picks header
	/// colour 2 or 3; any other value keeps the previous header colour.
	/// </summary>
	private void SetupNPC()
	{
		GameSceneView.Instance.SetFocusOn(currState.npcName);
		if (currState.npcZoom)
		{
			GameSceneView.Instance.SetZoomInCharacter(currState.npcName);
		}

		if (currState.npcFace.Equals("hide") || currState.npcFace.Equals("voice"))
		{
			GameSceneView.Instance.SetHideCharacter(currState.npcName);
			imageNPCVoiceTriangle.enabled = true;
		}
		else
		{
			imageNPCVoiceTriangle.enabled = false;
		}
		GameSceneView.Instance.SetFace(currState.npcFace);

		if ("male".Equals(currState.gender))
		{
			imageNPCHeaderBackground.color = wrapper.GetColor(2);
			textNPCHeader.color = wrapper.GetColor(4);
		}
		if ("female".Equals(currState.gender))
		{
			imageNPCHeaderBackground.color = wrapper.GetColor(3);
			textNPCHeader.color = wrapper.GetColor(4);
		}
	}

	/// <summary>
	/// Advances only when nextEnabled is set and no child screen is open. nextEnabled is cleared
	/// before sending, so repeated taps are dropped.
	/// </summary>
	void processClick()
	{
		if (nextEnabled)
		{
			if (isOpenChildObject)
			{
				return;
			}

			DisableTapHelper();
			AudioManager.Instance.PlayTapSound();
			nextEnabled = false;
			SendDelayedChapterAnswer();
		}
	}

	/// <summary>
	/// A tap during typing only finishes the text. The next tap can advance if taps anywhere are
	/// allowed and the loading panel is down.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData)
	{
        if (isTextTyping)
        {
            currentTextTyping.Skip();
            AudioManager.Instance.PlayTapSound();
            return;
        }

        if (clicksAnywhereEnabled && !wrapper.IsLoadingPanelEnabled())
        {
            processClick();
        }
    }

    public void EnableDisableInputBox(bool b)
	{
		inputBoxPanel.gameObject.SetActive(b);
	}

	public void EnableDisableNarrative(bool b)
	{
		narrativePanel.gameObject.SetActive(b);
	}

	public void EnableDisableNPCPanel(bool b)
	{
		npcPanel.gameObject.SetActive(b);
	}

	public void EnableDisableMePanel(bool b)
	{
		mePanel.gameObject.SetActive(b);
	}

	public void EnableDisableMePanelThoughts(bool b)
	{
		mePanelThoughts.gameObject.SetActive(b);
	}

	public void EnableDisableAnswersPanel(bool b)
	{
		answersPanel.gameObject.SetActive(b);
	}

	public void EnableDisableEventImage(bool b)
	{
		eventImageHolder.SetActive(b);
		eventImage.gameObject.SetActive(b);
		eventImageFrame.gameObject.SetActive(b);
	}

	/// <summary>
	/// Single-argument overload for button bindings. It always hides the tap hint, even when the
	/// answer is not sent.
	/// </summary>
	public void OnAnswerButton(int n)
	{
		OnAnswerButton(n, false);
		DisableTapHelper();
	}
	/// <summary>
	/// Ignored while loading. answerSelected is stored before the nextEnabled check, e.g. button 2
	/// stores 3. ignoreNextEnabled sends even before the bubbles finish fading in.
	/// </summary>
	public void OnAnswerButton(int n, bool ignoreNextEnabled = false)
	{
		if (wrapper.IsLoadingPanelEnabled())
		{
			return;
		}

		answerSelected = n+1;
		if (nextEnabled || ignoreNextEnabled)
		{
			AudioManager.Instance.PlayTapSound();
			nextEnabled = false;
			SendDelayedChapterAnswer();
		}
	}

	/// <summary>
	/// Sends only when the field, or its placeholder, gives non-empty trimmed text.
	/// </summary>
	public void OnInputDataOK()
	{
		if (wrapper.IsLoadingPanelEnabled())
		{
			return;
		}

		if (nextEnabled)
		{
			if (ReadDialogInputFieldText().Length > 0)
			{
				AudioManager.Instance.PlayTapSound();
				nextEnabled = false;
				SendDelayedChapterAnswer();
			}
		}
	}
	/// <summary>
	/// Falls back to the placeholder when the trimmed input is empty, so the placeholder acts as a
	/// default answer. For example, "  " with placeholder "yes" returns "yes".
	/// </summary>
	private string ReadDialogInputFieldText()
	{
		string sR = textAskDialogInputField.text.Trim();
		if (sR.Length == 0)
		{
			sR = textAskDialogInputPlaceholder.text.Trim();
		}
		return sR;
	}

	void Update()
	{
		// In Unity, Escape is also the Android back button; it leaves the screen unless a child
		// screen is open.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
            if (!isOpenChildObject)
            {
                BackEvent();
            }
		}
	}

	public void BackEvent()
	{
		wrapper.EnableLoadingPanelSplashBackground(true);
		GameManager.Instance.SwitchTo(3);
	}
	/// <summary>
	/// Static, so it is shared by every instance and can be read without one.
	/// </summary>
	public static bool isOpenChildObject = false;
	/// <summary>
	/// Clears the block set by the options, dress-up and bank buttons and restores automatic
	/// rotation.
	/// </summary>
	public void UpdateOpenChildObject()
	{
		isOpenChildObject = false;
		GameManager.SetRotationAuto();
	}
	public void BtnEventImageClicked()
	{
		AudioManager.Instance.PlayButtonClickedSound();

		EnableDisableEventImage(false);
	}
	/// <summary>
	/// Toggles the top title panel and the dress-up button. A hidden panel sits at y 100, above
	/// -100, so it slides to -120, the button slides to 0, and the method schedules itself again 5
	/// s later. A shown panel at -120 slides back to 100, the button goes to -140, and any pending
	/// auto-close is cancelled.
	/// </summary>
	public void OnTopScreenClicked()
	{
		if(slideInTopPanel.anchoredPosition.y > -100)
		{
			slideInTopPanel.DOAnchorPosY(-120, 0.5f).SetEase(Ease.OutCubic);
			slideInBottomDressUpButton.DOAnchorPosY(0, 0.5f).SetEase(Ease.OutCubic);
			Invoke(nameof(OnTopScreenClicked), 5f);
		}
		else
		{
			slideInTopPanel.DOAnchorPosY(100, 0.6f).SetEase(Ease.OutCubic);
			slideInBottomDressUpButton.DOAnchorPosY(-140, 0.5f).SetEase(Ease.OutCubic);
			CancelInvoke(nameof(OnTopScreenClicked));
		}
	}
	/// <summary>
	/// Snaps a shown panel and the button to their hidden positions without a tween and cancels the
	/// auto-close; does nothing when they are already hidden.
	/// </summary>
	private void HideSlidingPanelsWithoutAnimation()
	{
		if(slideInTopPanel.anchoredPosition.y <= -100)
		{
			Vector2 vR = slideInTopPanel.anchoredPosition;
			vR.y = 100;
			slideInTopPanel.anchoredPosition = vR;

			vR = slideInBottomDressUpButton.anchoredPosition;
			vR.y = -140;
			slideInBottomDressUpButton.anchoredPosition = vR;

			CancelInvoke(nameof(OnTopScreenClicked));
		}
	}
	public bool devMode_forceEndOfChapter = false;
}
