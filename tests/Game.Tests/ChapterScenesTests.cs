// Issue 7: the chapter scenes beyond plain dialogue (phone, call, weather, filters, events, hints, screenshot, dressed avatar).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.GamePlay;
using DG.Tweening;
using GameServer;
using MoreMountains.NiceVibrations;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Welsano.Audio;
using Xunit;

/// <summary>
/// Most tests start chapter 2 on a chosen step and check the scene objects' state, not only the
/// screen's text.
/// </summary>
public class ChapterScenesTests : ChapterTest
{
    public ChapterScenesTests(GameFixture fixture) : base(fixture) { }

    /// <summary>The guest is in chapter 2 (chapter 1 done, named Sam) on the given step.</summary>
    void InChapter2(string step)
    {
        // Chapter 1 is marked completed and the name input is set to Sam, which chapter 2's lines
        // use.
        PlayAsGuest();
        At(2, step, 1);
        lock (Fixture.Server.State.Lock) Avatar.Inputs["name"] = "Sam";
    }

    /// <summary>The server moves on from this step at the next answer (the steps between are skipped).</summary>
    void JumpTo(string step)
    {
        // Only the server's record moves. For example, JumpTo("t7") followed by Next shows "You
        // remember the snowy day", the same text that starting on t8 shows.
        lock (Fixture.Server.State.Lock) Avatar.Chapters[2].Step = step;
    }

    /// <summary>
    /// True only when the object and all its parents are active, not just its own flag.
    /// </summary>
    static bool Shown(GameObject effect) => effect.activeInHierarchy;

    /// <summary>Waits for the step's text and for its filters to be switched.</summary>
    static void Then(string text)
    {
        Next();
        Shows(text);
        Run(1);
    }

    [Fact]
    public void ThePhoneShowsTheHistoryTheNpcsTextAndTheAnswersAndClearsWhenLeft()
    {
        InChapter2("t2");
        // A line from Mia is put in the server's message history under key 3 before playing, so
        // the phone opens with it above the new message.
        lock (Fixture.Server.State.Lock)
            Avatar.Sms[3] = new List<SmsLine> { new SmsLine { Type = "npc", Name = "Mia", Gender = "female", Text = "Did you get the job?" } };
        Play(2, "text: Hey Sam! How was the first day?");
        var phone = GamePlayPhoneSMS.Instance;
        // The history comes first, then the new message, in that order.
        Assert.Equal(new[] { "Did you get the job?", "Hey Sam! How was the first day?" }, phone.container.GetComponentsInChildren<SMSView>().Select(v => v.text.text));
        Assert.Equal("Mia", phone.container.GetComponentsInChildren<SMSView>()[1].headerText.text);
        Next();
        // The answers show on the phone itself, not among the story's answer buttons.
        Shows("objAnswersText[1]: Exhausting...");
        Assert.DoesNotContain("answerObjText", ScreenText);
        // The chosen answer becomes the last bubble and the last line of the server's history.
        Tap("GamePlayPhoneSMS.OnAnswerButton", "1");
        Assert.Equal("Exhausting...", phone.container.GetComponentsInChildren<SMSView>().Last().text.text);
        Assert.DoesNotContain("objAnswersText", ScreenText);
        Shows("text: Tell me everything tomorrow!");
        Assert.Equal("Exhausting...", Avatar.Sms[3].Last().Text);

        // The narrative after the messages keeps Mia's npc_id: the hidden phone is cleared too.
        Next();
        Shows("You put the phone down.");
        // After 1.5 s the phone has slid down to y -2000 (within 1) and its bubbles are removed.
        Run(1.5f);
        Assert.Equal(-2000, phone.transform.localPosition.y, 1);
        Assert.Empty(phone.container.GetComponentsInChildren<SMSView>());
    }

    [Fact]
    public void LeavingTheStoryAtThePhoneTakesThePhoneWithIt()
    {
        InChapter2("t2");
        Play(2, "text: Hey Sam! How was the first day?");
        // Escape while the phone is up leaves none of its text on the list screen.
        Key(KeyCode.Escape);
        RunUntil(() => ChapterScreen.instance.gameObject.activeSelf);
        Assert.DoesNotContain("Hey Sam!", ScreenText);
    }

