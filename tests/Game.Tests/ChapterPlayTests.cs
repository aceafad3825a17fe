// Issue 6: playing a chapter step by step against the server stand-in.
using System.IO;
using System.Linq;
using Assets.Scripts.GamePlay;
using GameServer;
using UnityEngine;
using Welsano;
using Welsano.Audio;
using Xunit;

/// <summary>Plays chapters as a guest; the server stand-in can put the guest on any step.</summary>
public abstract class ChapterTest : GameTest
{
    /// <summary>
    /// Passes the fixture on; each helper here reaches the server's state through it.
    /// </summary>
    protected ChapterTest(GameFixture fixture) : base(fixture) { }

    /// <summary>Puts the guest on a step of a chapter (and the given chapters completed), as if played there before.</summary>
    protected void At(int chapter, string step, params int[] completed)
    {
        // Every change to the avatar is made under the server state's lock, so it is serialized
        // with any other code that takes the same lock.
        lock (Fixture.Server.State.Lock)
        {
            // Completed chapters are written first, so a chapter named both as completed and as
            // the current one ends up with the current-step entry. For example, At(2, "t11", 1)
            // marks chapter 1 done and puts chapter 2 on t11.
            foreach (int c in completed) Avatar.Chapters[c] = new Progress { Completed = true };
            // The new Progress has only Step set, so anything the chapter had before, Completed
            // included, is replaced rather than merged.
            Avatar.Chapters[chapter] = new Progress { Step = step };
        }
    }

    /// <summary>
    /// Follows whichever chapter Avatar.ChapterId names, not a fixed one, so it keeps reading the
    /// right step after the game moves the guest into the next chapter.
    /// </summary>
    protected string Step { get { lock (Fixture.Server.State.Lock) return Avatar.Chapters[Avatar.ChapterId].Step; } }

    /// <summary>
    /// A substring test on the screen's text dump, so the start of a line that is still typing is
    /// enough to match.
    /// </summary>
    protected static void Shows(string text) => RunUntil(() => ScreenText.Contains(text));

    /// <summary>A tap completes the typing text, the next one moves on.</summary>
    protected static void Next()
    {
        Tap("GamePlayScreen.OnPointerClick");
        // This is the same 0.6 s of game time that Play waits after its first text; the second tap
        // comes only after it.
        Run(0.6f);
        Tap("GamePlayScreen.OnPointerClick");
    }

    protected static void Play(int tile, string firstText)
    {
        // The tile number picks the tap target by name: for example, tile 2 taps
        // DisplayChapter#2's play button.
        Tap("DisplayChapter#" + tile + ".PlayButtonClickEvent");
        // Waits for the step's text and then 0.6 s more, so the caller's next tap lands on a step
        // that is already shown.
        Shows(firstText);
        Run(0.6f);
    }
}

/// <summary>
/// Each test starts a guest session and drives the chapter screens with taps and keys. It checks
/// the screen's text together with the progress the server keeps for the avatar.
/// </summary>
public class ChapterPlayTests : ChapterTest
{
    public ChapterPlayTests(GameFixture fixture) : base(fixture) { }

    [Fact]
    public void PlayShowsTheTitleCardWhileTheAssetsLoadThenTheFirstStep()
    {
        PlayAsGuest();
        Tap("DisplayChapter#1.PlayButtonClickEvent");
        // Game time at the tap, so the test can show the game screen opened at least 3 s after it.
        float start = Time.time;
        // The loading counter reaches 4/4 while the title card shows the chapter's number and
        // name.
        Shows("textLoadingProgress: Loading (4/4)");
        Assert.Contains("textTitle: Chapter 1", ScreenText);
        Assert.Contains("textDesc: The New Job", ScreenText);
        RunUntil(() => GamePlayScreen.Instance.gameObject.activeSelf);
        // The title card stays up for at least 3 s of game time, even though loading has already
        // finished.
        Assert.True(Time.time - start >= 3);
        Assert.False(ChapterTitleScreen.instance.gameObject.activeSelf);
        Shows("textNarrativeTextTyper: It is your first morning");
        // The chapter's pictures are downloaded into res2 under the persistent data path.
        Assert.True(File.Exists(Application.persistentDataPath + "/res2/npc_lucas.png"));
        // The first start leaves 4 daily energy; the restart test expects 3 after a second start.
        Assert.Equal(4, Avatar.EnergyDaily);
    }

