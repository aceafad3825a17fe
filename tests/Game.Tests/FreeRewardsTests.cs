// Issue 10: free rewards and ads: the chests' timers, random chest, calendar, daily reward, coins chest, rewarded videos, interstitial, native ad, cross-promotion.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;
using Welsano;
using Xunit;

/// <summary>
/// Each test starts from a fresh data folder, reset SDK counters and a newly loaded scene, because
/// the GameTest constructor does this. So counts such as AdsStandIn.RewardedVideosShown begin at
/// zero in every test.
/// </summary>
public class FreeRewardsTests : GameTest
{
    public FreeRewardsTests(GameFixture fixture) : base(fixture) { }

    /// <summary>
    /// The instance is looked up on each access, so after Restart it refers to the screen of the
    /// scene that is loaded now.
    /// </summary>
    static FreeApScreen Screen => FreeApScreen.instance;

    /// <summary>
    /// Chest times are set against the server's clock, not the local one. For example, 3671 seconds
    /// is 1 h 1 min 11 s ahead, which the first test expects to read as 01:01:xx.
    /// </summary>
    DateTime InSeconds(int s) => Fixture.Server.State.Now.AddSeconds(s);

    /// <summary>The calendar's first day claimed an hour ago (the random chest no longer waits for it).</summary>
    void CalendarClaimed(GameServer.Avatar a)
    {
        a.CalendarDay = 1;
        // A future ready time under "calendar" is what makes today's calendar reward count as
        // taken. The reopening test relies on it being 3600 seconds: 30 minutes later the timer
        // reads 00:29.
        a.ChestReadyAt["calendar"] = InSeconds(3600);
    }

    void OnServer(Action<GameServer.Avatar> change)
    {
        // The server runs in the same process and answers requests on other threads, so its avatar
        // is changed only under the state lock. The Avatar getter takes the same lock again, which
        // works because C# locks are reentrant on one thread.
        lock (Fixture.Server.State.Lock) change(Avatar);
    }

    /// <summary>
    /// This is the same condition PlayAsGuest waits on: the chapter screen is active and at least
    /// one chapter tile exists.
    /// </summary>
    static bool OnChapterList => ChapterScreen.instance.gameObject.activeInHierarchy && UnityEngine.Object.FindObjectsOfType<DisplayChapter>().Length > 0;

    static void OpenFromMenu()
    {
        Tap("MenuScreen.OpenMenuScreen");
        // This gives the side menu half a second to open before its free-rewards button is tapped.
        Run(0.5f);
        Tap("MenuScreen.FreeApClickEvent");
        // It waits until each part of the screen reports that it has loaded. The coins chest is
        // awaited only while coins are enabled, since with coins off it never loads and the wait
        // would time out.
        RunUntil(() => Field<bool>(Screen, "isRandomChestLoaded") && Field<bool>(Screen, "isCalendarChestLoaded") && Field<bool>(Screen, "isDailyRewardLoaded")
            && (!MenuScreen.instance.isCoinsEnabled || Field<bool>(Screen, "isCoinsChestLoaded")));
        // The extra half second lets the loaded timers draw their first text.
        Run(0.5f);
    }

    /// <summary>Plays as a new guest, changes the avatar on the server, then opens the rewards screen from the side menu.</summary>
    void OpenRewards(Action<GameServer.Avatar> change = null)
    {
        PlayAsGuest();
        // The change is made after the guest exists, because Avatar finds the avatar through the
        // login token. It is made before the screen opens so that the screen reads the changed
        // state.
        if (change != null) OnServer(change);
        OpenFromMenu();
    }

    static string Shown(string textField) => Field<Text>(Screen, textField).text;

    static bool Animating => Field<GameObject>(Screen, "rewardAnimation").activeSelf;