    [Fact]
    public void TheCallOverlayComesInForACallAndGoesWhenItEnds()
    {
        InChapter2("t4b");
        Play(2, "You put the phone down.");
        var call = GamePlayPhoneCall.instance;
        // The call overlay is hidden before the call step.
        Assert.False(call.gameObject.activeSelf);
        Next();
        Shows("textNPCMiddleTextTyper: Hi Sam, it's Lucas.");
        // Two seconds into Lucas's call, the overlay sits at y 0.
        Run(2);
        Assert.True(call.gameObject.activeSelf);
        Assert.Equal(0, call.transform.localPosition.y, 1);
        // The step after t7 is a narrative, so the overlay slides off to y -2000.
        JumpTo("t7");
        Next();
        Shows("You remember the snowy day");
        Run(1.5f);
        Assert.Equal(-2000, call.transform.localPosition.y, 1);
    }

    [Fact]
    public void WeatherAndFiltersSwitchOnForTheirStepAndOffAfter()
    {
        InChapter2("t1");
        var weather = GameSceneWeather.instance;
        var view = GameSceneView.Instance;
        // Rain and snow are held as arrays of particle systems and fire as a single system. Each
        // effect is judged by the parent object of its first system.
        GameObject Effect(string name) => (name == "fire" ? Field<ParticleSystem>(weather, name) : Field<ParticleSystem[]>(weather, name)[0]).transform.parent.gameObject;
        // The curves are taken in component order: curves[0] goes with the snow memory, curves[1]
        // with the cut finger.
        var curves = view.camera.GetComponents<ColorCorrectionCurves>();
        Play(2, "That evening, rain taps");
        // Chapter 2 opens on rain, with snow and sepia off.
        Assert.True(Shown(Effect("rain")));
        Assert.False(Shown(Effect("snow")) || view.cameraSepiaTone.enabled);

        JumpTo("t7");
        Then("You remember the snowy day");
        Assert.False(Shown(Effect("rain")));
        // The memory turns on snow, sepia and the first curves, and turns rain off.
        Assert.True(Shown(Effect("snow")) && view.cameraSepiaTone.enabled && curves[0].enabled);

        Then("Everything looked grey");
        Assert.False(Shown(Effect("snow")) || view.cameraSepiaTone.enabled || curves[0].enabled);
        // The next step swaps all of these for grayscale.
        Assert.True(view.cameraGrayscale.enabled);

        Then("Now the fireplace crackles");
        Assert.False(view.cameraGrayscale.enabled);
        // Grayscale goes off; fire and the blurred background come on.
        Assert.True(Shown(Effect("fire")) && view.imgBackgroundBlurred.activeSelf);

        Then("makes the room sway");
        // The fire goes off while the blurred background stays.
        Assert.False(Shown(Effect("fire")));
        Run(1);
        Assert.True(view.imgBackgroundBlurred.activeSelf);
        var blurred = view.imgBackgroundBlurred.GetComponent<SpriteRenderer>();
        float alpha = blurred.color.a;
        Run(0.5f);
        // Its alpha changes over half a second, so the blurred background is animated on this
        // step.
        Assert.NotEqual(alpha, blurred.color.a);

        Then("You cut your finger");
        // The blood sprite, the second curves and the blur come on, and the blurred background
        // goes off.
        Assert.True(view.sprBlood.enabled && curves[1].enabled && view.cameraBlurOptimized.enabled);
        Assert.False(view.imgBackgroundBlurred.activeSelf);

        Then("Then the power goes out.");
        Assert.False(view.sprBlood.enabled || curves[1].enabled || view.cameraBlurOptimized.enabled);
        // The power cut turns the background sprite black and the other effects off.
        Assert.Equal(Color.black, view.imgBackground.GetComponent<SpriteRenderer>().color);

        Then("I wonder what tomorrow brings");
        // The last step sets the background back to white and shows the blurred background again.
        Assert.Equal(Color.white, view.imgBackground.GetComponent<SpriteRenderer>().color);
        Assert.True(view.imgBackgroundBlurred.activeSelf);
    }