    [Fact]
    public void ATapCompletesTheTypingTextAndTheNextOneMovesOn()
    {
        PlayAsGuest();
        Tap("DisplayChapter#1.PlayButtonClickEvent");
        Shows("textNarrativeTextTyper: It is your");
        // Only the start of the line has typed so far.
        Assert.DoesNotContain("ten minutes.", ScreenText);
        // No game time runs between this tap and the check, so the full line must appear at once.
        Tap("GamePlayScreen.OnPointerClick");
        Assert.Contains("It is your first morning in the city, and your new job starts in ten minutes.", ScreenText);
        // Completing the text does not move on: a second later the step is still s1.
        Run(1);
        Assert.Equal("s1", Step);
        Tap("GamePlayScreen.OnPointerClick");
        Shows("textNPCMiddleTextTyper: Hey!");
        Assert.Contains("textNPCHeader: Lucas", ScreenText);
        // Lucas's header takes the wrapper's male bubble colour.
        Assert.Equal(GamePlayScreen.Instance.wrapper.GetColor(BaseGameWrapper.GAMEPLAY_BUBBLE_LABEL_MALE_BKCOLOR), GamePlayScreen.Instance.imageNPCHeaderBackground.color);
        // The narrative text is removed once the NPC speaks.
        Assert.DoesNotContain("textNarrativeTextTyper", ScreenText);
        Assert.Equal("s2", Step);
    }

    [Fact]
    public void AnAnswerButtonLeadsToTheStepOfThatAnswerAndATapAnywhereDoesNot()
    {
        PlayAsGuest();
        // Step s6 shows answers in slots 0 to 2, and the fourth slot stays hidden.
        At(1, "s6");
        Play(1, "answerObjText[2]: Who are you again?");
        Assert.Contains("answerObjText[0]: Hi Emma! Nice to meet you.", ScreenText);
        Assert.False(GamePlayScreen.Instance.answerObj[3].activeSelf);
        // A tap outside the answers does not advance: two seconds later the step is still s6.
        Tap("GamePlayScreen.OnPointerClick");
        Run(2);
        Assert.Equal("s6", Step);
        // Answering with "1" leads to step s7b, and the answer texts go away.
        Tap("GamePlayScreen.OnAnswerButton", "1");
        Shows("textNPCMiddleTextTyper: See? Thank you");
        Assert.Equal("s7b", Step);
        Assert.DoesNotContain("answerObjText", ScreenText);
    }

    [Fact]
    public void ATypedAnswerIsSentAndAnEmptyFieldSendsThePlaceholder()
    {
        PlayAsGuest();
        At(1, "s3");
        // Step s3 asks for the name; the field starts empty and shows the placeholder Alex.
        Play(1, "textAskDialogInputPlaceholder: Alex");
        // OK is pressed without typing anything, so the placeholder is sent and stored as the
        // "name" input.
        Tap("GamePlayScreen.OnInputDataOK");
        Shows("mePanelTextTyper: Nice to meet you, Lucas. I'm Alex.");
        Assert.Equal("Alex", Avatar.Inputs["name"]);
        // Later lines use the stored name.
        Next();
        Shows("Hi Alex, I'm Emma.");
        // Emma's header takes the female bubble colour, unlike Lucas's male one.
        Assert.Equal(GamePlayScreen.Instance.wrapper.GetColor(BaseGameWrapper.GAMEPLAY_BUBBLE_LABEL_FEMALE_BKCOLOR), GamePlayScreen.Instance.imageNPCHeaderBackground.color);
    }

