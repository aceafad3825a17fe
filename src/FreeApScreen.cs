/*
 * Runs a slide-in screen of four timed reward chests: daily reward, random chest, calendar chest
 * and coins chest. Their countdowns come from the server and tick down locally. OnLoadGameData
 * prepares the art, LoadChestRewards fetches each chest's timer, and Update counts the timers down
 * and shows OPEN when one runs out. The click handlers require a loaded chest with an expired
 * timer, may show a rewarded video, and then call the matching open endpoint. Each successful open
 * saves the returned energy and coins, reloads the affected chest and plays the chained reward
 * coroutines. OnDisable clears the loaded flags and the native ad, so the next opening starts
 * fresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Api;
using DG.Tweening;
using Welsano;
using Welsano.Audio;
using Welsano.Helpers;
using Welsano.Localization;
using ThirdParty.Analytics;
using ThirdParty.Mediation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Assets.Scripts.Helpers;

public class FreeApScreen : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other screens can reach this component once it has woken.
    /// </summary>
    public static FreeApScreen instance;

    public AspectRatioFitter bgRatio;

    public Image bg;
    public Image imgCharcter;

    [SerializeField] Text dailyRewardAmountText;
    [SerializeField] Text dailyRewardTimerText;
    [SerializeField] Image dailyRewardChestImage;

    [SerializeField] Text randomChestAmountText;
    [SerializeField] Text randomeChestTimerText;
    [SerializeField] Image randomChestImage;

    [SerializeField] GameObject rewardPrefab;
    [SerializeField] Transform rewardListConent;
    [SerializeField] GameObject rewardPopup;
    [SerializeField] GameObject chestParticle;
    [SerializeField] GameObject coinsParticle;

    [SerializeField] Transform freeAppParent;

    [SerializeField] Image calendarBg;
    [SerializeField] Image calendarChestImage;
    [SerializeField] Text txtCalendarRewardName;
    [SerializeField] Text txtCalendarRewardAmount;
    [SerializeField] Text txtCalendarRewardBonus;
    [SerializeField] Text txtCalendarTimer;
    [SerializeField] GameObject calendarRewardNormalPrefab;
    [SerializeField] GameObject calendarRewardGrayPrefab;
    [SerializeField] Transform calendarRewardParent;

    [SerializeField] Transform bannerAdParent;

    /// <summary>
    /// Off-screen anchored position. The screen slides up from here to y 0 when opened and back
    /// down when closed.
    /// </summary>
    Vector2 hiddenPosition = new Vector2(0f, -400f);

    #region Gray Scaled Objects
    [Header("Gray Scaled Objects")]
    [SerializeField] Image[] grayScaleImages;
    [SerializeField] Text[] grayScaleTexts;

    /// <summary>
    /// Original colors of grayScaleImages and grayScaleTexts, captured in Awake index by index.
    /// </summary>
    Color[] imageColors;
    Color[] textColors;
    #endregion

    /// <summary>
    /// Seconds left, as reported by the server. Update subtracts Time.deltaTime each frame while
    /// the matching loaded flag is set, and a value of 0 or below means the chest can be opened.
    /// </summary>
    private float dailyRewardTimer;
    private float randomChestTimer;
    /// <summary>
    /// Each loaded flag is set only after a successful server response. OnDisable clears the flag,
    /// and the click handlers refuse to act while it is false.
    /// </summary>
    private bool isDailyRewardLoaded;
    private bool isRandomChestLoaded;
    /// <summary>
    /// Set once LoadChestImages has run. Until then, Update and the calendar callback leave the
    /// chest sprites untouched.
    /// </summary>
    private bool isChestImageLoaded;

    /// <summary>
    /// True only while both the calendar chest and the random chest are ready, as decided in
    /// Update. OpenSafeWinsClickEvent reads it to block the random chest.
    /// </summary>
    private bool currentGrayScale;

    RectTransform rectTransform;

    bool isCalendarChestLoaded;
    /// <summary>
    /// Last calendar payload received. LoadChestImages and the claim popup read it, so they depend
    /// on a successful LoadCalendarChest.
    /// </summary>
    CalendarResponse.Payload calendarPayload;
    float calendarTimer;

    /// <summary>
    /// Native ad created by OpenFreeAppScreen. Its clicks are disabled while popups, videos or
    /// reward animations are up, and it is disposed in OnDisable.
    /// </summary>
    GameObject nativeAdGO;

    #region COINS CHEST
    [SerializeField] GameObject coinsChest;
    bool isCoinsChestLoaded;
    float coinstChestTimer;
    [SerializeField] Text coinsChestTimerText;
    [SerializeField] Image coinsChestImage;
    #endregion
    public CanvasGroup canvasGroup;

    [SerializeField] GameObject rewardAnimation;
    [SerializeField] Image chestOpened;
    [SerializeField] Image chestClosed;

    /// <summary>
    /// Subscribes to the game-data event and then deactivates the object. Deactivating runs
    /// OnDisable while every flag is still false, so only the native-ad check there applies.
    /// </summary>
    void Awake()
    {
        instance = this;
        rectTransform = GetComponent<RectTransform>();
        ActionEvents.OnLoadGameData += OnLoadGameData;
        EnableDisableObject(false);
        InitGrayScaleColors();
    }

    /// <summary>
    /// Resets each loaded chest back to the loading text and clears its flag, so the next
    /// LoadChestRewards fetches fresh timers instead of resuming stale ones. Disposing the native
    /// ad makes OpenFreeAppScreen build a new one on the next opening.
    /// </summary>
    void OnDisable()
    {
        if (isDailyRewardLoaded && dailyRewardTimerText != null)
        {
            isDailyRewardLoaded = false;
            dailyRewardTimerText.text = LocalizationManager.Instance.GetValueForKey("LOADING3");
        }

        if (isRandomChestLoaded && randomeChestTimerText != null)
        {
            isRandomChestLoaded = false;
            randomeChestTimerText.text = LocalizationManager.Instance.GetValueForKey("LOADING3");
        }

        if (isCalendarChestLoaded && txtCalendarTimer != null)
        {
            isCalendarChestLoaded = false;
            txtCalendarTimer.text = LocalizationManager.Instance.GetValueForKey("LOADING3");
        }

        if (isCoinsChestLoaded && coinsChestTimerText != null)
        {
            isCoinsChestLoaded = false;
            coinsChestTimerText.text = LocalizationManager.Instance.GetValueForKey("LOADING3");
        }

        if (nativeAdGO != null)
        {
            nativeAdGO.GetComponent<NativeAdView>().DisposeAd();
            nativeAdGO = null;
        }
    }

    /// <summary>
    /// Unity calls this only while the object is active, so timers do not advance while the screen
    /// is hidden. A running timer shows the opened sprite and a countdown, and an expired one shows
    /// the closed sprite and OPEN.
    /// </summary>
    private void Update()
    {
        if (isDailyRewardLoaded)
        {
            if (dailyRewardTimer > 0)
            {
                // The cast truncates. For example, 3725.6 seconds gives 3725, which displays as
                // 01:02:05.
                dailyRewardTimerText.text = ConvertSecondsToTimeString((int)dailyRewardTimer);
                dailyRewardTimer -= Time.deltaTime;
                if (isChestImageLoaded)
                {
                    dailyRewardChestImage.sprite = Resources.Load<Sprite>("Default/opened");
                }
            }
            else
            {
                dailyRewardTimerText.text = LocalizationManager.Instance.GetValueForKey("OPEN");
                if (isChestImageLoaded)
                {
                    dailyRewardChestImage.sprite = Resources.Load<Sprite>("Default/closed");
                }
            }
        }

        if (isRandomChestLoaded)
        {
            if (randomChestTimer > 0)
            {
                randomeChestTimerText.text = ConvertSecondsToTimeString((int)randomChestTimer);
                randomChestTimer -= Time.deltaTime;
                if (isChestImageLoaded)
                {
                    randomChestImage.sprite = Resources.Load<Sprite>("Default/opened");
                }
            }
            else
            {
                randomeChestTimerText.text = LocalizationManager.Instance.GetValueForKey("OPEN");
                if (isChestImageLoaded)
                {
                    randomChestImage.sprite = Resources.Load<Sprite>("Default/closed");
                }

                // Grayscale is only re-evaluated once the random chest is ready. It becomes true
                // when the calendar chest is also claimable at that moment.
                if (isCalendarChestLoaded && calendarTimer <= 0)
                {
                    SetGrayScale(true);
                }
                else
                {
                    SetGrayScale(false);
                }
            }
        }

        if (isCalendarChestLoaded)
        {
            if (calendarTimer > 0)
            {
                txtCalendarTimer.text = ConvertSecondsToTimeString((int)calendarTimer);
                calendarTimer -= Time.deltaTime;
            }
            else
            {
                txtCalendarTimer.text = LocalizationManager.Instance.GetValueForKey("OPEN");
            }
        }

        if (isCoinsChestLoaded)
        {
            if (coinstChestTimer > 0)
            {
                coinsChestTimerText.text = ConvertSecondsToTimeString((int)coinstChestTimer);
                coinstChestTimer -= Time.deltaTime;
                if (isChestImageLoaded)
                {
                    coinsChestImage.sprite = Resources.Load<Sprite>("Default/opened");
                }
            }
            else
            {
                coinsChestTimerText.text = LocalizationManager.Instance.GetValueForKey("OPEN");
                if (isChestImageLoaded)
                {
                    coinsChestImage.sprite = Resources.Load<Sprite>("Default/closed");
                }
            }
        }

        //BACK
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape acts as the back button and runs the full close sequence each time it is
            // pressed while the screen is active.
            CloseClickEvent();
        }
    }

    public void EnableDisableObject(bool value)
    {
        gameObject.SetActive(value);
    }

    //Load on game strart
    private void OnLoadGameData()
    {
        // Activates the object for the setup below, then deactivates it again before the chest
        // images load.
        EnableDisableObject(true);
        bg.sprite = Resources.Load<Sprite>("Default/chapter-background");
        if (bg.sprite != null)
        {
            // Sizes the fitter to the texture's width/height. For example, 1920x1080 gives about
            // 1.78.
            bgRatio.aspectRatio = (((float)bg.sprite.texture.width) / ((float)bg.sprite.texture.height));
        }

        imgCharcter.sprite = Resources.Load<Sprite>("Default/npc-default");

        // The calendar panel reuses the same background sprite and gets its own fitter ratio.
        calendarBg.sprite = bg.sprite;
        if (calendarBg.sprite != null)
        {
            calendarBg.GetComponent<AspectRatioFitter>().aspectRatio = (((float)calendarBg.sprite.texture.width) / ((float)calendarBg.sprite.texture.height));
        }

        // Parks the screen off-screen so the opening tween slides it up from y -400.
        rectTransform.anchoredPosition = hiddenPosition;
        EnableDisableObject(false);

        LoadChestImages();
    }

    /// <summary>
    /// Issues four independent server requests. Each one fills in its own chest when its response
    /// arrives.
    /// </summary>
    public void LoadChestRewards()
    {
        LoadRandomChest();
        LoadCalendarChest();
        LoadCoinsChest();
        LoadDailyReward();
    }

    /// <summary>
    /// Also loads the sprites used by the reward animation. If the calendar response arrived first,
    /// its chest sprite is set here, because the callback skipped it while images were not yet
    /// loaded.
    /// </summary>
    private void LoadChestImages()
    {
        isChestImageLoaded = true;
        chestOpened.sprite = Resources.Load<Sprite>("Default/opened");
        chestClosed.sprite = Resources.Load<Sprite>("Default/closed");

        if (isCalendarChestLoaded)
        {
            if (calendarPayload.current.completed)
            {
                calendarChestImage.sprite = Resources.Load<Sprite>("Default/opened");
            }
            else
            {
                calendarChestImage.sprite = Resources.Load<Sprite>("Default/closed");
            }
        }
    }

    private void LoadDailyReward()
    {
        // The displayed daily amount comes from the game config, not from the server timer
        // response.
        dailyRewardAmountText.text = GameManager.Instance.getGameData().GetBigConfig().payload.game.ux.player.energy.daily.ToString();

        _checkDailyReward();
    }

    private void LoadRandomChest()
    {
        int firstRandomRewardItem = GameManager.Instance.getGameData().GetBigConfig().payload.game.ux.plugins.gatcha.rewards.energy.amount.min;
        int secondRandomRewardItem = GameManager.Instance.getGameData().GetBigConfig().payload.game.ux.plugins.gatcha.rewards.energy.amount.max;

        // A fixed reward is shown as a number, for example min 5 and max 5 shows "5". A range such
        // as 3 to 8 shows "???".
        if (firstRandomRewardItem == secondRandomRewardItem)
        {
            randomChestAmountText.text = secondRandomRewardItem.ToString();
        }
        else
        {
            randomChestAmountText.text = "???";
        }

        _LoadRandomChest();
    }

    void LoadCoinsChest()
    {
        // With coins disabled in the menu, the coins chest is hidden and no request is made.
        if (MenuScreen.instance.isCoinsEnabled)
        {
            // An existing load is kept. A claim clears this flag first so that the timer is
            // refetched.
            if (isCoinsChestLoaded)
            {
                return;
            }

            CSRequestHelper request = new CSRequestHelper()
            {
                Uri = RestApi.GetAPI_GetCoinsChest(GameManager.Instance.getGameData().GetAvatarId()),
                Method = "GET",
                Headers = GameManager.Instance.getGameData().buildAuthDict()
            };

            ClientServerManager.SendServerCall<string>(request, delegate (string response)
            {
                CoinsChestResponse.Timer.RootObject payload = JsonUtility.FromJson<CoinsChestResponse.Timer.RootObject>(response);

                // An unparsable response schedules a retry of the whole load through the
                // error-retry helper. A logged-out or error response stops without setting the
                // flag.
                if (payload == null)
                {
                    GameManager.Instance.Response_ErrorRetry(0, LoadCoinsChest);
                    return;
                }

                if (GameManager.Instance.Response_IsLoggedOut(payload))
                {
                    return;
                }

                if (GameManager.Instance.Response_HasErrors(payload))
                {
                    GameManager.Instance.Response_ShowErrors("GetAPI_GetCoinsChest", payload, true);
                    return;
                }

                coinstChestTimer = payload.payload.timer;
                isCoinsChestLoaded = true;

                // An already-expired timer raises the reward-available event and shows OPEN at
                // once, without waiting for the next Update.
                if (payload.payload.timer <= 0)
                {
                    ActionEvents.ChestRewardIsAvailable();
                    coinsChestTimerText.text = LocalizationManager.Instance.GetValueForKey("OPEN");
                }

            }, true, false);
        }
        else
        {
            coinsChest.SetActive(false);
        }
    }

    void LoadCalendarChest()
    {
        // Only one successful calendar load is used until the flag is cleared after a claim or on
        // closing.
        if (isCalendarChestLoaded)
        {
            return;
        }

        CSRequestHelper request = new CSRequestHelper()
        {
            Uri = RestApi.GetAPI_GetCalendarData(GameManager.Instance.getGameData().GetAvatarId()),
            Method = "GET",
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };

        ClientServerManager.SendServerCall<string>(request, delegate (string response)
        {
            // Same null, logged-out and error handling as the coins chest, except that
            // calendarPayload is stored before the logged-out and error checks.
            CalendarResponse.RootObject payload = JsonUtility.FromJson<CalendarResponse.RootObject>(response);

            if (payload == null)
            {
                GameManager.Instance.Response_ErrorRetry(0, LoadCalendarChest);
                return;
            }

            calendarPayload = payload.payload;

            if (GameManager.Instance.Response_IsLoggedOut(payload))
            {
                return;
            }

            if (GameManager.Instance.Response_HasErrors(payload))
            {
                GameManager.Instance.Response_ShowErrors("GetAPI_GetCalendarData", payload, true);
                return;
            }

            // The timer is taken only after the checks pass. isCalendarChestLoaded stays false
            // until the list below has been built.
            calendarTimer = calendarPayload.timer;

            txtCalendarRewardName.text = calendarPayload.current.name;
            txtCalendarRewardAmount.text = calendarPayload.current.reward + "";
            txtCalendarRewardBonus.text = calendarPayload.current.bonus + "";
            // The bonus row, two levels above the bonus text, is hidden when the bonus is 0.
            txtCalendarRewardBonus.transform.parent.parent.gameObject.SetActive(calendarPayload.current.bonus != 0);

            if (isChestImageLoaded)
            {
                if (calendarPayload.current.completed)
                {
                    calendarChestImage.sprite = Resources.Load<Sprite>("Default/opened");
                }
                else
                {
                    calendarChestImage.sprite = Resources.Load<Sprite>("Default/closed");
                }
            }

            //DESTROY CALENDAR REWARD CHILDS
            if (calendarRewardParent.childCount > 0)
            {
                // Without this, every reload would append another copy of the calendar list.
                RemoveAllChildren(calendarRewardParent);
            }

            //CREATE CELANDER REWARD WITH LIST COUNT
            GameObject go;
            // Each entry uses the gray prefab if already completed and the normal prefab
            // otherwise. Scale and position are reset after re-parenting so the layout places it.
            for (int i = 0; i < calendarPayload.calendar.Count; i++)
            {
                if (calendarPayload.calendar[i].completed)
                {
                    go = Utils.Instantiate(calendarRewardGrayPrefab);
                }
                else
                {
                    go = Utils.Instantiate(calendarRewardNormalPrefab);
                }
                go.transform.SetParent(calendarRewardParent);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;

                //SET DATA TO CALENDAR REWARD
                go.GetComponent<CalendarRewardView>().Init(calendarPayload.calendar[i].name, calendarPayload.calendar[i].reward);
            }

            // Set last, so a failure while building the list leaves the chest reported as not
            // loaded.
            isCalendarChestLoaded = true;
        }, true, false);
    }

    private void _checkDailyReward()
    {
        CSRequestHelper request = new CSRequestHelper()
        {
            Uri = RestApi.getAPI_checkDailyReward(),
            Method = "GET",
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };

        ClientServerManager.SendServerCall<string>(request, delegate (string response)
        {
            // This response is not null-checked before use, unlike the other timer loads.
            DailyRewardResponse.Timer.RootObject payload = JsonUtility.FromJson<DailyRewardResponse.Timer.RootObject>(response);

            if (GameManager.Instance.Response_IsLoggedOut(payload))
            {
                return;
            }

            if (GameManager.Instance.Response_HasErrors(payload))
            {
                GameManager.Instance.Response_ShowErrors("getAPI_checkDailyReward", payload, true);
                return;
            }

            // Same pattern as the other chests: store the timer, mark it loaded, and fire the
            // availability event when the timer is already at 0 or below.
            dailyRewardTimer = payload.payload.timer;
            isDailyRewardLoaded = true;

            if (payload.payload.timer <= 0)
            {
                ActionEvents.ChestRewardIsAvailable();
                dailyRewardTimerText.text = LocalizationManager.Instance.GetValueForKey("OPEN");
            }

        }, true, false);
    }

    private void _LoadRandomChest()
    {
        CSRequestHelper request = new CSRequestHelper()
        {
            Uri = RestApi.getAPI_checkRandomChest(),
            Method = "GET",
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };

        ClientServerManager.SendServerCall<string>(request, delegate (string response)
        {
            RandomChestResponse.Timer.RootObject payload = JsonUtility.FromJson<RandomChestResponse.Timer.RootObject>(response);

            if (payload == null)
            {
                // Retries by calling _LoadRandomChest directly. LoadRandomChest would refresh the
                // amount text again.
                GameManager.Instance.Response_ErrorRetry(0, delegate ()
                {
                    _LoadRandomChest();
                });

                return;
            }

            if (GameManager.Instance.Response_IsLoggedOut(payload))
            {
                return;
            }

            if (GameManager.Instance.Response_HasErrors(payload))
            {
                GameManager.Instance.Response_ShowErrors("getAPI_checkRandomChest", payload, true);
                return;
            }

            randomChestTimer = payload.payload.timer;
            isRandomChestLoaded = true;

            if (payload.payload.timer <= 0)
            {
                ActionEvents.ChestRewardIsAvailable();
                randomeChestTimerText.text = LocalizationManager.Instance.GetValueForKey("OPEN");
            }

        }, true, false);
    }

    /// <summary>
    /// Only acts on a loaded calendar chest whose timer has run out. Native ad clicks are disabled
    /// first so taps on the popup cannot reach the ad.
    /// </summary>
    public void ClaimCalendarChestClickEvent()
    {
        if (isCalendarChestLoaded && calendarTimer <= 0)
        {
            if (nativeAdGO != null)
            {
                nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(false);
            }

            if (MediationManager.Instance.IsRewardedVideoAvailable())
            {
                // Puts the payload's rewardVideo value into the text. For example, a value of 3
                // replaces "{{ amount }}" with "3".
                string bodyText = LocalizationManager.Instance.GetValueForKey("WATCH_REWARD_VIDEO_TEXT", false).Replace("{{ amount }}", calendarPayload.rewardVideo.ToString());

                PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("WATCH_VIDEO", false),
                bodyText,
                delegate (int button)
                {
                    switch (button)
                    {
                        // Button 1 watches a video. The handlers are attached before
                        // ShowRewardedVideo so that completion or close events reach them.
                        case 1:
                            {
                                MediationManager.Instance.OnRewardedVideoWatchedCompletely += OnRewardedVideoForDailyRewardCompleted;
                                MediationManager.Instance.OnRewardedVideoClosed += HandleOnRewardedVideoClosedDailyReward;

                                if (MediationManager.Instance.ShowRewardedVideo())
                                {
                                    AnalyticsManager.Instance.TrackContentEvent("rewardVideo_start", "At Open Calendar Chest");
                                }
                                else
                                {
                                    // The video did not start, so the handlers are detached again
                                    // and ad clicks are restored through PopupCallback.
                                    MediationManager.Instance.OnRewardedVideoWatchedCompletely -= OnRewardedVideoForDailyRewardCompleted;
                                    MediationManager.Instance.OnRewardedVideoClosed -= HandleOnRewardedVideoClosedDailyReward;
                                    PopupCallback();
                                }

                                AnalyticsManager.Instance.TrackContentEvent("open_calendar_reward_chest", "[\"rewardVideo\":true]");
                            }
                            break;
                        // Button 0 claims without a video. The request carries false for the video
                        // flag.
                        case 0:
                            {
                                _connectRewards(false);
                                AnalyticsManager.Instance.TrackContentEvent("open_calendar_reward_chest", "[\"rewardVideo\":false]");
                            }
                            break;
                    }
                }, false, true);
            }
            else
            {
                // With no video available, the chest is claimed directly with no popup.
                _connectRewards(false);
                AnalyticsManager.Instance.TrackContentEvent("open_calendar_reward_chest", "[\"rewardVideo\":false]");
            }
        }
    }

    /// <summary>
    /// Re-enables native ad clicks after a claim attempt ends without a video starting.
    /// </summary>
    void PopupCallback()
    {
        if (nativeAdGO != null)
        {
            nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(true);
        }
    }

    /// <summary>
    /// Requires a loaded coins chest with an expired timer. Unlike the calendar, no choice popup is
    /// shown: the video starts immediately.
    /// </summary>
    public void OpenCoinsChestClickEvent()
    {
        if (!isCoinsChestLoaded || coinstChestTimer > 0)
        {
            return;
        }

        MediationManager.Instance.OnRewardedVideoWatchedCompletely += HandleOnCoinsVideoCompleted;
        MediationManager.Instance.OnRewardedVideoClosed += HandleOnCoinsVideoClosed;

        if (nativeAdGO != null)
        {
            nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(false);
        }

        // If the video cannot start, the handlers are detached and a no-video popup is shown. Any
        // button on it re-enables ad clicks.
        if (!MediationManager.Instance.ShowRewardedVideo())
        {
            MediationManager.Instance.OnRewardedVideoWatchedCompletely -= HandleOnCoinsVideoCompleted;
            MediationManager.Instance.OnRewardedVideoClosed -= HandleOnCoinsVideoClosed;

            PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("NO_VIDEO_ADS_TITLE", false),
                   LocalizationManager.Instance.GetValueForKey("NO_VIDEO_ADS_BODY", false),
                   delegate (int button)
                   {
                       if (nativeAdGO != null)
                       {
                           nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(true);
                       }
                   }, true, true);
        }
        else
        {
            AnalyticsManager.Instance.TrackContentEvent("rewardVideo_start", "At Open Coins Chest");
        }
        // Tracked whether or not the video started.
        AnalyticsManager.Instance.TrackContentEvent("open_coins_chest", String.Empty);
    }

    /// <summary>
    /// Both handlers are detached so the close event that follows completion does not run the close
    /// handler for this watch. Ad clicks stay disabled until ResetAnim runs after the reward
    /// animation.
    /// </summary>
    void HandleOnCoinsVideoCompleted()
    {
        MediationManager.Instance.OnRewardedVideoWatchedCompletely -= HandleOnCoinsVideoCompleted;
        MediationManager.Instance.OnRewardedVideoClosed -= HandleOnCoinsVideoClosed;

        RewardOpenCoinsChest();

        AnalyticsManager.Instance.TrackContentEvent("rewardVideo_completed", "At Open Coins Chest");
    }

    /// <summary>
    /// Covers closing the video without a completion event arriving first. It restores ad clicks.
    /// </summary>
    void HandleOnCoinsVideoClosed()
    {
        MediationManager.Instance.OnRewardedVideoWatchedCompletely -= HandleOnCoinsVideoCompleted;
        MediationManager.Instance.OnRewardedVideoClosed -= HandleOnCoinsVideoClosed;

        if (nativeAdGO != null)
        {
            nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(true);
        }

        AnalyticsManager.Instance.TrackContentEvent("rewardVideo_closed", "At Open Coins Chest");
    }

    /// <summary>
    /// Claims the coins chest with a PUT to the same URI that the timer load reads with GET.
    /// </summary>
    void RewardOpenCoinsChest()
    {
        CSRequestHelper request = new CSRequestHelper()
        {
            Uri = RestApi.GetAPI_GetCoinsChest(GameManager.Instance.getGameData().GetAvatarId()),
            Method = "PUT",
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };

        ClientServerManager.SendServerCall<string>(request, delegate (string response)
        {
            // Hides the loading panel before parsing, so it is cleared even when the response
            // turns out to be an error.
            LoadingPanel.instance.EnableDisableObject(false);
            CoinsChestResponse.Open.RootObject payload = JsonUtility.FromJson<CoinsChestResponse.Open.RootObject>(response);

            if (GameManager.Instance.Response_IsLoggedOut(payload))
            {
                return;
            }

            if (GameManager.Instance.Response_HasErrors(payload))
            {
                GameManager.Instance.Response_ShowErrors("GetAPI_GetCoinsChest", payload, true);
                return;
            }

            //Save data
            GameManager.Instance.getGameData().UpdateEnergyInfo(
                payload.session.avatar.energy_daily,
                payload.session.avatar.energy_premium,
                payload.session.avatar.coins);

            GameManager.Instance.UpdateSessionAdsData(payload.session.ads);

            // Type 2 plays the coins animation with the reward amount as its single value.
            StartCoroutine(ShowPreRewardAnimation(null, 2, payload.payload.reward));

        }, true, false);
        // Tracked as soon as the request is sent, without waiting for the response.
        AnalyticsManager.Instance.TrackContentEvent("show_ad", "At Random Chest Open (Video)");
    }

    public void OpenSafeWinsClickEvent()
    {
        // While the calendar chest is claimable, the random chest shows an error popup instead of
        // opening. This component is passed as the popup's callback target.
        if (currentGrayScale)
        {
            if (nativeAdGO != null)
            {
                nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(false);
            }

            PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("RANDOM_CHEST_ERROR_TITLE", false),
                   LocalizationManager.Instance.GetValueForKey("RANDOM_CHEST_ERROR_BODY", false),
                   this, true, true);

            return;
        }

        // Past the grayscale check, the random chest must be loaded and expired before a video is
        // offered.
        if (!isRandomChestLoaded || randomChestTimer > 0)
        {
            return;
        }

        MediationManager.Instance.OnRewardedVideoWatchedCompletely += OnRewardedVideoForRandomChestCompleted;
        MediationManager.Instance.OnRewardedVideoClosed += HandleOnRewardedVideoClosedRandomChest;

        if (nativeAdGO != null)
        {
            nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(false);
        }

        if (!MediationManager.Instance.ShowRewardedVideo())
        {
            MediationManager.Instance.OnRewardedVideoWatchedCompletely -= OnRewardedVideoForRandomChestCompleted;
            MediationManager.Instance.OnRewardedVideoClosed -= HandleOnRewardedVideoClosedRandomChest;

            PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("NO_VIDEO_ADS_TITLE", false),
                   LocalizationManager.Instance.GetValueForKey("NO_VIDEO_ADS_BODY", false),
                   delegate (int button)
                   {
                       if (nativeAdGO != null)
                       {
                           nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(true);
                       }
                   }, true, true);
        }
        else
        {
            AnalyticsManager.Instance.TrackContentEvent("rewardVideo_start", "At Open Random Chest");
        }
        AnalyticsManager.Instance.TrackContentEvent("open_random_chest", string.Empty);
    }

    /// <summary>
    /// Always shows the watch-or-skip popup, even when no rewarded video is available. If the video
    /// then fails to start, ad clicks are restored.
    /// </summary>
    public void OpenDailyEarningClickEvent()
    {
        if (isDailyRewardLoaded && dailyRewardTimer <= 0)
        {
            if (nativeAdGO != null)
            {
                nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(false);
            }

            string bodyText = LocalizationManager.Instance.GetValueForKey("REWARD_VIDEO_TEXT", false);

            PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("WATCH_VIDEO", false),
                bodyText,
                delegate (int button)
                {
                    switch (button)
                    {
                        // Shares its completion and close handlers with the calendar claim. Both
                        // paths end in _connectRewards.
                        case 1:
                            {
                                MediationManager.Instance.OnRewardedVideoWatchedCompletely += OnRewardedVideoForDailyRewardCompleted;
                                MediationManager.Instance.OnRewardedVideoClosed += HandleOnRewardedVideoClosedDailyReward;

                                if (MediationManager.Instance.ShowRewardedVideo())
                                {
                                    AnalyticsManager.Instance.TrackContentEvent("rewardVideo_start", "At Open Daily Reward Chest");
                                }
                                else
                                {
                                    MediationManager.Instance.OnRewardedVideoWatchedCompletely -= OnRewardedVideoForDailyRewardCompleted;
                                    MediationManager.Instance.OnRewardedVideoClosed -= HandleOnRewardedVideoClosedDailyReward;
                                    PopupCallback();
                                }

                                AnalyticsManager.Instance.TrackContentEvent("open_daily_reward_chest", "[\"rewardVideo\":true]");
                            }
                            break;
                        case 0:
                            {
                                _connectRewards(false);
                                AnalyticsManager.Instance.TrackContentEvent("open_daily_reward_chest", "[\"rewardVideo\":false]");
                            }
                            break;
                    }
                }, false, true);
        }
    }

    /// <summary>
    /// Detaches both handlers before claiming with the video flag set to true.
    /// </summary>
    private void OnRewardedVideoForDailyRewardCompleted()
    {
        MediationManager.Instance.OnRewardedVideoWatchedCompletely -= OnRewardedVideoForDailyRewardCompleted;
        MediationManager.Instance.OnRewardedVideoClosed -= HandleOnRewardedVideoClosedDailyReward;

        _connectRewards(true);

        AnalyticsManager.Instance.TrackContentEvent("rewardVideo_completed", "At Open Calendar Chest");
    }

    /// <summary>
    /// One endpoint serves both the daily and the calendar claims, taking the avatar id and whether
    /// a video was watched. The loading panel is shown for the request and hidden in the callback.
    /// </summary>
    private void _connectRewards(bool isVideoWatched)
    {
        CSRequestHelper request = new CSRequestHelper()
        {
            Uri = RestApi.getAPI_openDailyReward(GameManager.Instance.getGameData().GetAvatarId(), isVideoWatched),
            Method = "GET",
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };

        LoadingPanel.instance.EnableDisableObject(true);

        ClientServerManager.SendServerCall<string>(request, delegate (string response)
        {
            LoadingPanel.instance.EnableDisableObject(false);

            RandomChestResponse.Open.RootObject payload = JsonUtility.FromJson<RandomChestResponse.Open.RootObject>(response);
            if (GameManager.Instance.Response_IsLoggedOut(payload))
            {
                return;
            }

            if (GameManager.Instance.Response_HasErrors(payload))
            {
                GameManager.Instance.Response_ShowErrors("getAPI_openDailyReward", payload, true);
                return;
            }

            //SAVE DATA
            GameManager.Instance.getGameData().UpdateEnergyInfo(
                payload.session.avatar.energy_daily,
                payload.session.avatar.energy_premium,
                payload.session.avatar.coins);

            // Saved session ads data comes from the response before the animation starts.
            GameManager.Instance.UpdateSessionAdsData(payload.session.ads);

            // Type 1 shows the energy amount. The animation also reloads both the calendar chest
            // and the daily reward.
            StartCoroutine(ShowPreRewardAnimation(null, 1, payload.payload.energy));

        }, true, false);
        AnalyticsManager.Instance.TrackContentEvent("show_ad", "At Daily Reward Chest Open (Video).");
    }

    /// <summary>
    /// The loading panel is shown here. The callback in _RewardOpenBox hides it.
    /// </summary>
    private void OnRewardedVideoForRandomChestCompleted()
    {
        MediationManager.Instance.OnRewardedVideoWatchedCompletely -= OnRewardedVideoForRandomChestCompleted;
        MediationManager.Instance.OnRewardedVideoClosed -= HandleOnRewardedVideoClosedRandomChest;

        LoadingPanel.instance.EnableDisableObject(true);

        _RewardOpenBox();

        AnalyticsManager.Instance.TrackContentEvent("rewardVideo_completed", "At Open Random Chest");
    }

    private void _RewardOpenBox()
    {
        CSRequestHelper request = new CSRequestHelper()
        {
            Uri = RestApi.getAPI_openRandomChest(),
            Method = "GET",
            Headers = GameManager.Instance.getGameData().buildAuthDict()
        };

        ClientServerManager.SendServerCall<string>(request, delegate (string response)
        {
            LoadingPanel.instance.EnableDisableObject(false);
            RandomChestResponse.Open.RootObject payload = JsonUtility.FromJson<RandomChestResponse.Open.RootObject>(response);

            if (GameManager.Instance.Response_IsLoggedOut(payload))
            {
                return;
            }

            if (GameManager.Instance.Response_HasErrors(payload))
            {
                GameManager.Instance.Response_ShowErrors("getAPI_openRandomChest", payload, true);
                return;
            }

            //Save data
            GameManager.Instance.getGameData().UpdateEnergyInfo(
                payload.session.avatar.energy_daily,
                payload.session.avatar.energy_premium,
                payload.session.avatar.coins);

            GameManager.Instance.UpdateSessionAdsData(payload.session.ads);

            // Type 0 passes the item list and shows one reward card per item.
            StartCoroutine(ShowPreRewardAnimation(payload.payload.items, 0));

        }, true, false);
        AnalyticsManager.Instance.TrackContentEvent("show_ad", "At Random Chest Open (Video)");
    }

    /// <summary>
    /// Each close handler detaches its pair of handlers and restores native ad clicks.
    /// </summary>
    private void HandleOnRewardedVideoClosedRandomChest()
    {
        MediationManager.Instance.OnRewardedVideoWatchedCompletely -= OnRewardedVideoForRandomChestCompleted;
        MediationManager.Instance.OnRewardedVideoClosed -= HandleOnRewardedVideoClosedRandomChest;

        if (nativeAdGO != null)
        {
            nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(true);
        }

        AnalyticsManager.Instance.TrackContentEvent("rewardVideo_closed", "At Open Random Chest");
    }

    private void HandleOnRewardedVideoClosedDailyReward()
    {
        MediationManager.Instance.OnRewardedVideoWatchedCompletely -= OnRewardedVideoForDailyRewardCompleted;
        MediationManager.Instance.OnRewardedVideoClosed -= HandleOnRewardedVideoClosedDailyReward;

        if (nativeAdGO != null)
        {
            nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(true);
        }

        AnalyticsManager.Instance.TrackContentEvent("rewardVideo_closed", "At Open Calendar Chest");
    }

    /// <summary>
    /// The native ad is created only if OnDisable has not already left one. Alpha starts at 0 so
    /// the screen fades in while it slides from y -400 to 0 over 0.3 seconds.
    /// </summary>
    public void OpenFreeAppScreen()
    {
        if (nativeAdGO == null)
        {
            GameObject nativeAdPrefab = Resources.Load<GameObject>("Prefabs/NativeAds/NativeAd-FreePA");

            nativeAdGO = Utils.CreateAd(nativeAdPrefab, freeAppParent, 2);
            UpdateNativeAdColors();
        }

        canvasGroup.alpha = 0;
        EnableDisableObject(true);
        rectTransform.DOAnchorPosY(0, 0.3f).SetEase(Ease.InQuad);
        canvasGroup.DOFade(1, 0.3f);
        AnalyticsManager.Instance.TrackContentEvent("free_pa", string.Empty);

        // The handler removes itself after the first load, or on closing, so each opening shows
        // the banner once.
        CrossPromoBanner.OnAdLoaded += CrossPromoBanner_OnAdLoaded;

        CrossPromoBanner.LoadAd(bannerAdParent, 4);
    }

    void CrossPromoBanner_OnAdLoaded()
    {
        // Detaching first means a second load event during this opening does not show the banner
        // again.
        CrossPromoBanner.OnAdLoaded -= CrossPromoBanner_OnAdLoaded;
        CrossPromoBanner.ShowAd();
    }

    /// <summary>
    /// Applies the color customizations of every CustomizeUI inside the native ad, including nested
    /// children.
    /// </summary>
    void UpdateNativeAdColors()
    {
        foreach (var item in nativeAdGO.GetComponentsInChildren<CustomizeUI>())
        {
            item.UpdateColors();
        }
    }

    /// <summary>
    /// Detaches the banner handler so a load finishing after the close does not show the banner.
    /// The chapter screen method is called by name, so renaming it would break the call without a
    /// compile error.
    /// </summary>
    public void CloseClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound(null);
        CrossPromoBanner.DisposeAd();
        CrossPromoBanner.OnAdLoaded -= CrossPromoBanner_OnAdLoaded;
        ChapterScreen.instance.EnableDisableObject(true);
        ChapterScreen.instance.Invoke("UpdateOpenChildObject", 0.15f);
        // The slide takes 0.3 seconds and the fade 0.4. The interstitial at 0.5 seconds and the
        // deactivation at 0.75 seconds both fall after these tweens end.
        rectTransform.DOAnchorPosY(hiddenPosition.y, 0.3f).SetEase(Ease.OutQuad);
        canvasGroup.DOFade(0, 0.4f);
        Invoke("ShowAdWithDelay", 0.5f);
        Invoke("WaitAndDisable", 0.75f);
        PromoteGame.instance.DisplayPromoteData();
    }

    void ShowAdWithDelay()
    {
        if (MediationManager.Instance.ShowInterstitial())
        {
            AnalyticsManager.Instance.TrackContentEvent("interstitial", "At Free PA Screen");
        }
    }

    /// <summary>
    /// Deactivating here runs OnDisable, which clears the chest flags and the native ad. The
    /// position is snapped back in case the tween did not finish.
    /// </summary>
    void WaitAndDisable()
    {
        EnableDisableObject(false);
        rectTransform.anchoredPosition = hiddenPosition;
    }

    /// <summary>
    /// Days are dropped because only Hours is formatted. For example, 90000 seconds (one day and
    /// one hour) shows 01:00:00.
    /// </summary>
    private string ConvertSecondsToTimeString(int seconds)
    {
        TimeSpan ts = TimeSpan.FromSeconds(seconds);
        return string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
    }

    /// <summary>
    /// Both arrays are index-aligned with the Inspector arrays, so their lengths must match them.
    /// </summary>
    void InitGrayScaleColors()
    {
        imageColors = new Color[grayScaleImages.Length];
        textColors = new Color[grayScaleTexts.Length];

        for (int i = 0; i < imageColors.Length; i++)
        {
            imageColors[i] = grayScaleImages[i].color;
        }

        for (int i = 0; i < textColors.Length; i++)
        {
            textColors[i] = grayScaleTexts[i].color;
        }
    }

    /// <summary>
    /// Only stores the flag, and only when it changes.
    /// </summary>
    void SetGrayScale(bool value)
    {
        if (currentGrayScale != value)
        {
            currentGrayScale = value;
        }
    }

    /// <summary>
    /// chestType 0 is the random chest, 1 the daily or calendar claim, and 2 the coins chest. The
    /// matching chest is reloaded before the animation so its new timer starts. The coins and
    /// calendar flags are cleared first, because their loaders return early while loaded.
    /// </summary>
    IEnumerator ShowPreRewardAnimation(List<RandomChestResponse.Open.Item> itemList, int chestType, int points = 0)
    {
        if (chestType == 2)
        {
            coinsParticle.SetActive(true);
        }
        else
        {
            chestParticle.SetActive(true);
        }

        switch (chestType)
        {
            case 0: //RANDOM CHEST
                LoadRandomChest();
                break;
            case 1: //CALENDER CHEST
                isCalendarChestLoaded = false;
                LoadCalendarChest();
                LoadDailyReward();
                break;
            case 2: //COINS CHEST
                isCoinsChestLoaded = false;
                LoadCoinsChest();
                break;
        }

        // The opened chest starts invisible so it can cross-fade in over the closed one.
        chestOpened.canvasRenderer.SetAlpha(0);
        rewardAnimation.SetActive(true);
        iTween.ScaleTo(chestClosed.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.75f, "islocal", true));

        // The steps overlap. The closed chest grows to full size in 0.75 seconds and fades out,
        // the opened one fades in 0.35 seconds later, and after 1.5 seconds it drops 35 local
        // units. Rewards appear about 3.7 seconds after the start.
        yield return new WaitForSeconds(1f); // wait for anim to end
        chestClosed.GetComponent<Image>().CrossFadeAlpha(0, 0.75f, false);

        yield return new WaitForSeconds(0.35f);
        chestOpened.GetComponent<Image>().CrossFadeAlpha(1, 0.85f, false);

        yield return new WaitForSeconds(1.5f);
        iTween.MoveBy(chestOpened.gameObject, iTween.Hash("y", -35, "time", 0.75f, "islocal", true));

        yield return new WaitForSeconds(0.85f);
        StartCoroutine(ShowRewardAnimation(itemList, chestType, points));
    }

    /// <summary>
    /// Only type 0 reads itemList, which is null for the other types. Each card stays 2.25 seconds
    /// before the next one, so three items take 6.75 seconds.
    /// </summary>
    IEnumerator ShowRewardAnimation(List<RandomChestResponse.Open.Item> itemList, int chestType, int points)
    {
        if (chestType == 0)
        {
            for (int i = 0; i < itemList.Count; i++)
            {
                GameObject go = Instantiate(rewardPrefab, rewardAnimation.transform);
                go.transform.localScale = Vector3.one;
                go.transform.position = Vector3.zero;
                go.transform.localPosition = Vector3.zero;
                go.transform.name = i.ToString();
                // The label joins the item type and energy type with a space.
                go.GetComponent<RandomRewardView>().InitReward(itemList[i].asset, itemList[i].value, itemList[i].type + " " + itemList[i].energyType);

                yield return new WaitForSeconds(2.25f);
            }
        }
        else if (chestType == 1)
        {
            GameObject go = Instantiate(rewardPrefab, rewardAnimation.transform);
            go.transform.localScale = Vector3.one;
            go.transform.position = Vector3.zero;
            go.transform.localPosition = Vector3.zero;
            go.transform.name = "0";
            // Daily and calendar claims show a single card with the points value and a fixed icon
            // key.
            go.GetComponent<RandomRewardView>().InitReward(string.Empty, points, "daily_chest_reward_icon");

            yield return new WaitForSeconds(2.25f);
        }
        else if (chestType == 2)
        {
            GameObject go = Instantiate(rewardPrefab, rewardAnimation.transform);
            go.transform.localScale = Vector3.one;
            go.transform.position = Vector3.zero;
            go.transform.localPosition = Vector3.zero;
            go.transform.name = "0";
            go.GetComponent<RandomRewardView>().InitReward(string.Empty, points, "coins_chest_reward_icon");

            yield return new WaitForSeconds(2.25f);
        }

        StartCoroutine(ShowPostRewardAnimation());
    }

    /// <summary>
    /// Reverses the pre-reward steps. It moves the opened chest back up 35, fades it out, fades the
    /// closed chest in, and shrinks the closed chest to 0.01 so the next pre-reward animation grows
    /// it from small again.
    /// </summary>
    IEnumerator ShowPostRewardAnimation()
    {
        iTween.MoveBy(chestOpened.gameObject, iTween.Hash("y", 35, "time", 0.75f, "islocal", true));

        yield return new WaitForSeconds(0.85f);
        chestOpened.CrossFadeAlpha(0, 0.75f, false);

        yield return new WaitForSeconds(0.35f);
        chestClosed.CrossFadeAlpha(1, 0.85f, false);

        yield return new WaitForSeconds(1f);
        iTween.ScaleTo(chestClosed.gameObject, iTween.Hash("scale", Vector3.one * 0.01f, "time", 0.25f, "islocal", true));

        yield return new WaitForSeconds(0.1f);
        ResetAnim();
    }

    /// <summary>
    /// Ends every reward sequence. It hides the animation, turns both particle systems off and
    /// restores native ad clicks disabled by the click handlers.
    /// </summary>
    void ResetAnim()
    {
        rewardAnimation.SetActive(false);
        chestOpened.transform.localPosition = Vector3.zero;
        chestParticle.SetActive(false);
        coinsParticle.SetActive(false);

        if (nativeAdGO != null)
        {
            nativeAdGO.GetComponent<NativeAdView>().EnableDisableAdClicks(true);
        }
    }

    /// <summary>
    /// The count is captured first. Unity's Destroy removes objects only at the end of the frame,
    /// so indexing by i still reaches every child.
    /// </summary>
    void RemoveAllChildren(Transform parent)
    {
        int totalChild = parent.childCount;
        for (int i = 0; i < totalChild; i++)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
    }
}