    /// <summary>The amounts the chest animation pops up, in order, while it plays; fails if two show at once.</summary>
    static List<string> RewardsShown()
    {
        // A list of views rather than texts keeps a view that stays active over many frames from
        // being counted again.
        var seen = new List<RandomRewardView>();
        // This uses the default 20 s limit for the animation to start. Ending gets 30 s because
        // items are shown one after another.
        RunUntil(() => Animating);
        RunUntil(() =>
        {
            var active = UnityEngine.Object.FindObjectsOfType<RandomRewardView>().Where(v => v.gameObject.activeInHierarchy).ToList();
            // An assertion inside the condition fails the test at once if two amounts ever
            // overlap.
            Assert.True(active.Count <= 1);
            // Except keeps only views not yet seen, so the list follows the order of first
            // appearance.
            seen.AddRange(active.Except(seen));
            return !Animating;
        }, 30);
        // Amounts are read after the animation has ended, from the same view objects.
        return seen.Select(v => Field<Text>(v, "amountText").text).ToList();
    }

    [Fact]
    public void OpeningCountsTheTimersDownAndShowsTheNativeAdAndTheBanner()
    {
        OpenRewards(a => a.ChestReadyAt["random"] = InSeconds(3671));
        // The seconds may read from 00 to 11 because some time passes between setting 3671 s on
        // the server and reading the label.
        Assert.Matches("^01:01:(0[0-9]|1[01])$", Shown("randomeChestTimerText"));
        string before = Shown("randomeChestTimerText");
        Run(2);
        // Two seconds later the label must differ, which shows it counts down while open.
        Assert.NotEqual(before, Shown("randomeChestTimerText"));
        // A new avatar has no ready time for these chests, so they read Open.
        Assert.Contains("dailyRewardTimerText: Open", ScreenText);
        Assert.Contains("txtCalendarTimer: Open", ScreenText);
        Assert.Contains("coinsChestTimerText: Open", ScreenText);
        Assert.True(ChapterScreen.instance.chestAnimation.activeSelf);
        Assert.Contains("headlineText: Stand-in ad", ScreenText);
        Assert.Contains("bodyText: An ad shown by the ads stand-in.", ScreenText);
        Assert.Contains("callToActionText: Open", ScreenText);
        // The cross-promotion banner arrives later than the screen, so the test waits for the
        // child rather than asserting it at once.
        RunUntil(() => Field<Transform>(Screen, "bannerAdParent").Find("CrossPromoBanner") != null);
        var banner = Field<Transform>(Screen, "bannerAdParent").Find("CrossPromoBanner").gameObject;
        Assert.True(banner.activeInHierarchy);
        Assert.NotNull(banner.GetComponent<Image>().sprite);
    }

    [Fact]
    public void TheRandomChestPlaysAVideoThenPopsItsItemsOneByOne()
    {
        // The random chest refuses while the calendar's reward is unclaimed, so the calendar is
        // marked claimed first.
        OpenRewards(CalendarClaimed);
        int energy = Avatar.EnergyDaily + Avatar.EnergyPremium;
        Tap("FreeApScreen.OpenSafeWinsClickEvent");
        var items = RewardsShown();
        Assert.Equal(1, AdsStandIn.RewardedVideosShown);
        Assert.InRange(items.Count, 1, 3);
        // Each amount reads like "x2". The sum of the amounts without their x must equal exactly
        // the energy gained, daily and premium together.
        Assert.Equal(Avatar.EnergyDaily + Avatar.EnergyPremium - energy, items.Sum(t => int.Parse(t.TrimStart('x'))));
        // 03:59 means the timer restarted from four hours just now.
        Assert.StartsWith("03:59:", Shown("randomeChestTimerText"));
        Assert.Equal(Avatar.EnergyPremium.ToString(), MenuScreen.instance.txtEnergyPremium.text);
        // The menu shows daily energy out of 5.
        Assert.Equal(Avatar.EnergyDaily + "/5", MenuScreen.instance.txtEnergy.text);
    }

    /// <summary>Each day of the calendar: g(ray, claimed) or n(ormal), its name and reward.</summary>
    static string Days => string.Join(" ", Field<Transform>(Screen, "calendarRewardParent").Cast<Transform>().Select(d => d.GetComponent<CalendarRewardView>())
        .Select(d => (d.name.Contains("Gray") ? "g" : "n") + Field<Text>(d, "txtName").text + ":" + Field<Text>(d, "txtReward").text));