    [Fact]
    public void NothingIsSentWhenTheFieldAndThePlaceholderAreBlank()
    {
        // The change is made to the server's content for chapter 1 itself. The finally block puts
        // Alex back for the tests that follow.
        var input = Fixture.Server.Content.Chapter(1).steps.First(s => s.id == "s3").input;
        // A placeholder of a single space counts as blank.
        input.placeholder = " ";
        try
        {
            PlayAsGuest();
            At(1, "s3");
            Play(1, "textAskDialogInputField");
            // A field that holds only spaces is treated like an empty one.
            Type("GamePlayScreen.textAskDialogInputField", "   ");
            Tap("GamePlayScreen.OnInputDataOK");
            // With the field and the placeholder both blank, nothing is sent: after 2 s the step
            // is still s3.
            Run(2);
            Assert.Equal("s3", Step);
            // The typed name is trimmed before it is sent, so " Sam " is stored as "Sam".
            Type("GamePlayScreen.textAskDialogInputField", " Sam ");
            Tap("GamePlayScreen.OnInputDataOK");
            Shows("I'm Sam.");
            Assert.Equal("Sam", Avatar.Inputs["name"]);
        }
        finally { input.placeholder = "Alex"; }
    }

    [Fact]
    public void TheEndOfAChapterLeadsToTheNextChapterOrTheList()
    {
        PlayAsGuest();
        At(1, "s9");
        // Step s9 ends chapter 1, so the end-of-chapter screen follows its text.
        Play(1, "The day goes by quickly.");
        Next();
        RunUntil(() => EndOfChapter.Instance.gameObject.activeSelf);
        // No on the end screen goes on to chapter 2: its title card shows, then its first text.
        Tap("EndOfChapter.OnNoClickEvent");
        Shows("textTitle: Chapter 2");
        Assert.Contains("textDesc: Late Messages", ScreenText);
        Shows("That evening, rain taps");
        // By then the server has marked chapter 1 completed.
        Assert.True(Avatar.Chapters[1].Completed);

        // The last chapter has no next one: the list, where both chapters are open.
        At(2, "t11", 1);
        // Escape leaves the story for the list, and the next play reads chapter 2's new step t11
        // from the server.
        Key(KeyCode.Escape);
        Play(2, "I wonder what tomorrow brings");
        Next();
        RunUntil(() => EndOfChapter.Instance.gameObject.activeSelf);
        // Chapter 2 has no next chapter. No opens the list, and no title card follows even 2 s
        // later.
        Tap("EndOfChapter.OnNoClickEvent");
        RunUntil(() => ChapterScreen.instance.gameObject.activeSelf);
        Run(2);
        Assert.False(ChapterTitleScreen.instance.gameObject.activeSelf);
        Assert.True(Avatar.Chapters[2].Completed);
    }

    [Fact]
    public void ListOfChaptersAfterTheEndShowsTheNextChapterUnlocked()
    {
        PlayAsGuest();
        At(1, "s9");
        Play(1, "The day goes by quickly.");
        Next();
        RunUntil(() => EndOfChapter.Instance.gameObject.activeSelf);
        // This button goes straight to the list instead of the next chapter.
        Tap("EndOfChapter.OnListOfChapters");
        RunUntil(() => ChapterScreen.instance.gameObject.activeSelf);
        // The list reloads from the server: the second tile comes back unlocked.
        RunUntil(() => Object.FindObjectsOfType<DisplayChapter>().Where(t => t.gameObject.activeInHierarchy).Count(t => !t.imgLock.activeSelf) == 2);
    }