    [Fact]
    public void EventsVibrateShowThePictureAndPlayTheSoundUntilAStepWithout()
    {
        InChapter2("t5");
        Play(2, "Sorry to call so late.");
        // The t5 call vibrates with the pattern 0, 75, 25, 40, 25 and a repeat of -1.
        Assert.Equal(new long[] { 0, 75, 25, 40, 25 }, MMVibrationManager.LastPattern);
        Assert.Equal(-1, MMVibrationManager.LastRepeat);

        JumpTo("t6");
        Next();
        Shows("Emma sent a photo of the team.");
        var screen = GamePlayScreen.Instance;
        // The event picture shows with a sprite loaded; tapping it hides both the holder and the
        // image.
        RunUntil(() => screen.eventImageHolder.activeSelf);
        Assert.NotNull(screen.eventImage.sprite);
        Tap("GamePlayScreen.BtnEventImageClicked");
        Assert.False(screen.eventImageHolder.activeSelf || screen.eventImage.gameObject.activeSelf);

        Next();
        Shows("You remember the snowy day");
        // The event sound is checked on the audio manager's non-public extraSource.
        var sound = Field<AudioSource>(AudioManager.Instance, "extraSource");
        RunUntil(() => sound.isPlaying);
        // The memory sound plays during its step and stops at the next step, which has no sound.
        Assert.Contains("sound_memory", sound.clip.name);
        Next();
        Shows("Everything looked grey");
        Assert.False(sound.isPlaying);
    }

    [Fact]
    public void ASoundBundledWithTheAppPlaysFromTheBundle()
    {
        // The body runs with sound_memory.mp3 bundled as a one-byte file.
        WithBundled("sound_memory.mp3", new byte[] { 1 }, () =>
        {
            InChapter2("t8");
            Play(2, "You remember the snowy day");
            var sound = Field<AudioSource>(AudioManager.Instance, "extraSource");
            RunUntil(() => sound.isPlaying);
            // The bundled file is used, so nothing is downloaded into res2.
            Assert.False(File.Exists(Application.persistentDataPath + "/res2/sound_memory.mp3"));
        });
    }

    [Fact]
    public void TheTapHintFollowsTypingAndTheTopPanelHidesAfterFiveSeconds()
    {
        PlayAsGuest();
        Tap("DisplayChapter#1.PlayButtonClickEvent");
        RunUntil(() => GamePlayScreen.Instance.gameObject.activeSelf);
        // The panel's y position tells its state: -120 is shown and 100 is hidden.
        var top = Field<RectTransform>(GamePlayScreen.Instance, "slideInTopPanel");
        Run(4.5f);
        // At 4.5 s the panel is still shown; by 6 s it has moved up to 100.
        Assert.Equal(-120, top.anchoredPosition.y, 1);
        RunUntil(() => top.anchoredPosition.y == 100, 1.5f);

        Shows("It is your first morning");
        // The hint counts as shown when the tap animation has any Image below it.
        Func<bool> hint = () => TapAnimation.instance.GetComponentsInChildren<Image>().Length > 0;
        Tap("GamePlayScreen.OnPointerClick");
        // After the text is completed, the hint is still off at 2.8 s and on by 3.2 s.
        Run(2.8f);
        Assert.False(hint());
        Run(0.4f);
        Assert.True(hint());
        Tap("GamePlayScreen.OnPointerClick");
        // The next tap removes it at once.
        Assert.False(hint());

        // Each tap on the top of the screen toggles the panel: first shown at -120, then hidden at
        // 100.
        Tap("GamePlayScreen.OnTopScreenClicked");
        Run(1);
        Assert.Equal(-120, top.anchoredPosition.y, 1);
        Tap("GamePlayScreen.OnTopScreenClicked");
        Run(1);
        Assert.Equal(100, top.anchoredPosition.y, 1);
    }