    [Fact]
    public void TheCalendarListsItsDaysAndAWatchedVideoAddsItsBonus()
    {
        OpenRewards(a => a.CalendarDay = 1);
        // Day 1 is gray because CalendarDay is 1 and no calendar ready time is set. Day 2 is
        // therefore the reward on offer.
        Assert.Equal("gDay 1:1 nDay 2:1 nDay 3:2 nDay 4:2 nDay 5:3 nDay 6:3 nDay 7:5", Days);
        Assert.Contains("txtCalendarRewardName: Day 2", ScreenText);
        Assert.Contains("txtCalendarRewardBonus: 1", ScreenText);
        // The random chest waits until the calendar's reward is claimed.
        Tap("FreeApScreen.OpenSafeWinsClickEvent");
        Run(0.5f);
        Assert.Contains("txtMessage: This chest is not ready yet.", ScreenText);
        Assert.Equal(0, AdsStandIn.RewardedVideosShown);
        // This dismisses the refusal. The video count stayed at zero, so that refusal happened
        // without showing any video.
        Tap("PopupScreen.OkayClickEvent");
        int premium = Avatar.EnergyPremium;
        Tap("FreeApScreen.ClaimCalendarChestClickEvent");
        Run(0.5f);
        Assert.Contains("txtMessage: Watch a video to get 3 PA?", ScreenText);
        Tap("PopupScreen.OkayClickEvent");
        // Accepting the video pays one single amount of x5, and premium energy grows by exactly
        // that.
        Assert.Equal(new[] { "x5" }, RewardsShown());
        Assert.Equal(premium + 5, Avatar.EnergyPremium);
        Assert.StartsWith("gDay 1:1 gDay 2:1 nDay 3:2", Days);
        Assert.StartsWith("23:59:", Shown("txtCalendarTimer"));
        // Claiming the calendar restarts the daily reward's 24-hour timer as well as its own.
        Assert.StartsWith("23:59:", Shown("dailyRewardTimerText"));
    }

    [Fact]
    public void TheDailyRewardAndTheCoinsChestPayAndRestartTheirTimers()
    {
        OpenRewards();
        int premium = Avatar.EnergyPremium;
        Tap("FreeApScreen.OpenDailyEarningClickEvent");
        Run(0.5f);
        Assert.Contains("txtMessage: Watch a video to open this chest now?", ScreenText);
        // Declining the offered video still opens the chest, as the x1 and the zero video count
        // below show.
        Tap("PopupScreen.NoClickEvent");
        Assert.Equal(new[] { "x1" }, RewardsShown());
        Assert.Equal(premium + 1, Avatar.EnergyPremium);
        Assert.StartsWith("23:59:", Shown("dailyRewardTimerText"));
        Assert.Equal(0, AdsStandIn.RewardedVideosShown);
        Tap("FreeApScreen.OpenCoinsChestClickEvent");
        // The coins chest asks nothing and goes straight to a video.
        var coins = RewardsShown();
        Assert.Equal(1, AdsStandIn.RewardedVideosShown);
        // A new avatar has 0 coins, so its total equals this one payment. The payment must lie
        // between 10 and 50 and is popped as a single amount.
        Assert.InRange(Avatar.Coins, 10, 50);
        Assert.Equal(new[] { "x" + Avatar.Coins }, coins);
        // The coins timer restarts from six hours.
        Assert.StartsWith("05:59:", Shown("coinsChestTimerText"));
        Assert.Equal(Avatar.Coins.ToString(), MenuScreen.instance.txtCoins.text);
    }

    [Fact]
    public void CloseAndEscapeShowTheInterstitialAndReturnToTheChapterList()
    {
        OpenRewards();
        Tap("FreeApScreen.CloseClickEvent");
        // No interstitial appears within 0.4 s of closing, but one has appeared by 0.9 s. So the
        // interstitial comes between those times.
        Run(0.4f);
        Assert.Equal(0, AdsStandIn.InterstitialsShown);
        Run(0.5f);
        Assert.Equal(1, AdsStandIn.InterstitialsShown);
        Assert.False(Screen.gameObject.activeSelf);
        Assert.True(ChapterScreen.instance.gameObject.activeInHierarchy);
        // Closing removes the banner child; it does not just hide it.
        Assert.Null(Field<Transform>(Screen, "bannerAdParent").Find("CrossPromoBanner"));
        OpenFromMenu();
        Key(KeyCode.Escape);
        Run(1);
        // Escape counts as a second close, with its own interstitial.
        Assert.Equal(2, AdsStandIn.InterstitialsShown);
        Assert.False(Screen.gameObject.activeSelf);
        Assert.True(ChapterScreen.instance.gameObject.activeInHierarchy);
    }