    [Fact]
    public void RestartAsksThenStartsTheChapterAgainFromItsFirstStep()
    {
        PlayAsGuest();
        // Without At, chapter 1 starts from its first step.
        Play(1, "It is your first morning");
        // Moves on to s2, Lucas's first line.
        Next();
        Shows("I'm Lucas.");
        Key(KeyCode.Escape);
        RunUntil(() => ChapterScreen.instance.gameObject.activeSelf);
        // Waits until the list has built a tile whose reload button is visible before tapping it.
        RunUntil(() => Object.FindObjectsOfType<DisplayChapter>().Any(t => t.gameObject.activeInHierarchy && t.btnReload.gameObject.activeSelf));
        Tap("DisplayChapter#1.ReloadClickEvent");
        Run(0.5f);
        Assert.Contains("Restart this chapter from the beginning?", ScreenText);
        // No keeps the progress: chapter 1 is still on s2.
        Tap("PopupScreen.NoClickEvent");
        Run(1);
        Assert.Equal("s2", Avatar.Chapters[1].Step);
        Tap("DisplayChapter#1.ReloadClickEvent");
        // Okay restarts the chapter: the title card shows again, then the first text, and the step
        // goes back to s1.
        Tap("PopupScreen.OkayClickEvent");
        Shows("textTitle: Chapter 1");
        Shows("textNarrativeTextTyper: It is your first morning");
        Assert.Equal("s1", Step);
        // The daily energy is 3, one less than the 4 that a single start leaves, so the restart
        // spends energy the way a start does.
        Assert.Equal(3, Avatar.EnergyDaily);
    }

    [Fact]
    public void WithoutEnergyThePopupLeadsBackToTheListAndOkOpensTheBank()
    {
        PlayAsGuest();
        // Both energy counts are set to zero under the lock, so the game refuses to start the
        // chapter.
        lock (Fixture.Server.State.Lock) { Avatar.EnergyDaily = 0; Avatar.EnergyPremium = 0; }
        Tap("DisplayChapter#1.PlayButtonClickEvent");
        Shows("You have no PA left.");
        // No returns to the list; neither the bank nor the title card opens, even after a second.
        Tap("PopupScreen.NoClickEvent");
        RunUntil(() => ChapterScreen.instance.gameObject.activeSelf);
        Run(1);
        Assert.False(InAppPurchaseScreen.instance.gameObject.activeSelf);
        Assert.False(ChapterTitleScreen.instance.gameObject.activeSelf);

        Tap("DisplayChapter#1.PlayButtonClickEvent");
        Shows("You have no PA left.");
        // Okay on the same popup opens the purchase screen instead.
        Tap("PopupScreen.OkayClickEvent");
        RunUntil(() => InAppPurchaseScreen.instance.gameObject.activeSelf);
        Assert.False(GamePlayScreen.Instance.gameObject.activeSelf);
        // The chapter was never started, so no step is recorded for it.
        Assert.Null(Avatar.Chapters[1].Step);
    }

    [Fact]
    public void TheOptionsSwitchTheMusicCloseAndExitToTheTitle()
    {
        PlayAsGuest();
        Play(1, "It is your first morning");
        // Records the current setting, so the test holds whichever way the music starts.
        bool music = AudioManager.Instance.IsMusicEnabled();
        Tap("GamePlayScreen.GamesOptionsClickEvent");
        Run(0.5f);
        Assert.Equal(music, GameOptionsScreen.instance.musicToggle.isOn);
        Tap("GameOptionsScreen.EnableMusicClickEvent");
        // The tap flips the setting at once, with no game time run.
        Assert.Equal(!music, AudioManager.Instance.IsMusicEnabled());
        // Taps aimed at the story do not advance it while the options are open: the step stays s1.
        Next();
        Run(2);
        Assert.Equal("s1", Step);
        // Escape closes only the options; the story stays open and moves on again with the next
        // taps.
        Key(KeyCode.Escape);
        Run(1);
        Assert.False(GameOptionsScreen.instance.gameObject.activeSelf);
        Assert.True(GamePlayScreen.Instance.gameObject.activeSelf);
        Next();
        Shows("I'm Lucas.");

        Tap("GamePlayScreen.GamesOptionsClickEvent");
        Run(0.5f);
        // Exit leaves the story for the title screen.
        Tap("GameOptionsScreen.ExitTheGameClickEvent");
        Run(1);
        Assert.True(TitleScreen.instance.gameObject.activeSelf);
        Assert.False(GamePlayScreen.Instance.gameObject.activeSelf);
    }

