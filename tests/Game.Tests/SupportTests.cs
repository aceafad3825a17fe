// Issue 11: support and FAQ, contact and problem reports, the memories gallery, our other games, the promotion banner, the rate-us prompt.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// These tests cover the support, memories, other-games, promotion and rate-us screens, starting
/// from a guest session.
/// </summary>
public class SupportTests : GameTest
{
    public SupportTests(GameFixture fixture) : base(fixture) { }

    /// <summary>
    /// The chapter list only counts as shown once the loading panel has also been hidden.
    /// </summary>
    static void ChapterListShown() => RunUntil(() => ChapterScreen.instance.gameObject.activeSelf && !LoadingPanel.instance.gameObject.activeSelf);

    /// <summary>Closes the game and starts it again on the same data folder, as a player would: it opens on the chapter list.</summary>
    static void Relaunch()
    {
        // Restart keeps the data folder, so PlayerPrefs such as the rate-us timestamps carry over.
        // The one-second run comes before waiting for the chapter list.
        Restart();
        Run(1);
        ChapterListShown();
    }

    /// <summary>The last message the server recorded from this avatar.</summary>
    System.Collections.Generic.Dictionary<string, string> LastMessage(GameServer.Avatar avatar)
    {
        // The server state is read under its Lock, which is the same lock taken when pictures are
        // added below. The result is null when this avatar sent nothing, and the email validation
        // test relies on that.
        lock (Fixture.Server.State.Lock) return Fixture.Server.State.ContactMessages.LastOrDefault(m => m["avatar"] == avatar.Id.ToString());
    }

    static void OpenSupportPage(int row)
    {
        Tap("ChapterScreen.SettingsClickEvent");
        Run(0.5f);
        Tap("SettingsScreen.SupportClickEvent");
        // The tap waits until all five FAQ rows exist, because the row is picked by its number in
        // the "#n" name. Row 2 opens a question, row 3 the report form and row 5 the contact form.
        RunUntil(() => UnityEngine.Object.FindObjectsOfType<DisplayFAQQuestion>().Length == 5);
        Tap("DisplayFAQQuestion#" + row + ".SupportSubScreenClickEvent");
        Run(0.5f);
    }

    [Fact]
    public void SupportListsTheFaqAndAQuestionOpensItsPage()
    {
        PlayAsGuest();
        OpenSupportPage(2);
        var screen = ScreenText;
        Assert.Contains("[SupportScreen]", screen);
        Assert.Contains("txtDescription: How do I get more energy?", screen);
        Assert.Contains("txtDescription: Contact us", screen);
        Assert.Contains("[SupportSubScreen]\n  txtTitle: How do I keep my progress on another phone?\n  txtDescription: Open the settings, then My Account", screen);
        // A plain FAQ page has no email field; only the contact and report pages show the form.
        Assert.DoesNotContain("inputFieldEmail", screen);
        // A y of zero means the sub screen opened at its resting position instead of partway
        // through a slide.
        Assert.Equal(0, SupportSubScreen.instance.GetComponent<RectTransform>().anchoredPosition.y);
    }

    [Fact]
    public void AContactMessageIsAnsweredAndClearsTheForm()
    {
        PlayAsGuest();
        // The avatar is captured first because LastMessage filters the server's messages by its
        // id.
        var avatar = Avatar;
        OpenSupportPage(5);
        Assert.Contains("txtTitle: Contact us", ScreenText);
        Type("SupportSubScreen.inputFieldEmail", "me@example.com");
        Type("SupportSubScreen.inputFieldMessage", "Hello, I love the story.");
        Tap("SupportSubScreen.PostQueryToServerClickEvent");
        RunUntil(() => ScreenText.Contains("[PopupScreen]"));
        Assert.Contains("txtTitle: Support\n  txtMessage: Thank you for your message, we will answer you at me@example.com.", ScreenText);
        var sent = LastMessage(avatar);
        // The kind, category and text are compared as one tuple, so a mismatch shows all three
        // values.
        Assert.Equal(("contact", "1", "Hello, I love the story."), (sent["kind"], sent["contact_category_id"], sent["message"]));
        Tap("PopupScreen.OkayClickEvent");
        Run(0.5f);
        // The form is cleared only after the confirmation popup is dismissed.
        Assert.Contains("inputFieldEmail = \"\"\n  inputFieldMessage = \"\"", ScreenText);
    }