    [Fact]
    public void AScreenshotHidesTheSidePanelsAndSavesTheScreen()
    {
        PlayAsGuest();
        Play(1, "It is your first morning");
        var top = Field<RectTransform>(GamePlayScreen.Instance, "slideInTopPanel");
        Tap("GamePlayScreen.OnTopScreenClicked");
        Run(1);
        Assert.Equal(-120, top.anchoredPosition.y, 1);
        Tap("GamePlayScreen.ScreenshotClickEvent");
        // The screenshot tap hides the shown panel at once, before any game time runs.
        Assert.Equal(100, top.anchoredPosition.y);
        Run(0.2f);
        var folder = Path.Combine(Application.persistentDataPath, "Screenshots");
        // The Screenshots folder must hold exactly one png.
        var png = File.ReadAllBytes(Directory.GetFiles(folder, "*.png").Single());
        // In a PNG, bytes 16 to 19 hold the width and bytes 20 to 23 the height, each as a
        // big-endian 32-bit number. Both must equal the screen's size.
        Assert.Equal(Screen.width, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
        Assert.Equal(Screen.height, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
    }

    [Fact]
    public void TheDressedAvatarFadesInWhileThePlayerSpeaks()
    {
        PlayAsGuest();
        At(1, "s3");
        Play(1, "textAskDialogInputPlaceholder: Alex");
        var avatar = GamePlayDressUp.Instance;
        var canvas = Field<CanvasGroup>(avatar, "canvasGroup");
        // The dressed avatar starts fully transparent.
        Assert.Equal(0, canvas.alpha);
        // Waits for five layers to have their sprites, so the fade is not checked before the
        // avatar is built.
        RunUntil(() => avatar.GetComponentsInChildren<Image>().Count(i => i.enabled && i.sprite != null) == 5);
        Tap("GamePlayScreen.OnInputDataOK");
        Shows("mePanelTextTyper: Nice to meet you");
        Run(1);
        // One second after the player's line, the avatar is fully opaque.
        Assert.Equal(1, canvas.alpha);
        Next();
        Shows("textNPCMiddleTextTyper: Lucas, stop flirting");
        // It is transparent again as soon as an NPC speaks.
        Assert.Equal(0, canvas.alpha);
    }

    [Fact]
    public void TheDressUpButtonComesBackForAChapterWithTheAvatar()
    {
        PlayAsGuest();
        // As the splash sets it from a game configuration without dress-up.
        MenuScreen.instance.isDressupEnabled = false;
        Play(1, "It is your first morning");
        // With dress-up off, the story's dress-up button is hidden.
        Assert.False(GamePlayScreen.Instance.btnDressUp.activeSelf);
        Key(KeyCode.Escape);
        RunUntil(() => ChapterScreen.instance.gameObject.activeSelf);
        // The setting is read again on the next play, so turning it back on brings the button
        // back.
        MenuScreen.instance.isDressupEnabled = true;
        Play(1, "It is your first morning");
        Assert.True(GamePlayScreen.Instance.btnDressUp.activeSelf);
    }

    [Fact]
    public void TheBackgroundParallaxRunsOneLoopAndStopsWhenCleared()
    {
        PlayAsGuest();
        Play(1, "It is your first morning");
        var view = GameSceneView.Instance;
        var background = view.imgBackground.transform;
        view.ClearBackgroundParallax();
        view.EnableBackgroundParallaxNPC1();
        Run(26);
        // DOKill stops the transform's tweens and returns how many it stopped. After 26 s one
        // parallax tween is still attached.
        Assert.Equal(1, background.DOKill());
        view.EnableBackgroundParallaxNPC1();
        view.ClearBackgroundParallax();
        Run(0.5f);
        // Clearing right after enabling leaves no tween for DOKill to stop.
        Assert.Equal(0, background.DOKill());
    }

    [Fact]
    public void AZoomKeptAcrossStepsStaysOnTheZoomedCharacter()
    {
        // Zoom is turned on for step s7a in the server's content, then turned off again in
        // finally.
        var step = Fixture.Server.Content.Chapter(1).steps.First(s => s.id == "s7a");
        step.zoom = true;
        try
        {
            PlayAsGuest();
            At(1, "s5");
            Play(1, "Lucas, stop flirting");
            Run(1);
            var characters = GameSceneView.Instance.imgCharacter.Take(2).Select(c => c.transform).ToArray();
            var scales = characters.Select(c => c.localScale.x).ToArray();
            // On this line the second character is scaled larger than the first.
            Assert.True(scales[1] > scales[0]);
            // From Emma's zoomed line straight to another one of hers.
            lock (Fixture.Server.State.Lock) Avatar.Chapters[1].Step = "s6";
            Next();
            Shows("So polite.");
            Run(1);
            // The scales stay exactly as they were, so the zoom carries over to the next line
            // instead of being reset.
            Assert.Equal(scales, characters.Select(c => c.localScale.x));
        }
        finally { step.zoom = false; }
    }
}