    [Fact]
    public void EscapeOnTheTitleCardOrInTheStoryGoesToTheList()
    {
        PlayAsGuest();
        Tap("DisplayChapter#1.PlayButtonClickEvent");
        Shows("textTitle: Chapter 1");
        // Escape during the title card goes to the list, and the story screen does not open even 5
        // s later.
        Key(KeyCode.Escape);
        RunUntil(() => ChapterScreen.instance.gameObject.activeSelf);
        Run(5);
        Assert.False(GamePlayScreen.Instance.gameObject.activeSelf);

        Play(1, "It is your first morning");
        // Escape inside the story also goes to the list.
        Key(KeyCode.Escape);
        RunUntil(() => ChapterScreen.instance.gameObject.activeSelf);
        Assert.False(GamePlayScreen.Instance.gameObject.activeSelf);
    }

    /// <summary>
    /// Wraps the text as the payload of a ChapterDataResponse root, then runs the scene parser on
    /// it into a new state that is returned.
    /// </summary>
    static GamePlayScreenState Parse(string payload)
    {
        GamePlayScreenState state;
        new GameV3SceneParser().Parse(JsonUtility.FromJson<ChapterDataResponse.RootObject>("{\"payload\":" + payload + "}"), out state);
        return state;
    }

    /// <summary>
    /// Builds a plan with the given filters and one element, a speaker named Mia, with the
    /// element's fields spliced in. For example, Plan("\"type\":\"npc\"") gives one element with
    /// name Mia, speaker true and type npc.
    /// </summary>
    static string Plan(string element, string filters = "") =>
        "{\"plan\":{\"filters\":[" + filters + "],\"elements\":[{\"name\":\"Mia\",\"speaker\":true," + element + "}]}}";

