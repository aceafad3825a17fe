// Issue 12: notifications, Play Games, analytics, developer panels, screen size, themes and labels, and the helpers no screen calls yet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.DressUp;
using Assets.Scripts.GamePlay;
using Assets.Scripts.Helpers;
using GooglePlayGames;
using Spine.Unity.Examples;
using ThirdParty.IAP;
using UnityEngine;
using UnityEngine.UI;
using Welsano;
using Xunit;

/// <summary>
/// xUnit calls Dispose after each test. Dispose undoes the static changes a test may make: the
/// resources folder, the cached config, the resolution, the sign-in callbacks and the pointer.
/// </summary>
public class PlatformTests : GameTest, IDisposable
{
    /// <summary>
    /// This is captured when the class is first used, before any test points Resources elsewhere.
    /// </summary>
    static readonly string OriginalResources = Resources.RootPath;
    /// <summary>
    /// This is the cached config, held in a private static field. Setting it to null makes the next
    /// read load the config again.
    /// </summary>
    static readonly FieldInfo ConfigValues = typeof(Assets.Scripts.Api.Config).GetField("values", BindingFlags.Static | BindingFlags.NonPublic);

    // A fresh process: no Play Games platform activated yet.
    public PlatformTests(GameFixture fixture) : base(fixture) { Social.Active = null; }

    public void Dispose()
    {
        Resources.RootPath = OriginalResources;
        ConfigValues.SetValue(null, null);
        // This restores 1080 by 1920 portrait, the size the sprite test's width sums assume.
        Screen.SetResolution(1080, 1920, true);
        SocialManager.OnAuthenticate = null;
        SocialManager.OnSubmitScore = null;
        SocialManager.OnSubmitAchievement = null;
        // The pointer is put back at the origin with no object held, so no drag carries into the
        // next test.
        EngineLoop.MovePointer(Vector3.zero, null);
    }

    /// <summary>The game reads its Resources from a copy with one file edited (config read afresh), as a build with that file would.</summary>
    static void UseResources(string file, string from, string to)
    {
        var copy = CopyResources();
        var target = Path.Combine(copy, file);
        // This is a plain text replace, so when the text is absent the copy is left unchanged
        // without any error.
        File.WriteAllText(target, File.ReadAllText(target).Replace(from, to));
        Resources.RootPath = copy;
        // The cache is cleared after the folder switch, so the next read comes from the copy.
        ConfigValues.SetValue(null, null);
    }

    static void PlayChapterOne()
    {
        Tap("DisplayChapter#1.PlayButtonClickEvent");
        RunUntil(() => GamePlayScreen.Instance.gameObject.activeInHierarchy && GameSceneView.Instance.gameObject.activeInHierarchy, 30);
    }

    static void Notify(string page)
    {
        // A null page sends data with no "page" key at all, not an empty page.
        OneSignal.StandInOpenNotification(page == null ? new Dictionary<string, object>() : new Dictionary<string, object> { { "page", page } });
        Run(1);
    }

    static bool Shown(Component screen) => screen.gameObject.activeInHierarchy;

    /// <summary>
    /// The four channel differences are summed. For example, 0.502 against 0.5 in red and in blue
    /// adds up to 0.004, well under 0.02.
    /// </summary>
    static void AssertColor(Color e, Color a) => Assert.True(Math.Abs(e.r - a.r) + Math.Abs(e.g - a.g) + Math.Abs(e.b - a.b) + Math.Abs(e.a - a.a) < 0.02f, "expected " + e + ", got " + a);

    /// <summary>
    /// Unity's == on Vector3 allows a tiny difference, so float rounding in positions and scales
    /// still passes.
    /// </summary>
    static void AssertNear(Vector3 expected, Vector3 actual) => Assert.True(expected == actual, "expected " + expected + ", got " + actual);

    static Texture2D Solid(int width, int height, Color color)
    {
        var t = new Texture2D(width, height);
        t.SetPixels(Enumerable.Repeat(color, width * height).ToArray());
        return t;
    }

    [Fact]
    public void NotificationsStartWithTheAppIdAndOpenTheirPageOnlyForALoggedInUser()
    {
        BootToTitle();
        Assert.Equal("onesignal-app-id", OneSignal.AppId);
        // Before anyone is logged in, the DRESSUP page opens nothing. After a guest login the same
        // notification opens the shop.
        Notify("DRESSUP");
        Assert.False(Shown(DressUpScreen.instance));

        PlayAsGuest();
        Notify("DRESSUP");
        Assert.True(Shown(DressUpScreen.instance));
    }

