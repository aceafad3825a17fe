// Issue 4: play as a guest, the chapter list, the side menu, staying logged in, failing requests.
using System.IO;
using System.Linq;
using UnityEngine;
using Welsano;
using Welsano.Helpers;
using Xunit;

public class ChapterListTests : GameTest
{
    public ChapterListTests(GameFixture fixture) : base(fixture) { }

    /// <summary>
    /// Only active tiles count. Object here is UnityEngine.Object, since System is not imported.
    /// </summary>
    static DisplayChapter[] Tiles => Object.FindObjectsOfType<DisplayChapter>().Where(t => t.gameObject.activeInHierarchy).ToArray();

    [Fact]
    public void AGuestReachesTheServersChapters()
    {
        PlayAsGuest();
        Assert.True(GameManager.Instance.getGameData().IsUserPersisted());
        Assert.False(TitleScreen.instance.gameObject.activeSelf);
        // The server offers two chapters, and only the second is locked.
        Assert.Equal(2, Tiles.Length);
        Assert.False(Tiles[0].imgLock.activeSelf);
        Assert.True(Tiles[1].imgLock.activeSelf);
    }

    [Fact]
    public void OnlyALockedChapterSaysItIsLocked()
    {
        PlayAsGuest();
        // The locked-chapter handler on the unlocked first tile shows nothing.
        Tap("DisplayChapter#1.LockedChapterClickEvent");
        Run(0.5f);
        Assert.False(PopupScreen.Instance.gameObject.activeSelf);
        Tap("DisplayChapter#2.LockedChapterClickEvent");
        Run(0.5f);
        Assert.Contains("Chapter locked", ScreenText);
    }

    [Fact]
    public void TheSideMenuShowsTheSessionsEnergyAndCloses()
    {
        PlayAsGuest();
        Tap("MenuScreen.OpenMenuScreen");
        Run(0.5f);
        // The menu shows the session's starting energy.
        Assert.Contains("txtEnergy: 5/5", ScreenText);
        Assert.Contains("txtEnergyPremium: 10", ScreenText);
        Assert.Contains("txtCoins: 0", ScreenText);
        // The menu closes both by a tap and by Escape.
        Tap("MenuScreen.MenuScreenClickEvent");
        Run(0.5f);
        Assert.False(MenuScreen.instance.gameObject.activeSelf);
        Tap("MenuScreen.OpenMenuScreen");
        Run(0.5f);
        Key(KeyCode.Escape);
        Run(0.5f);
        Assert.False(MenuScreen.instance.gameObject.activeSelf);
    }

    [Fact]
    public void ASavedUserStartsOnTheChapterList()
    {
        PlayAsGuest();
        Restart();
        // The restart skips the title, because the saved user is loaded.
        RunUntil(() => ChapterScreen.instance.gameObject.activeInHierarchy && Tiles.Length == 2);
        Assert.False(TitleScreen.instance.gameObject.activeSelf);
    }

    [Fact]
    public void AnExpiredCachedImageFoundInTheBundleIsTakenFromIt()
    {
        BootToTitle();
        // Marks the chapter image as an expirable cache entry with an old creation time.
        File.WriteAllText(Application.persistentDataPath + "/res2/cached_files", "{\"chapter_1_chapter_1.png\":{\"fileName\":\"chapter_1_chapter_1.png\",\"timeCreated\":\"2000-01-01T00:00:00\",\"isExpirable\":true}}");
        WithBundled("chapter_1_chapter_1.png", new Texture2D(4, 4).EncodeToPNG(), () =>
        {
            Restart();
            PlayAsGuest();
            // A width of 4 shows the image came from the bundled 4×4 PNG.
            Assert.Equal(4, AssetCache.Instance.LoadSprite("chapter_1_chapter_1.png").texture.width);
        });
    }

    [Fact]
    public void AnUnknownTokenReturnsToTheTitleAndForgetsTheUser()
    {
        PlayAsGuest();
        // Clearing the server's tokens makes the saved token unknown.
        lock (Fixture.Server.State.Lock) Fixture.Server.State.Tokens.Clear();
        Restart();
        BootToTitle();
        Run(1);
        Assert.True(TitleScreen.instance.gameObject.activeSelf);
        // The unknown token sends the player back to the title and forgets the saved user.
        Assert.False(GameManager.Instance.getGameData().IsUserPersisted());
    }

    [Fact]
    public void AServerThatIsDownIsRetriedThenAskedAboutAndResent()
    {
        BootToTitle();
        // The server is down during the tap and restarted in finally, so later tests have it even
        // if the wait fails.
        Fixture.StopServer();
        try
        {
            Tap("TitleScreen.PlayNowClickEvent");
            RunUntil(() => NetErrorPopupScreen.Instance.gameObject.activeSelf);
        }
        finally { Fixture.StartServer(); }
        // Okay resends the request, which now reaches the chapters.
        Tap("NetErrorPopupScreen.OkayClickEvent");
        RunUntil(() => ChapterScreen.instance.gameObject.activeInHierarchy && Tiles.Length == 2);
    }

    [Fact]
    public void AServerErrorIsRetriedThenReported()
    {
        BootToTitle();
        // The count is taken first, so only a newer report ends the wait.
        int reports = Fixture.Server.State.ErrorReports.Count;
        // Every request fails until the retry popup and the error report are in, whatever else is in flight.
        lock (Fixture.Server.State.Lock) Fixture.Server.State.FailingRequests = int.MaxValue;
        try
        {
            Tap("TitleScreen.PlayNowClickEvent");
            RunUntil(() => NetErrorPopupScreen.Instance.gameObject.activeSelf);
            RunUntil(() => Fixture.Server.State.ErrorReports.Count > reports);
        }
        finally { lock (Fixture.Server.State.Lock) Fixture.Server.State.FailingRequests = 0; }
        // The last report names the server's 500 status.
        Assert.Contains("Status Code: 500", Fixture.Server.State.ErrorReports.Last());
    }
}

public class ServerErrorTests : GameTest
{
    public ServerErrorTests(GameFixture fixture) : base(fixture) { }

    [Fact]
    public void ARefusedRequestShowsTheServersErrors()
    {
        BootToTitle();
        Tap("TitleScreen.PlayNowClickEvent");
        RunUntil(() => Object.FindObjectsOfType<DisplayChapter>().Length == 2);
        // The second chapter is locked, so the server refuses it and its error text is shown.
        Tap("DisplayChapter#2.PlayButtonClickEvent");
        RunUntil(() => PopupScreen.Instance.gameObject.activeSelf);
        Assert.Contains("Oops!", ScreenText);
        Assert.Contains("locked", ScreenText);
    }
}
