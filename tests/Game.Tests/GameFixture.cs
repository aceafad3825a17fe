// Test fixture: the game server stand-in in process on the configured URL, a fresh data folder and the scene loaded as the player loads it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[CollectionDefinition("game", DisableParallelization = true)]
public class GameCollection : ICollectionFixture<GameFixture> { }

public class GameFixture : IDisposable
{
    public GameServer.Server Server;
    readonly string url;

    public GameFixture()
    {
        var config = JObject.Parse(Resources.Load<TextAsset>("config").text);
        url = new Uri((string)config["api_url"]).GetLeftPart(UriPartial.Authority);
        Server = GameServer.Server.Create(new[] { "--urls", url });
        Server.App.StartAsync().GetAwaiter().GetResult();
    }

    public void StopServer() => Server.App.StopAsync().GetAwaiter().GetResult();

    /// <summary>Starts the server again after StopServer, keeping its state.</summary>
    public void StartServer()
    {
        var state = Server.State;
        Server = GameServer.Server.Create(new[] { "--urls", url });
        Server.State = state;
        Server.App.StartAsync().GetAwaiter().GetResult();
    }

    public void Dispose() => StopServer();
}

[Collection("game")]
public abstract class GameTest
{
    protected readonly GameFixture Fixture;

    protected GameTest(GameFixture fixture)
    {
        Fixture = fixture;
        var data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        Application.SetPersistentDataPath(data);
        // Fresh SDKs, as a new process has them: no video, purchase, tag or profile left by the last test.
        GoogleMobileAds.Api.AdsStandIn.Reset();
        UnityEngine.Purchasing.StandInStore.Reset();
        OneSignal.StandInReset();
        GooglePlayGames.PlayGamesPlatform.StandInReset();
        Facebook.Unity.StandInProfile.Reset();
        Restart();
    }

    /// <summary>Quits and starts the game again with the same saved data.</summary>
    protected static void Restart()
    {
        // Handlers of the last scene's objects leave the static events, as a fresh process would have them.
        foreach (var f in typeof(ActionEvents).GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
            f.SetValue(null, null);
        Scene.Load();
    }

    /// <summary>Lets the game run for the given game time, frame by frame, giving replies from the server time to arrive.</summary>
    protected static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 1f / 30f)
        {
            EngineLoop.Step(1f / 30f);
            Thread.Sleep(1);
        }
    }

    /// <summary>Runs frames until the condition holds; fails after the given game time.</summary>
    protected static void RunUntil(Func<bool> condition, float seconds = 20)
    {
        for (float t = 0; t < seconds; t += 1f / 30f)
        {
            if (condition()) return;
            EngineLoop.Step(1f / 30f);
            Thread.Sleep(5);
        }
        Assert.True(condition(), "timed out; screen:\n" + Commands.ScreenText());
    }

    protected static string ScreenText => Commands.ScreenText();

    /// <summary>A copy of the game's Resources folder, for a test that edits one of its files.</summary>
    protected static string CopyResources()
    {
        var copy = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"), "Resources");
        foreach (var file in Directory.GetFiles(Resources.RootPath, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(copy, Path.GetRelativePath(Resources.RootPath, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        return copy;
    }

    /// <summary>Runs the action with a file bundled in the app's StreamingAssets folder, as a build holding it would.</summary>
    protected static void WithBundled(string name, byte[] bytes, Action action)
    {
        string path = Path.Combine(Application.streamingAssetsPath, name);
        Directory.CreateDirectory(Application.streamingAssetsPath);
        File.WriteAllBytes(path, bytes);
        try { action(); }
        finally { File.Delete(path); }
    }

    protected static void Tap(string target, string arg = null) => Commands.Tap(target, arg);
    protected static void Type(string target, string text) => Commands.TypeText(target, text);
    protected static void Key(KeyCode key) { EngineLoop.PressKey(key); Run(0.1f); }

    /// <summary>Boots to the title screen.</summary>
    protected static void BootToTitle()
    {
        RunUntil(() => TitleScreen.instance != null && TitleScreen.instance.gameObject.activeInHierarchy && !SplashScreen.instance.gameObject.activeInHierarchy);
    }

    /// <summary>A field of a screen, public or private.</summary>
    protected static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);

    /// <summary>The server's avatar of the logged-in player.</summary>
    protected GameServer.Avatar Avatar
    {
        get { lock (Fixture.Server.State.Lock) return Fixture.Server.State.Tokens[Welsano.GameManager.Instance.getGameData().AuthToken].Avatar; }
    }

    /// <summary>What the game logs while the action runs.</summary>
    protected static string Logged(Action action)
    {
        var log = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(stdout); }
        return log.ToString();
    }

    /// <summary>A purchase token the store has taken payment for.</summary>
    protected string PaidToken()
    {
        string token = "token-" + Guid.NewGuid().ToString("N");
        lock (Fixture.Server.State.Lock) Fixture.Server.State.PaidTokens.Add(token);
        return token;
    }

    /// <summary>Plays as a guest from the title and waits for the chapter list with its tiles.</summary>
    protected static void PlayAsGuest()
    {
        BootToTitle();
        Tap("TitleScreen.PlayNowClickEvent");
        RunUntil(() => ChapterScreen.instance.gameObject.activeInHierarchy && UnityEngine.Object.FindObjectsOfType<DisplayChapter>().Length > 0);
        Run(0.5f);
    }
}