    [Fact]
    public void NotificationTagsFollowTheUserTheChapterAndTheSpeaker()
    {
        PlayAsGuest();
        // A guest has an empty username tag.
        Assert.Equal("", OneSignal.Tags["username"]);
        PlayChapterOne();
        Assert.Equal("1", OneSignal.Tags["current_chapter_id"]);
        RunUntil(() => ScreenText.Contains("textNarrativeTextTyper: It is your"));
        // Two taps move the story on until a character speaks. The speaker tags are set only then.
        Tap("GamePlayScreen.OnPointerClick");
        Run(1);
        Tap("GamePlayScreen.OnPointerClick");
        RunUntil(() => OneSignal.Tags.ContainsKey("speaker_name"));
        Assert.Equal("Lucas", OneSignal.Tags["speaker_name"]);
        Assert.Equal("Hey! You must be the new one. I'm Lucas.", OneSignal.Tags["speaker_sentence"]);
    }

    [Fact]
    public void NotificationPagesBankAndFreeRewardsOpenDressUpNeedsItEnabledOtherPagesDoNothing()
    {
        // The text to replace includes a newline and twelve spaces, so it must match the file's
        // exact layout for dressing to be switched off.
        UseResources("app_config.json", "\"dressing\": {\n            \"enable\": true", "\"dressing\": {\n            \"enable\": false");
        PlayAsGuest();
        // DRESSUP is disabled here and lowercase "bank" does not match BANK. GAMEPLAY, NEWS and a
        // notification with no page all leave the chapter list showing.
        foreach (var page in new[] { "DRESSUP", "GAMEPLAY", "bank", "NEWS", null })
            Notify(page);
        Assert.False(Shown(DressUpScreen.instance) || Shown(InAppPurchaseScreen.instance) || Shown(FreeApScreen.instance));
        Assert.True(Shown(ChapterScreen.instance));

        Notify("BANK");
        Assert.True(Shown(InAppPurchaseScreen.instance));
        Notify("FREEPA");
        Assert.True(Shown(FreeApScreen.instance));
    }

    [Fact]
    public void PlayGamesSignsInAtStartSendsItsIdAtLogInAndReachesTheService()
    {
        var results = new List<string>();
        // The callbacks record each result in order, so the last assertion also checks the order
        // in which they fired.
        SocialManager.OnAuthenticate = ok => results.Add("signed in " + ok);
        SocialManager.OnSubmitScore = (ok, score) => results.Add("score " + score + " " + ok);
        SocialManager.OnSubmitAchievement = (ok, progress) => results.Add("achievement " + progress + " " + ok);
        var social = SocialManager.SharedInstance;
        BootToTitle();
        RunUntil(() => social.IsUserAuthenticated());
        Assert.Equal(PlayGamesPlatform.StandInUserId, social.GetUserID());
        Assert.Equal("Stand-in Player", social.GetUsername());

        var account = new GameServer.Account { Email = Guid.NewGuid().ToString("N") + "@example.com", Password = "secret" };
        // The account is added under the state lock with an id from the server, just as a
        // registered player would have one.
        lock (Fixture.Server.State.Lock) { account.Id = Fixture.Server.State.NewId(); Fixture.Server.State.Accounts.Add(account); }
        Tap("TitleScreen.LoginClickEvent");
        Type("LoginScreen.inputEmailAddress", account.Email);
        Type("LoginScreen.inputPassword", "secret");
        Tap("LoginScreen.SignInWithWelsanoAccountClickEvent");
        // After login, the game sends the signed-in Play Games id to the server, where it is
        // stored on the account.
        RunUntil(() => { lock (Fixture.Server.State.Lock) return account.GameCenterId != null; });
        Assert.Equal(PlayGamesPlatform.StandInUserId, account.GameCenterId);

        social.ShowLeaderboard("board");
        social.ShowAchievements();
        // Only the second id of each pair reaches Play Games, as ScoresReported and
        // ProgressReported show.
        social.SubmitScore("ios-board", "board", 42);
        social.SubmitAchievement("ios-medal", "medal", 100);
        Run(0.2f);
        Assert.Equal(new[] { "board" }, PlayGamesPlatform.LeaderboardsShown);
        Assert.Equal(1, PlayGamesPlatform.AchievementsUIShown);
        Assert.Equal(new[] { new KeyValuePair<string, long>("board", 42) }, PlayGamesPlatform.ScoresReported);
        Assert.Equal(new[] { new KeyValuePair<string, double>("medal", 100) }, PlayGamesPlatform.ProgressReported);
        Assert.Equal(new[] { "signed in True", "score 42 True", "achievement 100 True" }, results);
    }

