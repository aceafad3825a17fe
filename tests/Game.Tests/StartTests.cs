// Issue 3: the program's start, the update prompt and the exit prompt.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test boots the game through the shared GameTest helpers and reads the result from
/// ScreenText, a text dump of the visible screens.
/// </summary>
public class StartTests : GameTest
{
    public StartTests(GameFixture fixture) : base(fixture) { }

    [Fact]
    public void BootsThroughTheSplashToTheLocalizedTitleScreen()
    {
        BootToTitle();
        // The title buttons have to appear in this order, right after each other, and with the
        // localized captions.
        Assert.Contains("[TitleScreen]\n  Text: PLAY NOW\n  Text: LOG IN", ScreenText);
    }

    [Fact]
    public void ASecondGameManagerLeavesTheFirstOnesSessionAndCache()
    {
        PlayAsGuest();
        var data = Welsano.GameManager.Instance.getGameData();
        // The second GameObject named GameManager stands for a duplicate manager, and Run(0.5f)
        // lets the engine loop run frames so the duplicate can act.
        new GameObject("GameManager").AddComponent<Welsano.GameManager>();
        Run(0.5f);
        // Assert.Same compares references, so the test fails if the game data is rebuilt or
        // replaced, even with equal contents.
        Assert.Same(data, Welsano.GameManager.Instance.getGameData());
        // Exactly one AssetCache may remain, so the duplicate must not add a second cache.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Welsano.Helpers.AssetCache>());
    }
}

public class UpdatePromptTests : GameTest
{
    public UpdatePromptTests(GameFixture fixture) : base(fixture) { }

    /// <summary>Boots with app_config asking for an update (forced or not).</summary>
    static void BootWithUpdate(string force)
    {
        // The game reads resources from RootPath, so the boot is pointed at an edited copy, and
        // the path is restored in the finally block even when Run throws.
        var original = Resources.RootPath;
        var copy = CopyResources();
        var config = Path.Combine(copy, "app_config.json");
        // Replace only matches this exact text, so a config written differently is left unchanged
        // and the popup assertions fail. For example, force "true" produces "updateForce": "true".
        File.WriteAllText(config, File.ReadAllText(config).Replace("\"updateRequired\": \"\"", "\"updateRequired\": \"true\"").Replace("\"updateForce\": \"false\"", "\"updateForce\": \"" + force + "\""));
        Resources.RootPath = copy;
        try { Run(3); }
        finally { Resources.RootPath = original; }
    }

    [Fact]
    public void LaterContinuesToTheTitleScreen()
    {
        BootWithUpdate("false");
        Assert.Contains("[UpdatePopup]", ScreenText);
        Assert.Contains("LATER", ScreenText);
        // The title screen stays hidden while the popup is open.
        Assert.False(TitleScreen.instance.gameObject.activeSelf);
        Tap("UpdatePopup.OnLaterClickEvent");
        BootToTitle();
        Assert.DoesNotContain("[UpdatePopup]", ScreenText);
    }

    [Fact]
    public void AForcedUpdateHidesLaterAndUpdateOpensTheStore()
    {
        BootWithUpdate("true");
        Assert.DoesNotContain("LATER", ScreenText);
        var log = new StringWriter();
        var stdout = Console.Out;
        // Console output is redirected to capture the OpenURL line the tap writes. The finally
        // block restores stdout so other tests are not affected.
        Console.SetOut(log);
        try { Tap("UpdatePopup.OnUpdateClickEvent"); }
        finally { Console.SetOut(stdout); }
        Assert.Contains("OpenURL: https://example.com/store/android", log.ToString());
        // A forced update never lets the game go on, and two seconds later the title screen is
        // still hidden.
        Run(2);
        Assert.False(TitleScreen.instance.gameObject.activeSelf);
    }
}

public class ExitTests : GameTest
{
    public ExitTests(GameFixture fixture) : base(fixture) { }

    [Fact]
    public void EscapeOnTheTitleAsksAndOkQuits()
    {
        BootToTitle();
        Key(KeyCode.Escape);
        Assert.Contains("Do you really want to quit the game?", ScreenText);
        // Escape alone only asks; the quit flag is set only after OK and a half-second run.
        Assert.False(EngineLoop.QuitRequested);
        Tap("PopupScreen.OkayClickEvent");
        Run(0.5f);
        Assert.True(EngineLoop.QuitRequested);
    }
}