    [Fact]
    public void TheFormChecksTheEmailAndAReportSendsTheReportCategory()
    {
        PlayAsGuest();
        var avatar = Avatar;
        OpenSupportPage(3);
        Tap("SupportSubScreen.PostQueryToServerClickEvent");
        // An empty email gives the "enter" message, while "me@example", which has no dot in its
        // domain, gives the "valid" message.
        Assert.Contains("errorMessage: Please enter your e-mail.", ScreenText);
        Type("SupportSubScreen.inputFieldEmail", "me@example");
        Tap("SupportSubScreen.PostQueryToServerClickEvent");
        Assert.Contains("errorMessage: Please enter a valid e-mail.", ScreenText);
        // Waiting one second before checking for null shows that no request was sent late for the
        // rejected forms.
        Run(1);
        Assert.Null(LastMessage(avatar));
        Type("SupportSubScreen.inputFieldEmail", "me.too@mail.example.org");
        Type("SupportSubScreen.inputFieldMessage", "The energy I bought is missing.");
        Tap("SupportSubScreen.PostQueryToServerClickEvent");
        RunUntil(() => ScreenText.Contains("[PopupScreen]"));
        Assert.Contains("we have received your report", ScreenText);
        var sent = LastMessage(avatar);
        // A report sends its report category together with a contact category of zero.
        Assert.Equal(("report", "1", "0", "me.too@mail.example.org"), (sent["kind"], sent["report_category_id"], sent["contact_category_id"], sent["email"]));
    }

    [Fact]
    public void MemoriesShowAPictureOnceItIsUnlockedInAChapter()
    {
        PlayAsGuest();
        Tap("ChapterScreen.MenuClickEvent");
        Run(0.5f);
        Tap("MenuScreen.MemoriesClickEvent");
        RunUntil(() => UnityEngine.Object.FindObjectsOfType<DisplayPicture>().Length == 1);
        var picture = UnityEngine.Object.FindObjectsOfType<DisplayPicture>().Single();
        Assert.Contains("[PicturePageScreen]\n  txtName: picture team", ScreenText);
        // A picture that has not been unlocked shows the lock and keeps its image disabled.
        Assert.True(picture.imgLock.activeSelf);
        Assert.False(picture.imgPicture.enabled);
        Tap("PicturePageScreen.CloseClickEvent");
        Run(1);

        var avatar = Avatar;
        // The picture is unlocked on the server side only, and reopening Memories has to fetch it
        // again to show it.
        lock (Fixture.Server.State.Lock) avatar.Pictures.Add("picture_team.png");
        Tap("ChapterScreen.MenuClickEvent");
        Run(0.5f);
        Tap("MenuScreen.MemoriesClickEvent");
        RunUntil(() => UnityEngine.Object.FindObjectsOfType<DisplayPicture>().Any(p => p.imgPicture.enabled));
        picture = UnityEngine.Object.FindObjectsOfType<DisplayPicture>().Single();
        Assert.False(picture.imgLock.activeSelf);
        Assert.NotNull(picture.imgPicture.sprite);
    }