    [Fact]
    public void WhenNotSignedInTheBoardsSignInFirstAndAnEmptyBoardIdShowsNothing()
    {
        PlayGamesPlatform.StandInFailSignIn = true;
        BootToTitle();
        Run(1);
        var social = SocialManager.SharedInstance;
        Assert.False(social.IsUserAuthenticated());
        Assert.Equal("", social.GetUserID());
        Assert.Equal("", social.GetUsername());

        var attempts = new List<bool>();
        // Each attempt to show a board tries to sign in first and reports false when that fails.
        // So two calls give two falses and show nothing.
        SocialManager.OnAuthenticate = attempts.Add;
        social.ShowLeaderboard("board");
        social.ShowAchievements();
        Run(0.2f);
        Assert.Equal(new[] { false, false }, attempts);
        Assert.True(PlayGamesPlatform.LeaderboardsShown.Count + PlayGamesPlatform.AchievementsUIShown == 0);

        PlayGamesPlatform.StandInFailSignIn = false;
        // With no board id, this call only signs in. Called again while signed in, it still shows
        // nothing.
        social.ShowLeaderboard();
        Run(0.2f);
        Assert.True(social.IsUserAuthenticated());
        social.ShowLeaderboard();
        Assert.Empty(PlayGamesPlatform.LeaderboardsShown);
    }

    [Fact]
    public void AnalyticsReceivesTheContentAndPurchaseEventsWithTheirData()
    {
        PlayAsGuest();
        var log = Logged(() =>
        {
            BankTests.OpenBankFromMenu();
            Tap("InAppPurchaseScreen.InAppBestProductClickEvent");
            // The purchase completes straight through the manager with a token the server counts
            // as paid.
            IAPManager.SharedInstance.OnInAppPurchaseSuccessful("energy_pack_large", PaidToken(), "GPA.12");
            RunUntil(() => PopupScreen.Instance.gameObject.activeSelf);
        });
        // Trimming CR keeps the lines equal on systems whose console writes CRLF line endings.
        var events = log.Split('\n').Where(l => l.StartsWith("Analytics: ")).Select(l => l.TrimEnd('\r')).ToList();
        // The bank event carries empty data, hence the trailing space.
        Assert.Equal(new[] { "Analytics: bank ", "Analytics: tap_iap_product IAP Best Product {energy_pack_large}", "Analytics: iap_purchase energy_pack_large 9.99 EUR" }, events);
    }

    static void LogInWithAnUnknownEmail()
    {
        Tap("TitleScreen.LoginClickEvent");
        // A fresh random address can match no account, so the login always fails.
        Type("LoginScreen.inputEmailAddress", "nobody-" + Guid.NewGuid().ToString("N") + "@example.com");
        Type("LoginScreen.inputPassword", "secret");
        Tap("LoginScreen.SignInWithWelsanoAccountClickEvent");
        RunUntil(() => PopupScreen.Instance.gameObject.activeSelf);
    }

    [Fact]
    public void DevModeShowsTheFpsAndTheErrorsSentToTheInfoPanel()
    {
        UseResources("config.json", "\"devMode\": false", "\"devMode\": true");
        BootToTitle();
        // The counter reads exactly 30.00 because Run steps frames of 1/30 s.
        Assert.Matches(@"\[HUDFPS\]\n  HUDFPS: 30\.00 FPS", ScreenText);
        LogInWithAnUnknownEmail();
        Assert.True(Shown(InfoPanel.instance));
        Assert.Contains("Error occured while authing!!! / No account uses this e-mail.", ScreenText);
    }

    [Fact]
    public void InNormalModeTheFpsAndTheInfoPanelStayHidden()
    {
        BootToTitle();
        LogInWithAnUnknownEmail();
        Assert.False(Shown(InfoPanel.instance));
        Assert.DoesNotMatch(@"\d FPS", ScreenText);
    }