    [Fact]
    public void ReopenedTheCalendarAndTheCoinsChestCountFromTheServersTimeAgain()
    {
        OpenRewards(a => { CalendarClaimed(a); a.ChestReadyAt["coins"] = InSeconds(3600); });
        Tap("FreeApScreen.CloseClickEvent");
        // This gives the screen time to finish closing, including its interstitial, before the
        // clock moves.
        Run(1.5f);
        // Moving the server's clock 30 minutes ahead shows whether reopening reads the server's
        // time. Had the screen counted only local time, the timers would still read about 00:59.
        lock (Fixture.Server.State.Lock) Fixture.Server.State.ClockOffset += TimeSpan.FromMinutes(30);
        try
        {
            OpenFromMenu();
            Assert.StartsWith("00:29:", Shown("txtCalendarTimer"));
            Assert.StartsWith("00:29:", Shown("coinsChestTimerText"));
        }
        finally { lock (Fixture.Server.State.Lock) Fixture.Server.State.ClockOffset -= TimeSpan.FromMinutes(30); }
    }

    [Fact]
    public void TheNativeAdHiddenAndShownAgainBeforeItsAdArrivesStillShowsIt()
    {
        PlayAsGuest();
        Tap("MenuScreen.OpenMenuScreen");
        Run(0.5f);
        Tap("MenuScreen.FreeApClickEvent");
        var ad = Field<GameObject>(Screen, "nativeAdGO");
        // A single frame lets the native ad's request start, so the object is hidden while the ad
        // is still on its way.
        EngineLoop.Step(1f / 30f);
        ad.SetActive(false);
        Run(0.5f);
        ad.SetActive(true);
        Run(0.5f);
        Assert.Contains("headlineText: Stand-in ad", ScreenText);
    }

    static void StartChapterOneAndReachItsEnd()
    {
        // This allows up to 30 s for the chapter's gameplay screen to load.
        Tap("DisplayChapter#1.PlayButtonClickEvent");
        RunUntil(() => GamePlayScreen.Instance != null && GamePlayScreen.Instance.gameObject.activeInHierarchy, 30);
        // The story's last step opens the end-of-chapter dialog.
        Tap("EndOfChapter.OnChapterEnded");
    }

    [Fact]
    public void AVideoAtTheEndOfAChapterAddsEnergyThenTheStoryGoesOn()
    {
        PlayAsGuest();
        StartChapterOneAndReachItsEnd();
        int premium = Avatar.EnergyPremium;
        Tap("EndOfChapter.OnYesClickEvent");
        RunUntil(() => ScreenText.Contains("txtMessage: Well done! Your reward has been added."));
        // The video at the chapter's end adds 2 premium energy, and the menu label follows at
        // once.
        Assert.Equal(premium + 2, Avatar.EnergyPremium);
        Assert.Equal((premium + 2).ToString(), MenuScreen.instance.txtEnergyPremium.text);
        Tap("PopupScreen.OkayClickEvent");
        RunUntil(() => ChapterScreen.instance.gameObject.activeInHierarchy);
        // After Okay, both the end dialog and the gameplay screen are closed.
        Assert.False(EndOfChapter.Instance.gameObject.activeSelf);
        Assert.False(GamePlayScreen.Instance.gameObject.activeInHierarchy);
    }