    [Fact]
    public void TheParserReadsSpeakersAnswersInputsAndTheEndOfAChapter()
    {
        // The texts are joined in slot order with their tags stripped: a2 "Hi " and a4
        // "<b>you</b>" give "Hi you".
        var npc = Parse(Plan("\"type\":\"npc\",\"name_alias\":\"\",\"gender\":\"female\",\"texts\":{\"a2\":{\"text\":\"Hi \"},\"a4\":{\"text\":\"<b>you</b>\"}}"));
        Assert.True(npc.sceneHasNPC);
        Assert.Equal("Mia", npc.npcHeaderText);
        Assert.Equal("Hi you", npc.text);
        Assert.Equal("female", npc.gender);

        // A non-empty name_alias takes the name's place in the header; an empty alias leaves Mia.
        var me = Parse(Plan("\"type\":\"me\",\"name_alias\":\"Sam\",\"texts\":{\"a2\":{\"text\":\"Hello\"}}"));
        Assert.True(me.sceneHasMe && !me.sceneHasMeThoughts);
        Assert.Equal("Sam", me.npcHeaderText);
        Assert.Equal("Hello", me.text);
        // With the thoughts filter, a me element is read as thoughts, not as speech.
        var thinks = Parse(Plan("\"type\":\"me\",\"texts\":{\"a1\":{\"text\":\"Hmm\"}}", "\"thoughts\""));
        Assert.True(thinks.sceneHasMeThoughts && !thinks.sceneHasMe);
        Assert.True(Parse(Plan("\"type\":\"narrative\",\"texts\":{\"a1\":{\"text\":\"Once\"}}")).sceneHasNarrative);

        // Answers are packed in order with their values; an input label wins over answers.
        var answers = Parse(Plan("\"type\":\"me\",\"texts\":{\"a2\":{\"text\":\"B\",\"value\":2},\"a5\":{\"text\":\"E\",\"value\":5},\"a9\":{\"text\":\"I\",\"value\":9}}"));
        // Texts that have values become answers. Slots a2, a5 and a9 are packed with no gaps into
        // positions 0, 1 and 2.
        Assert.True(answers.sceneHasAnswers);
        Assert.Equal(new[] { "B", "E", "I" }, answers.answerTexts);
        Assert.Equal(new[] { 2, 5, 9 }, answers.answerTextsValue);
        // With an input labelled, the placeholder comes from the inputs, and the texts are not
        // read as answers.
        var input = Parse(Plan("\"type\":\"me\",\"texts\":{\"a1\":{\"text\":\"B\"},\"a2\":{\"text\":\"C\"}},\"inputs\":{\"a1\":{\"label\":\"\"},\"a2\":{\"label\":\"Name?\",\"placeholder\":\"Alex\"}}"));
        Assert.True(input.sceneHasInputPanel && !input.sceneHasAnswers);
        Assert.Equal("Alex", input.sceneInputPanelPlaceholderText);

        // A text in slot a0 comes once, and eleven texts all come.
        Assert.Equal("Hi you", Parse(Plan("\"type\":\"npc\",\"texts\":{\"a0\":{\"text\":\"Hi \"},\"a1\":{\"text\":\"you\"}}")).text);
        // Slots a0 to a10 each hold their own number as text. Joined, they give "012345678910", so
        // no slot past a9 is dropped.
        string eleven = string.Join(",", Enumerable.Range(0, 11).Select(i => "\"a" + i + "\":{\"text\":\"" + i + "\"}"));
        Assert.Equal("012345678910", Parse(Plan("\"type\":\"narrative\",\"texts\":{" + eleven + "}")).text);

        // A completed chapter with a next chapter gives that chapter's id and title. Without a
        // next chapter the id is -1, and a started chapter is not completed.
        var next = Parse("{\"plan\":{},\"events\":{\"chapter\":{\"state\":\"completed\",\"next\":{\"id\":2,\"slug\":\"2\",\"title\":\"Late\"}}}}");
        Assert.True(next.endOfChapter_Completed);
        Assert.Equal(2, next.endOfChapter_Next);
        Assert.Equal("Late", next.endOfChapter_NextTitle);
        Assert.Equal(-1, Parse("{\"plan\":{},\"events\":{\"chapter\":{\"state\":\"completed\"}}}").endOfChapter_Next);
        Assert.False(Parse("{\"plan\":{},\"events\":{\"chapter\":{\"state\":\"started\"}}}").endOfChapter_Completed);
    }

    [Fact]
    public void AStateCopiedBeforeTheNextSceneKeepsItsAnswersAndNextChapter()
    {
        var state = Parse("{\"plan\":{\"elements\":[{\"name\":\"Sam\",\"speaker\":true,\"type\":\"me\",\"texts\":{\"a1\":{\"text\":\"A\",\"value\":1},\"a2\":{\"text\":\"B\",\"value\":2}}}]},"
            + "\"events\":{\"chapter\":{\"state\":\"completed\",\"next\":{\"id\":2,\"slug\":\"2\",\"title\":\"Late\"}}}}");
        // The source is reset after CopyTo, so these checks show that the copy keeps its own
        // answers and next chapter.
        var copy = new GamePlayScreenState();
        state.CopyTo(copy);
        state.Reset();
        Assert.Equal(new[] { "A", "B" }, copy.answerTexts);
        Assert.Equal(new[] { 1, 2 }, copy.answerTextsValue);
        // The slug "2" is copied along with the title.
        Assert.Equal("2", copy.endOfChapter_NextSlug);
        Assert.Equal("Late", copy.endOfChapter_NextTitle);
    }
}