    [Fact]
    public void TheChapterListAndTheStoryViewFollowTheScreensOrientation()
    {
        PlayAsGuest();
        // Single fails the test if the chapter screen has anything but exactly one resize
        // component.
        var resize = ChapterScreen.instance.GetComponents<ScreenSizeResize>().Single();
        var scaler = Field<CanvasScaler>(resize, "canvasScaler");
        var scaled = Field<RectTransform>(resize, "rectTransform");
        var margins = Field<RectTransform>(resize, "rectTransformWidthOnly");
        Action<float, float, float> assertLayout = (match, scale, margin) =>
        {
            Assert.Equal(match, scaler.matchWidthOrHeight);
            Assert.Equal(new Vector2(scale, scale), (Vector2)scaled.localScale);
            Assert.Equal(new Vector2(margin, 0), margins.offsetMin);
            Assert.Equal(new Vector2(-margin, 0), margins.offsetMax);
        };
        assertLayout(0f, 1f, 0f);
        // In landscape, the canvas matches 0.6 toward height, the content shrinks to 0.8, and
        // 200-unit margins are added on each side.
        Screen.SetResolution(1920, 1080, true);
        Run(0.1f);
        assertLayout(0.6f, 0.8f, 200f);
        // A square screen is laid out like portrait.
        Screen.SetResolution(1200, 1200, true);
        Run(0.1f);
        assertLayout(0f, 1f, 0f);

        PlayChapterOne();
        var view = GameSceneView.Instance.transform;
        AssertNear(Vector3.one, view.localScale);
        AssertNear(Vector3.zero, view.position);
        Screen.SetResolution(1920, 1080, true);
        Run(0.1f);
        // In landscape, the story view grows to 1.06 and moves up by 0.4.
        AssertNear(new Vector3(1.06f, 1.06f, 1f), view.localScale);
        AssertNear(new Vector3(0f, 0.4f, 0f), view.position);
    }