    [Fact]
    public void AVideoInTheDressUpShopBuysAtTheDiscount()
    {
        PlayAsGuest();
        Tap("MenuScreen.DressUpClickEvent");
        // The shop's items come from the server, so taps wait until its data has loaded.
        RunUntil(() => Field<bool>(Assets.Scripts.DressUp.DressUpScreen.instance, "isDataLoaded"));
        Run(1);
        int energy = Avatar.EnergyDaily + Avatar.EnergyPremium;
        Tap("ButtonItemCategory#4.OnPointerClick");
        Run(0.5f);
        Tap("ButtonCloth#2.OnPointerClick");
        Run(1);
        Tap("DressUpPopupScreen.YesClickEvent");
        Run(0.5f);
        Assert.Contains("txtMessage: Watch a video to get this item at a discount?", ScreenText);
        Tap("PopupScreen.OkayClickEvent");
        // Item 302 becomes owned only once the discounted purchase has gone through.
        RunUntil(() => Avatar.OwnedItems.Contains(302));
        // The discounted price is 2, taken from daily and premium energy together.
        Assert.Equal(energy - 2, Avatar.EnergyDaily + Avatar.EnergyPremium);
    }

    [Fact]
    public void WithNoVideoToShowTheChestsSaySoAndTheCalendarAndChapterGoOnWithoutIt()
    {
        // This is set before the screen opens, so no rewarded video ever loads for it.
        AdsStandIn.FailLoads = true;
        OpenRewards();
        int premium = Avatar.EnergyPremium;
        Tap("FreeApScreen.OpenCoinsChestClickEvent");
        Run(0.5f);
        Assert.Contains("txtMessage: No video is available right now. Please try again later.", ScreenText);
        Tap("PopupScreen.OkayClickEvent");
        // The calendar asks nothing and pays its reward without the video's bonus.
        Tap("FreeApScreen.ClaimCalendarChestClickEvent");
        // Without a video the calendar pays x1, not the x5 paid with one.
        Assert.Equal(new[] { "x1" }, RewardsShown());
        Assert.Equal(premium + 1, Avatar.EnergyPremium);
        // The end of a chapter says so too; asked again, the video loaded since pays its reward and no chest with it.
        AdsStandIn.FailLoads = false;
        Tap("FreeApScreen.CloseClickEvent");
        // This lets the screen close and its interstitial pass before the chapter starts.
        Run(1.5f);
        StartChapterOneAndReachItsEnd();
        Tap("EndOfChapter.OnYesClickEvent");
        Run(0.5f);
        // The first Yes still finds no video, although loads work again by now.
        Assert.Contains("txtTitle: No video", ScreenText);
        Tap("PopupScreen.OkayClickEvent");
        Run(0.5f);
        Tap("EndOfChapter.OnYesClickEvent");
        RunUntil(() => PopupScreen.Instance.gameObject.activeSelf);
        Run(1);
        Assert.Contains("txtMessage: Well done! Your reward has been added.", ScreenText);
        // The total is 3 above the start: 1 from the calendar plus 2 from the chapter's video. The
        // coins chest paid nothing, so coins stay at 0.
        Assert.Equal(premium + 3, Avatar.EnergyPremium);
        Assert.Equal(0, Avatar.Coins);
    }

    [Fact]
    public void AVideoChosenForTheDailyRewardWhenNoneCanShowLeavesTheNextVideoToItsOwnChest()
    {
        AdsStandIn.FailLoads = true;
        OpenRewards();
        int premium = Avatar.EnergyPremium;
        Tap("FreeApScreen.OpenDailyEarningClickEvent");
        Run(0.5f);
        // This chooses the video for the daily reward while no video can be shown.
        Tap("PopupScreen.OkayClickEvent");
        Run(0.5f);
        AdsStandIn.FailLoads = false;
        Tap("FreeApScreen.OpenCoinsChestClickEvent");
        Run(0.5f);
        // The first coins tap after loads resume brings a popup, dismissed here. Only the next tap
        // shows a video.
        Tap("PopupScreen.OkayClickEvent");
        Run(0.5f);
        Tap("FreeApScreen.OpenCoinsChestClickEvent");
        RewardsShown();
        Assert.Equal(1, AdsStandIn.RewardedVideosShown);
        // The one video shown paid the coins chest and nothing to the daily reward: premium energy
        // is unchanged and that chest is still Open.
        Assert.Equal(premium, Avatar.EnergyPremium);
        Assert.Contains("dailyRewardTimerText: Open", ScreenText);
    }

