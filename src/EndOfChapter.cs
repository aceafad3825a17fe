/*
 * Runs the end-of-chapter dialog, which offers a rewarded video before moving on. Yes registers
 * two handlers with the mediation manager and shows the ad. A completed video triggers a server
 * award call whose success popup moves on. Closing the ad without completing it, choosing No, or
 * picking the chapter list moves on right away. LoadNextChapter either opens the next chapter's
 * title state or, when no next chapter is set, goes back to the chapter list.
 */
using System;
using UnityEngine;
using Welsano;
using Welsano.Audio;
using UnityEngine.UI;
using ThirdParty.Analytics;
using ThirdParty.Notifications;
using Welsano.Localization;
using ThirdParty.Mediation;
using Assets.Scripts.Helpers;
using Assets.Scripts.Api;

public class EndOfChapter : MonoBehaviour
{
    public static EndOfChapter Instance;
    public Image imgDlgBackground;
    /// <summary>
    /// A value of -1 means there is no next chapter, and LoadNextChapter then goes to the chapter
    /// list.
    /// </summary>
    public int nextChapterValue = -1;

    [SerializeField]
    private Text rewardText;
    [SerializeField]
    private GameObject rewardButton;

    public string nextChapterValue_Slug;
    public string nextChapterValue_Title;

    public GameObject btnListOfChapters;

    private void Awake()
    {
        EndOfChapter.Instance = this;
        EnableDisable(false);
        // The reward text and button are hidden at startup, and nothing in this class shows them
        // again.
        rewardText.gameObject.SetActive(false);
        rewardButton.SetActive(false);
    }

    public void OnChapterEnded()
    {
        EnableDisable(true);
    }

    public void OnNoClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound(null);
        LoadNextChapter();
        EnableDisable(false);
    }

    public void OnListOfChapters()
    {
        AudioManager.Instance.PlayButtonClickedSound(null);
        EnableDisable(false);
        GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTERS);
    }

    public void OnYesClickEvent()
    {
        AudioManager.Instance.PlayButtonClickedSound(null);
        // The handlers are attached before ShowRewardedVideo, so events raised during that call
        // are still caught. If no ad is shown, they are detached again so they cannot fire later.
        MediationManager.Instance.OnRewardedVideoWatchedCompletely += HandleOnVideoWatched;
        MediationManager.Instance.OnRewardedVideoClosed += HandleOnOnVideoClosed;
        bool isAdsShowing = MediationManager.Instance.ShowRewardedVideo();
        if (isAdsShowing == true) {
            AnalyticsManager.Instance.TrackContentEvent("rewardVideo_start", "At End of Chapter");
        }
        else {
            MediationManager.Instance.OnRewardedVideoWatchedCompletely -= HandleOnVideoWatched;
            MediationManager.Instance.OnRewardedVideoClosed -= HandleOnOnVideoClosed;
            PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("NO_VIDEO_ADS_TITLE"), LocalizationManager.Instance.GetValueForKey("NO_VIDEO_ADS_BODY"), this, true,true);
        }
    }

    void AwardUserForVideo()
    {
        CSRequestHelper csRequestHelper = new CSRequestHelper();
        csRequestHelper.Uri = RestApi.GetAPI_AddPAForRewardedVideo();
        csRequestHelper.Method = "GET";
        csRequestHelper.Headers = GameManager.Instance.getGameData().buildAuthDict();

        // The response is handled in order: logged out, then errors, then success. Only the
        // success branch updates energy, coins and ad data, and its popup callback is the only
        // path from here to the next chapter.
        ClientServerManager.SendServerCall<string>(csRequestHelper, new UnityEngine.Events.UnityAction<string>((string response) =>
        {
            AddPARewardedVideoResponse.RootObject responseStringInfo = JsonUtility.FromJson<AddPARewardedVideoResponse.RootObject>(response);
            if (GameManager.Instance.Response_IsLoggedOut(responseStringInfo) == true) {
                // do nothing
            }
            else if (GameManager.Instance.Response_HasErrors(responseStringInfo) == true) {
                GameManager.Instance.Response_ShowErrors("GetAPI_AddPAForRewardedVideo", responseStringInfo);
            }
            else {
                GameManager.Instance.getGameData().UpdateEnergyInfo(responseStringInfo.session.avatar.energy_daily , responseStringInfo.session.avatar.energy_premium , responseStringInfo.session.avatar.coins);
                GameManager.Instance.UpdateSessionAdsData(responseStringInfo.session.ads);

                PopupScreen.Instance.DisplayPopupClickEvent(LocalizationManager.Instance.GetValueForKey("END_OF_CHAPTER"), LocalizationManager.Instance.GetValueForKey("END_OF_CHAPTER_REWARD_AWARDED"), (int buttonId) =>
               {
                   LoadNextChapter();
                   EnableDisable(false);
               });
            }
        }), true, false);
    }

    private void HandleOnVideoWatched()
    {
        // Both handlers are detached first. This way a close event after completion does not also
        // run HandleOnOnVideoClosed and advance before the award popup.
        MediationManager.Instance.OnRewardedVideoWatchedCompletely -= HandleOnVideoWatched;
        MediationManager.Instance.OnRewardedVideoClosed -= HandleOnOnVideoClosed;
        AwardUserForVideo();
        AnalyticsManager.Instance.TrackContentEvent("rewardVideo_completed", "At End of Chapter");
    }

    private void HandleOnOnVideoClosed()
    {
        // Closing without a completed video also detaches both handlers, then moves on with no
        // reward call.
        MediationManager.Instance.OnRewardedVideoWatchedCompletely -= HandleOnVideoWatched;
        MediationManager.Instance.OnRewardedVideoClosed -= HandleOnOnVideoClosed;
        LoadNextChapter();
        EnableDisable(false);
        AnalyticsManager.Instance.TrackContentEvent("rewardVideo_closed", "At End of Chapter");
    }

    private void LoadNextChapter() {
        if (this.nextChapterValue == -1) {
            GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTERS);
        }
        else {
            // Passes the same id, slug and title values that ChapterTitleScreen.CustomInit takes.
            GameManager.Instance.SwitchTo(GameManager.GAMESTATE_CHAPTER_TITLE, nextChapterValue, nextChapterValue_Slug, this.nextChapterValue_Title);
        }
    }

    public void EnableDisable(bool v)
    {
        this.gameObject.SetActive(v);
        if (v == true) {
            // The background sprite is reloaded from Resources every time the dialog is shown.
            imgDlgBackground.sprite = Resources.Load<Sprite>("Default/chapter-background");
        }
    }

    /// <summary>
    /// A parameterless wrapper that shows the dialog.
    /// </summary>
    private void _EnableObj() {
        this.EnableDisable(true);
    }
}