    [Fact]
    public void OurGamesShowTheStudiosGamesAndOpenTheirStorePage()
    {
        PlayAsGuest();
        Tap("OurGamesScreen.OpenOurScreen");
        // The wait ends once both game logos have loaded, because the sprites arrive
        // asynchronously.
        RunUntil(() => UnityEngine.Object.FindObjectsOfType<DisplayOurGame>().Count(g => g.imgGameLogo.sprite != null) == 2);
        var screen = ScreenText;
        Assert.Contains("[OurGamesScreen]\n  txtButtonTitle: Discover\n  txtButtonTitle: Play", screen);
        Assert.All(UnityEngine.Object.FindObjectsOfType<DisplayOurGame>(), g => Assert.NotNull(g.imgGameBg.sprite));
        // The first game's background is twice as wide as it is high.
        Assert.Equal(2f, UnityEngine.Object.FindObjectsOfType<DisplayOurGame>().Single(g => g.txtButtonTitle.text == "Discover").aspectRatio.aspectRatio);
        // Logged captures the output of the tap. The button name is spelled as the game spells it.
        var log = Logged(() => Tap("DisplayOurGame#2.DicoverButtonClickEvent"));
        Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.example.nightshift", log);
    }

    [Fact]
    public void ThePromotionBannerShowsWithTheChapterListAndOpensTheStore()
    {
        PlayAsGuest();
        RunUntil(() => PromoteGame.instance.imgGameLogo.sprite != null);
        Assert.Contains("[PromoteGame]\n  txtButtonName: Discover", ScreenText);
        Assert.NotNull(PromoteGame.instance.imgBg.sprite);

        // A screen closed over the list refreshes the banner from the server.
        Tap("ChapterScreen.SettingsClickEvent");
        Run(0.5f);
        Tap("SettingsScreen.SupportClickEvent");
        Run(1);
        Assert.DoesNotContain("[PromoteGame]", ScreenText);
        Tap("SupportScreen.CloseClickEvent");
        // Right after the close, the banner shows Loading until the refreshed data arrives.
        Assert.Contains("[PromoteGame]\n  txtButtonName: Loading", ScreenText);
        RunUntil(() => PromoteGame.instance.imgGameLogo.sprite != null && PromoteGame.instance.txtButtonName.text == "Discover");
        var log = Logged(() => Tap("PromoteGame.DicoverButtonClickEvent"));
        Assert.Contains("tap_promote Another Story", log);
        Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.example.anotherstory", log);
    }

    /// <summary>Makes the last rate-us prompt (or the first visit) the given number of days old.</summary>
    static void DaysPass(double days) => PlayerPrefs.SetString("last_rate_shown_at", DateTime.Now.AddDays(-days).ToString());

    [Fact]
    public void RateUsAsksOneDayAfterTheFirstVisitPutOffWaitsForTheNextStepAndRatingEndsIt()
    {
        PlayAsGuest();
        Assert.DoesNotContain("[RateUs]", ScreenText);
        // After the first visit, the next prompt is due one day later.
        Assert.Equal(1, PlayerPrefs.GetInt("next_rate_show_at"));
        // Each pair gives the waiting time in days and the next gap it sets. For example, at 0.99
        // days no prompt appears, at one day it does, and the gap becomes 7. After that the gap
        // stays at 30.
        foreach (var (wait, next) in new[] { (1, 7), (7, 14), (14, 30), (30, 30) })
        {
            // Just under the threshold, about fourteen minutes early, the prompt must not show
            // yet.
            DaysPass(wait - 0.01);
            Relaunch();
            Assert.DoesNotContain("[RateUs]", ScreenText);
            DaysPass(wait);
            Relaunch();
            Assert.Contains("[RateUs]\n  titleText: Rate Story Game\n  descriptionText: Do you enjoy Story Game?", ScreenText);
            Assert.Equal(next, PlayerPrefs.GetInt("next_rate_show_at"));
            Tap("RateUs.OnLaterClickEvent");
            Assert.DoesNotContain("[RateUs]", ScreenText);
        }
        DaysPass(30);
        Relaunch();
        var log = Logged(() => Tap("RateUs.OnRateClickEvent"));
        Assert.Contains("OpenURL: https://example.com/store/android", log);
        // Rating leaves the stored gap at 30, yet no prompt appears after 30 more days, so rating
        // stops the prompts through some other saved state.
        Assert.Equal(30, PlayerPrefs.GetInt("next_rate_show_at"));
        DaysPass(30);
        Relaunch();
        Assert.DoesNotContain("[RateUs]", ScreenText);
    }
}