    [Fact]
    public void AChestOpensOnlyOnceItsTimerHasRunOutAndAVideoClosedEarlyPaysNothing()
    {
        OpenRewards(a => { CalendarClaimed(a); a.ChestReadyAt["coins"] = InSeconds(5); });
        Tap("FreeApScreen.OpenCoinsChestClickEvent");
        Run(0.5f);
        // The coins chest is 5 s from ready, so the tap starts no video.
        Assert.Equal(0, AdsStandIn.RewardedVideosShown);
        // Ten seconds on the server's clock puts the chest past its ready time. The 5 s run below
        // lets the screen refresh.
        lock (Fixture.Server.State.Lock) Fixture.Server.State.ClockOffset += TimeSpan.FromSeconds(10);
        try
        {
            Run(5);
            Assert.Contains("coinsChestTimerText: Open", ScreenText);
            Tap("FreeApScreen.OpenCoinsChestClickEvent");
            RewardsShown();
            int coins = Avatar.Coins;
            // Claimed: the timer starts again and a second tap does nothing.
            Tap("FreeApScreen.OpenCoinsChestClickEvent");
            Run(1);
            Assert.Equal(1, AdsStandIn.RewardedVideosShown);
            // The second tap shows no video and adds no coins, because the timer restarted with
            // the claim.
            Assert.Equal(coins, Avatar.Coins);
        }
        finally { lock (Fixture.Server.State.Lock) Fixture.Server.State.ClockOffset -= TimeSpan.FromSeconds(10); }
        // A video closed before its end: nothing is paid and the chest stays open.
        int energy = Avatar.EnergyDaily + Avatar.EnergyPremium;
        AdsStandIn.SkipRewardedVideo = true;
        Tap("FreeApScreen.OpenSafeWinsClickEvent");
        Run(1);
        AdsStandIn.SkipRewardedVideo = false;
        // The skipped video still counts as shown, but it pays nothing.
        Assert.Equal(2, AdsStandIn.RewardedVideosShown);
        Assert.Equal(energy, Avatar.EnergyDaily + Avatar.EnergyPremium);
        Assert.Contains("randomeChestTimerText: Open", ScreenText);
        // Opened meanwhile elsewhere, though the screen still says open: the server refuses and says why.
        OnServer(a => a.ChestReadyAt["random"] = InSeconds(600));
        Tap("FreeApScreen.OpenSafeWinsClickEvent");
        RunUntil(() => PopupScreen.Instance.gameObject.activeSelf);
        Assert.Contains("The chest is not ready yet.", ScreenText);
        Assert.Equal(energy, Avatar.EnergyDaily + Avatar.EnergyPremium);
    }

    /// <summary>Runs the action while the bundled app_config has the coins switched off.</summary>
    static void WithCoinsOff(Action action)
    {
        var original = Resources.RootPath;
        var copy = CopyResources();
        var config = Path.Combine(copy, "app_config.json");
        // $1 puts back the matched text up to the value, so only true becomes false and the file
        // keeps its layout. The pattern matches only when "enable" is the first key inside
        // "dollars".
        File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "(\"dollars\"\\s*:\\s*\\{\\s*\"enable\"\\s*:\\s*)true", "$1false"));
        Resources.RootPath = copy;
        // The folder is switched back in finally, so a failing action does not leave later tests
        // on the copy.
        try { action(); }
        finally { Resources.RootPath = original; }
    }

    [Fact]
    public void CoinsOffInTheConfigAndTheSessionsAdFlagsLeaveTheirPartsOut()
    {
        // The guest is created first so that the server has an avatar whose flags can be changed.
        PlayAsGuest();
        OnServer(a => { a.AdNative = false; a.AdInterstitial = false; });
        // The session's ad flags are changed on the server and then the game restarts, so that
        // startup reads them afresh.
        Restart();
        // Coins are off only while booting. The test relies on the config read then still holding
        // after the folder is switched back.
        WithCoinsOff(() => RunUntil(() => OnChapterList));
        OpenFromMenu();
        Run(1);
        Assert.False(Field<GameObject>(Screen, "coinsChest").activeSelf);
        Assert.DoesNotContain("coinsChestTimerText", ScreenText);
        Assert.DoesNotContain("headlineText", ScreenText);
        Tap("FreeApScreen.CloseClickEvent");
        Run(1);
        // With the session's interstitial flag off, closing shows no interstitial.
        Assert.Equal(0, AdsStandIn.InterstitialsShown);
    }
}