    [Fact]
    public void ThemeColoursFollowTheCssClassAndLabelsTheirKeyTemplateAndLanguage()
    {
        // As the scene file sets it: the log-in screen's close button takes the popup buttons' background colour.
        var close = LoginScreen.instance.closeButton;
        // The class is set by reflection before boot, so the theme applies it when the screen
        // starts.
        typeof(CustomizeUI).GetField("cssClass", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(close, UICssClass.popup_dialog_button_background_color);
        BootToTitle();
        AssertColor(new Color32(0xE8, 0x36, 0x87, 0xFF), close.GetComponent<Image>().color);

        // A label whose text is a template, as the scene file would hold one on the title screen.
        var template = new GameObject("Template");
        template.transform.SetParent(TitleScreen.instance.transform, false);
        template.AddComponent<Text>().text = "!!$$PLAY_NOW$$ - $$LOGIN$$";
        template.AddComponent<LocalizedLabel>();
        // Another title label shows the upper-case form of the same key, as a contrast to the
        // template.
        Assert.Contains("Text: PLAY NOW", ScreenText);
        // Each $$KEY$$ in the template is replaced by its label, and the leading !! does not
        // appear in the shown text.
        Assert.Contains("Template: Play now - Log in", ScreenText);

        // After a language change, the title's labels follow it when the title is shown again (playing, then logging out).
        Tap("TitleScreen.ChangeLanguageClickEvent");
        // This picks the second language in the list. The title's labels are checked again only
        // once it is shown anew after logging out.
        Tap("DisplayLanguage#2.tgl");
        Tap("LanguageScreen.UpdateLanguageClickEvent");
        RunUntil(() => !Shown(LanguageScreen.instance));
        Tap("TitleScreen.PlayNowClickEvent");
        RunUntil(() => Shown(ChapterScreen.instance) && !Shown(TitleScreen.instance));
        Tap("SettingsScreen.OpenSettingsScreen");
        Run(0.5f);
        Tap("SettingsScreen.LogoutClickEvent");
        BootToTitle();
        Assert.Contains("Text: JOUER", ScreenText);
        Assert.Contains("Template: Jouer - Connexion", ScreenText);
    }

    [Fact]
    public void GfxHelperFitsSpritesToTheCameraAndTexturesAreBlendedMergedAndBlurred()
    {
        var sprite = new GameObject("sprite").AddComponent<SpriteRenderer>();
        sprite.sprite = Sprite.Create(new Texture2D(200, 100), new Rect(0, 0, 200, 100), new Vector2(0.5f, 0.5f), 100);
        // At 100 pixels per unit the sprite is 2 by 1 units. The camera view is twice the
        // orthographic size high, and its width follows the 1080 by 1920 screen.
        float height = Camera.main.orthographicSize * 2, width = height * 1080 / 1920;
        GfxHelper.ResizeSprite(sprite);
        // By default, x and y are scaled apart to fill the view: width/2 for the 2-unit width and
        // height for the 1-unit height.
        AssertNear(new Vector3(width / 2, height, 1), sprite.transform.localScale);
        GfxHelper.ResizeSprite(sprite, true);
        // With true, the aspect ratio is kept and the height's scale is used for both axes.
        AssertNear(new Vector3(height, height, 1), sprite.transform.localScale);
        GfxHelper.ResizeSpriteScale(sprite, 0.5f, true);
        // At half the camera width with the aspect kept, each axis is scaled by width/4.
        AssertNear(new Vector3(width / 4, width / 4, 1), sprite.transform.localScale);

        Texture2D red = Solid(4, 4, Color.red), halfBlue = Solid(8, 8, new Color(0, 0, 1, 0.5f));
        var purple = new Color(0.5f, 0, 0.5f, 1);
        // Opaque red with half-alpha blue over it blends to 0.5 red and 0.5 blue at full alpha.
        AssertColor(purple, GfxHelper.TextureAlphaBlend(red, Solid(4, 4, new Color(0, 0, 1, 0.5f))).GetPixel(1, 1));
        // Blending textures of different sizes throws.
        Assert.Throws<InvalidOperationException>(() => GfxHelper.TextureAlphaBlend(red, Solid(2, 2, Color.red)));

        var merger = new GameObject("merger").AddComponent<TextureMerger>();
        // This lets the merger's component start before it is used.
        Run(0.1f);
        merger.ApplyTexture(red);
        merger.ApplyTexture(halfBlue);
        var merged = merger.Finish();
        // The 8 by 8 layer is merged into the first texture's 4 by 4 size.
        Assert.Equal(4, merged.width);
        AssertColor(purple, merged.GetPixel(2, 2));

        var blurred = new GameObject("blur").AddComponent<BlurTextureGen>().GenerateBlurredTexture(Solid(512, 256, Color.green));
        // Blurring halves both sides, from 512 by 256 to 256 by 128, and a solid colour stays the
        // same.
        Assert.Equal(256, blurred.width);
        Assert.Equal(128, blurred.height);
        AssertColor(Color.green, blurred.GetPixel(100, 60));
    }

    [Fact]
    public void FadeOutLowersTheVolumeOverItsDurationThenStops()
    {
        BootToTitle();
        var music = new GameObject("music").AddComponent<AudioSource>();
        music.loop = true;
        // This makes a one-second clip at 44100 samples per second, looped so that only the fade
        // can stop it.
        music.clip = AudioClip.Create("music", 44100, 1, 44100, false);
        music.Play();
        music.FadeOut(GameManager.Instance, 1f);
        Run(0.5f);
        // Halfway through a one-second fade from volume 1, the volume is about 0.5.
        Assert.InRange(music.volume, 0.4f, 0.6f);
        Assert.True(music.isPlaying);
        Run(0.6f);
        Assert.False(music.isPlaying);
        // Once the fade stops the sound, the volume is set back to 1.
        Assert.Equal(1f, music.volume);
    }

    [Fact]
    public void DraggableTransformFollowsThePointerWhileDragged()
    {
        var dragged = new GameObject("dragged");
        dragged.AddComponent<DraggableTransform>();
        var camera = Camera.main;
        // The z value projects the point onto the z = 0 plane in front of the camera.
        Func<float, float, Vector3> world = (x, y) => camera.ScreenToWorldPoint(new Vector3(x, y, -camera.transform.position.z));
        EngineLoop.MovePointer(new Vector3(540, 960), null);
        Run(0.1f);
        // Pressing on the object at the pointer's current spot starts the drag with no jump.
        EngineLoop.MovePointer(new Vector3(540, 960), dragged);
        Run(0.1f);
        EngineLoop.MovePointer(new Vector3(756, 1344), dragged);
        Run(0.2f);
        var moved = world(756, 1344) - world(540, 960);
        // The object started at the origin, so its position equals the world distance the pointer
        // travelled.
        AssertNear(moved, dragged.transform.position);
        EngineLoop.MovePointer(new Vector3(100, 100), null);
        Run(0.2f);
        // Once the pointer lets go of the object, further moves leave it where it was.
        AssertNear(moved, dragged.transform.position);
    }
}
