// Issue 5: accounts and settings (e-mail and Facebook log-in, password recovery, sign-up, my account, log-out, sound, language).
using System;
using System.IO;
using Facebook.Unity;
using UnityEngine;
using Welsano;
using Welsano.Audio;
using Xunit;

public class AccountTests : GameTest, IDisposable
{
    /// <summary>
    /// Each test gets its own StandInProfile. The "N" format gives 32 hex digits with no hyphens,
    /// so the same id can also serve as the local part of the e-mail built on the next line.
    /// </summary>
    public AccountTests(GameFixture fixture) : base(fixture)
    {
        // A Facebook profile of this test's own, as the server keeps accounts across tests.
        StandInProfile.Reset();
        StandInProfile.Id = Guid.NewGuid().ToString("N");
        StandInProfile.Email = StandInProfile.Id + "@example.com";
    }

    /// <summary>
    /// xUnit disposes the test class after each test, so the next test starts from Reset's state
    /// rather than this test's Id, Email or CancelLogin.
    /// </summary>
    public void Dispose() => StandInProfile.Reset();

    /// <summary>
    /// Read anew on each access, so after Restart it refers to whatever GameManager.Instance is at
    /// that point.
    /// </summary>
    static GameData Data => GameManager.Instance.getGameData();
    /// <summary>
    /// Uses activeSelf, so a screen counts as shown when its own object is on, even if a parent is
    /// off.
    /// </summary>
    static bool Shown(MonoBehaviour screen) => screen.gameObject.activeSelf;
    /// <summary>
    /// Null when no popup is on, so RunUntil(() =&gt; Popup != null) waits for any popup, and
    /// Assert.Null checks that none appeared. The text left in a hidden popup is ignored.
    /// </summary>
    static string Popup => Shown(PopupScreen.Instance) ? PopupScreen.Instance.txtMessage.text : null;
    /// <summary>
    /// The tests take this PlayerPrefs key as the sign that a logged-in user was persisted for the
    /// next start.
    /// </summary>
    static bool SavedUser => PlayerPrefs.HasKey("_payload_auth_token");

    /// <summary>An e-mail account on the server (its avatar is made at its first log-in).</summary>
    GameServer.Account NewAccount(string password = "secret1")
    {
        // The server's state object is shared with the running server, so the account is added
        // under its Lock.
        var state = Fixture.Server.State;
        lock (state.Lock)
        {
            // A random local part keeps each e-mail unique, because the server keeps accounts
            // across tests. Avatar is left unset here, and tests read account.Avatar only after a
            // log-in.
            var account = new GameServer.Account { Id = state.NewId(), Email = Guid.NewGuid().ToString("N") + "@example.com", Password = password };
            state.Accounts.Add(account);
            // The returned object is the one the server holds, so later edits to it (a FacebookId,
            // an avatar) and later reads (the renamed username) act on the server's own data.
            return account;
        }
    }

    static void LogIn(string email, string password)
    {
        // Starts from the title screen and fills both fields before tapping sign-in.
        Tap("TitleScreen.LoginClickEvent");
        Type("LoginScreen.inputEmailAddress", email);
        Type("LoginScreen.inputPassword", password);
        Tap("LoginScreen.SignInWithWelsanoAccountClickEvent");
        // Returns on success (chapter list) or on any refusal (a popup). The caller decides which
        // outcome it expected.
        RunUntil(() => Shown(ChapterScreen.instance) || Popup != null);
    }

    static void OpenMyAccount()
    {
        Tap("SettingsScreen.OpenSettingsScreen");
        Run(0.5f);
        Tap("SettingsScreen.MyAccountClickEvent");
        // Also waits for the chapter list to go away, so the switch to My account has finished
        // before the caller reads its fields.
        RunUntil(() => Shown(MyAccountScreen.instance) && !Shown(ChapterScreen.instance));
    }

    static void GuestToMyAccount()
    {
        PlayAsGuest();
        OpenMyAccount();
    }

    static void RestartGame()
    {
        Restart();
        // After a restart, a saved user lands on the chapter list and no user lands on the title,
        // so either ends the wait.
        RunUntil(() => Shown(TitleScreen.instance) || Shown(ChapterScreen.instance));
    }

    [Fact]
    public void LogsInWithEmailAndPassword()
    {
        var account = NewAccount();
        BootToTitle();
        LogIn(account.Email, "secret1");
        Assert.True(Shown(ChapterScreen.instance));
        // The log-in saved the user's token for the next start.
        Assert.True(SavedUser);
        // The server created the avatar at this first log-in, and the game took that avatar's id.
        Assert.Equal(account.Avatar.Id, Data.GetAvatarId());
    }

    [Fact]
    public void LogInRefusesEmptyShortAndWrongPasswordsAndSavesNoUser()
    {
        var account = NewAccount();
        BootToTitle();
        // The checks run in order: an empty password, then "abc" (three characters, while
        // "secret1" with seven is accepted), then a wrong one.
        LogIn(account.Email, "");
        Assert.Equal("Please enter your e-mail and password.", Popup);
        // Each popup is dismissed before the next try. Otherwise the old popup would satisfy
        // LogIn's wait at once.
        Tap("PopupScreen.OkayClickEvent");
        LogIn(account.Email, "abc");
        Assert.Equal("The password is too short.", Popup);
        Tap("PopupScreen.OkayClickEvent");
        LogIn(account.Email, "wrong-password");
        Assert.Equal("Wrong password.", Popup);
        // After a refusal, the login screen stays usable, with no loading panel left over and no
        // token saved.
        Assert.True(Shown(LoginScreen.instance));
        Assert.False(Shown(LoadingPanel.instance));
        Assert.False(SavedUser);
    }

    [Fact]
    public void RecoversAPasswordAndRefusesAnEmptyOrUnknownEmail()
    {
        var account = NewAccount();
        BootToTitle();
        Tap("TitleScreen.LoginClickEvent");
        Tap("LoginScreen.RecoverAPasswordClickEvent");
        // Tapping with an empty field: the popup is checked at once, with no wait, so no server
        // reply is needed for this message.
        Tap("RecoverPasswordScreen.RecoverPasswordClickEvent");
        Assert.Equal("Please enter your e-mail.", Popup);
        Tap("PopupScreen.OkayClickEvent");
        // Prefixing the real address gives an e-mail that no account on the server uses.
        Type("RecoverPasswordScreen.inputFieldEmail", "nobody-" + account.Email);
        Tap("RecoverPasswordScreen.RecoverPasswordClickEvent");
        RunUntil(() => Popup != null);
        Assert.Equal("No account uses this e-mail.", Popup);
        Tap("PopupScreen.OkayClickEvent");
        Type("RecoverPasswordScreen.inputFieldEmail", account.Email);
        Tap("RecoverPasswordScreen.RecoverPasswordClickEvent");
        RunUntil(() => Popup != null);
        Assert.Equal("We have sent you an e-mail to reset your password.", Popup);
        // The server records each recovery mail it was asked to send, so the test can check this
        // address was the one sent.
        lock (Fixture.Server.State.Lock) Assert.Contains(account.Email, Fixture.Server.State.RecoveryMails);
    }

    [Fact]
    public void LogsInWithFacebook()
    {
        BootToTitle();
        Tap("TitleScreen.LoginClickEvent");
        Tap("LoginScreen.LoginWithFacebookClickEvent");
        RunUntil(() => Shown(ChapterScreen.instance));
        // The game took its e-mail from the Facebook profile.
        Assert.Equal(StandInProfile.Email, Data.EmailId);
        // The server found or created the account by Facebook id, and its avatar is the one the
        // game is playing.
        lock (Fixture.Server.State.Lock) Assert.Equal(Data.GetAvatarId(), Fixture.Server.State.FindByFacebook(StandInProfile.Id).Avatar.Id);
    }

    [Fact]
    public void ACancelledFacebookLogInLogsNobodyInAndTheNextTryLogsInOnce()
    {
        BootToTitle();
        Tap("TitleScreen.LoginClickEvent");
        StandInProfile.CancelLogin = true;
        Tap("LoginScreen.LoginWithFacebookClickEvent");
        // After a second of game time, the cancelled attempt has neither left the login screen nor
        // logged anyone in.
        Run(1);
        Assert.True(Shown(LoginScreen.instance));
        Assert.False(Data.IsUserLoggedIn());
        StandInProfile.CancelLogin = false;
        Tap("LoginScreen.LoginWithFacebookClickEvent");
        RunUntil(() => Shown(ChapterScreen.instance));
        // An extra second lets any late reply from the cancelled attempt arrive before counting.
        Run(1);
        // Exactly one server token belongs to this Facebook id, so the two taps produced one
        // session, not two.
        lock (Fixture.Server.State.Lock) Assert.Single(Fixture.Server.State.Tokens.Values, a => a.FacebookId == StandInProfile.Id);
    }

    [Fact]
    public void AFacebookLogInRefusedWithoutErrorsUnblocksTheLoginScreen()
    {
        // The server's account for this profile has an avatar without an id, which the game refuses.
        var account = NewAccount();
        lock (Fixture.Server.State.Lock)
        {
            // Changed under the lock, because the server reads this account when the log-in
            // arrives.
            account.FacebookId = StandInProfile.Id;
            account.Avatar = new GameServer.Avatar { Account = account };
        }
        BootToTitle();
        Tap("TitleScreen.LoginClickEvent");
        Tap("LoginScreen.LoginWithFacebookClickEvent");
        // Waits until the server has issued a token for this account, meaning it did answer.
        RunUntil(() => { lock (Fixture.Server.State.Lock) return Fixture.Server.State.Tokens.ContainsValue(account); });
        // The extra second lets the game handle that reply before the screens are checked.
        Run(1);
        Assert.False(Shown(LoadingPanel.instance));
        Assert.True(Shown(LoginScreen.instance));
    }

    [Fact]
    public void SignsUpFromAGuestGameByEmail()
    {
        GuestToMyAccount();
        int guestAvatar = Data.GetAvatarId();
        // A guest has no e-mail line in My account.
        Assert.DoesNotContain("E-mail:", MyAccountScreen.instance.textMyInformation.text);
        Tap("MyAccountScreen.DontHaveWelsanoClickEvent");
        Run(1);
        string email = Guid.NewGuid().ToString("N") + "@example.com";
        Type("SignupWelsanoAccount.inputEmailAddress", email);
        Type("SignupWelsanoAccount.inputPassword", "secret1");
        Type("SignupWelsanoAccount.inputNameOfCharacter", "Ann");
        Tap("SignupWelsanoAccount.SignUpWithWelsanoAccountClickEvent");
        // Sign-up ends back on My account with the sign-up panel closed.
        RunUntil(() => Shown(MyAccountScreen.instance) && !Shown(SignupWelsanoAccount.instance));
        Assert.Contains("E-mail: <b>" + email + "</b>", MyAccountScreen.instance.textMyInformation.text);
        // Signing up keeps the guest's avatar, so the guest's progress carries over.
        Assert.Equal(guestAvatar, Data.GetAvatarId());
        Assert.False(Data.IsGuestUser);
        // The energy shown is still the guest's starting 5/5 and 10 premium.
        Assert.Equal(new[] { "5/5", "10" }, new[] { MenuScreen.instance.txtEnergy.text, MenuScreen.instance.txtEnergyPremium.text });
        // The character name typed at sign-up was stored on the server's avatar.
        lock (Fixture.Server.State.Lock) Assert.Equal("Ann", Fixture.Server.State.FindByEmail(email).Avatar.Username);
    }

    [Fact]
    public void AlreadyHaveAnAccountOpensTheLoginPanelWhoseLogInReachesTheChapterList()
    {
        var account = NewAccount();
        GuestToMyAccount();
        Tap("MyAccountScreen.AlreadyWelsanoAccountClickEvent");
        Run(1);
        Assert.True(Shown(LoginScreen.instance));
        LogIn(account.Email, "secret1");
        // LogIn returns as soon as the chapter list shows, so the test also waits for loading to
        // end.
        RunUntil(() => !Shown(LoadingPanel.instance));
        Assert.True(Shown(ChapterScreen.instance));
        // The existing account's avatar replaces the guest's.
        Assert.Equal(account.Avatar.Id, Data.GetAvatarId());
    }

    [Fact]
    public void SignsUpFromAGuestGameByFacebook()
    {
        GuestToMyAccount();
        Tap("MyAccountScreen.DontHaveWelsanoClickEvent");
        Run(1);
        Tap("SignupWelsanoAccount.SignUpWithFacebookClickEvent");
        RunUntil(() => !Shown(SignupWelsanoAccount.instance));
        Assert.True(Shown(MyAccountScreen.instance));
        // The profile's e-mail is now shown as the account's.
        Assert.Contains("E-mail: <b>" + StandInProfile.Email + "</b>", MyAccountScreen.instance.textMyInformation.text);
        Assert.False(Data.IsGuestUser);
    }

    [Fact]
    public void SignUpRefusesEmptyShortAndTakenEmailsAndStaysAGuest()
    {
        var taken = NewAccount();
        GuestToMyAccount();
        Tap("MyAccountScreen.DontHaveWelsanoClickEvent");
        Run(1);
        // Empty fields are refused at once, with no wait, so this check does not involve the
        // server.
        Tap("SignupWelsanoAccount.SignUpWithWelsanoAccountClickEvent");
        Assert.Equal("Please enter your e-mail and password.", Popup);
        Tap("PopupScreen.OkayClickEvent");
        Type("SignupWelsanoAccount.inputEmailAddress", taken.Email);
        // A taken e-mail with a 3-character password gets the length message. The length check
        // comes before the server is asked about the e-mail.
        Type("SignupWelsanoAccount.inputPassword", "abc");
        Tap("SignupWelsanoAccount.SignUpWithWelsanoAccountClickEvent");
        Assert.Equal("The password is too short.", Popup);
        Tap("PopupScreen.OkayClickEvent");
        Type("SignupWelsanoAccount.inputPassword", "secret1");
        Tap("SignupWelsanoAccount.SignUpWithWelsanoAccountClickEvent");
        // Only with a valid password does the request reach the server, which refuses the taken
        // e-mail.
        RunUntil(() => Popup != null);
        Assert.Equal("This e-mail is already registered.", Popup);
        Assert.True(Shown(SignupWelsanoAccount.instance));
        // A refused sign-up leaves the player a guest on the sign-up panel.
        Assert.True(Data.IsGuestUser);
    }

    [Fact]
    public void MyAccountShowsTheAccountRenamesTheAvatarAndShowsThePrice()
    {
        var account = NewAccount();
        BootToTitle();
        LogIn(account.Email, "secret1");
        OpenMyAccount();
        string info = MyAccountScreen.instance.textMyInformation.text;
        Assert.Contains("Your avatar ID: <b>" + Data.GetAvatarId() + "</b>", info);
        Assert.Contains("E-mail: <b>" + account.Email + "</b>", info);
        Assert.Contains("Version: <b>" + Application.version + "</b>", info);

        // The leading and trailing spaces are expected to be trimmed, both in the field and on the
        // server.
        Type("MyAccountScreen.inputFieldUserName", "  Annie ");
        Tap("MyAccountScreen.UpdateUserName", "inputFieldUserName");
        RunUntil(() => Popup != null);
        Assert.Equal("Your changes have been saved.", Popup);
        Assert.Equal("Annie", MyAccountScreen.instance.inputFieldUserName.text);
        lock (Fixture.Server.State.Lock) Assert.Equal("Annie", account.Avatar.Username);

        // On the next start the saved user's name and the price of the next rename are loaded.
        RestartGame();
        // The price text starts empty and is filled only after loading, so the test waits for it
        // rather than reading it at once.
        RunUntil(() => MyAccountScreen.instance.textChangeNameInformation.text != "");
        Assert.Equal("Changing your name costs 5 PA.", MyAccountScreen.instance.textChangeNameInformation.text);
        Assert.Equal("Annie", MyAccountScreen.instance.inputFieldUserName.text);
    }

    [Fact]
    public void DeletingTheGameOrTheAccountLogsOutToTheTitle()
    {
        var account = NewAccount();
        BootToTitle();
        LogIn(account.Email, "secret1");
        int firstAvatar = Data.GetAvatarId();
        OpenMyAccount();
        Tap("MyAccountScreen.DeleteAccountClickEvent");
        Assert.Null(Popup);                      // no toggle on: nothing to delete
        // "This game only": its avatar goes, but the account remains.
        Tap("MyAccountScreen.deleteAccountThisGame");
        Tap("MyAccountScreen.DeleteAccountClickEvent");
        Tap("PopupScreen.OkayClickEvent");
        // Confirming the deletion logs out to the title and forgets the saved user.
        BootToTitle();
        Assert.False(SavedUser);

        // This game only: the account logs in again to a new game.
        LogIn(account.Email, "secret1");
        Assert.True(Shown(ChapterScreen.instance));
        // The same account now plays a newly made avatar.
        Assert.NotEqual(firstAvatar, Data.GetAvatarId());
        OpenMyAccount();
        Tap("MyAccountScreen.deleteAccountAllGames");
        Tap("MyAccountScreen.DeleteAccountClickEvent");
        Tap("PopupScreen.OkayClickEvent");
        BootToTitle();
        LogIn(account.Email, "secret1");
        // After "all games", the e-mail no longer matches any account.
        Assert.Equal("No account uses this e-mail.", Popup);
    }

    [Fact]
    public void SoundSettingsSwitchAndLastAcrossARestart()
    {
        PlayAsGuest();
        Tap("SettingsScreen.OpenSettingsScreen");
        // Music is switched off while sound effects stay on.
        Tap("SettingsScreen.EnableMusicClickEvent");
        Assert.False(AudioManager.Instance.IsMusicEnabled());
        Assert.True(AudioManager.Instance.IsSfxEnabled());
        Tap("SettingsScreen.EnableBackgroundClickEvent");
        // After the restart, both toggles read back the switched-off states, so the settings were
        // saved.
        RestartGame();
        Assert.False(SettingsScreen.instance.musicToggle.isOn);
        Assert.False(SettingsScreen.instance.backgroundEffectToggle.isOn);
    }

    [Fact]
    public void LogOutClearsTheUserAndFacebookAndGoesBackToTheTitle()
    {
        BootToTitle();
        Tap("TitleScreen.LoginClickEvent");
        Tap("LoginScreen.LoginWithFacebookClickEvent");
        RunUntil(() => Shown(ChapterScreen.instance));
        // The token is kept before logging out, to check that the server dropped it.
        string token = Data.AuthToken;
        Assert.True(FB.IsLoggedIn);
        Tap("SettingsScreen.OpenSettingsScreen");
        Tap("SettingsScreen.LogoutClickEvent");
        BootToTitle();
        Assert.False(SavedUser);
        Assert.False(Data.IsUserLoggedIn());
        Assert.False(FB.IsLoggedIn);
        lock (Fixture.Server.State.Lock) Assert.False(Fixture.Server.State.Tokens.ContainsKey(token));
    }

    [Fact]
    public void ChangesTheLanguageFromTheTitleTwiceAndCancelKeepsIt()
    {
        BootToTitle();
        Tap("TitleScreen.ChangeLanguageClickEvent");
        // The second language row. The saved code below shows it is "fr".
        Tap("DisplayLanguage#2.tgl");
        Tap("LanguageScreen.UpdateLanguageClickEvent");
        RunUntil(() => Shown(TitleScreen.instance) && !Shown(LanguageScreen.instance));
        Assert.Equal("fr", PlayerPrefs.GetString("_locale_code"));
        // The title text changed to the new language straight away.
        Assert.Contains("JOUER", ScreenText);

        // Opened again, the picker lists the languages; Escape cancels (and asks nothing of the title).
        Tap("TitleScreen.ChangeLanguageClickEvent");
        Assert.Contains("English", ScreenText);
        // A different row is picked, then Escape: the saved locale is unchanged, the picker
        // closes, and no popup appears.
        Tap("DisplayLanguage#1.tgl");
        Key(KeyCode.Escape);
        Assert.Equal("fr", PlayerPrefs.GetString("_locale_code"));
        Assert.False(Shown(LanguageScreen.instance));
        Assert.Null(Popup);

        Tap("TitleScreen.ChangeLanguageClickEvent");
        Tap("DisplayLanguage#1.tgl");
        Tap("LanguageScreen.UpdateLanguageClickEvent");
        // Waits for the English title text, since the switch is not instant.
        RunUntil(() => ScreenText.Contains("PLAY NOW"));
        Assert.Equal("en", PlayerPrefs.GetString("_locale_code"));
    }

    [Fact]
    public void CancellingThePickerOpenedWithNoLanguageOnClosesIt()
    {
        // A build whose config offers no row for the default English: no row is on when the picker opens.
        string resources = Resources.RootPath, config = Path.Combine(Resources.RootPath = CopyResources(), "app_config.json");
        // The Replace must match the file's exact spacing. If it found nothing, the config would
        // stay unchanged and the English row would remain.
        File.WriteAllText(config, File.ReadAllText(config).Replace("\"code\": \"en\"", "\"code\": \"es\""));
        try
        {
            // Restart so the edited config is the one read.
            Restart();
            BootToTitle();
            Tap("TitleScreen.ChangeLanguageClickEvent");
            Tap("DisplayLanguage#1.tgl");
            Key(KeyCode.Escape);
            Assert.False(Shown(LanguageScreen.instance));
            // Cancelling saves no locale at all.
            Assert.False(PlayerPrefs.HasKey("_locale_code"));
        }
        finally { Resources.RootPath = resources; }
    }

    [Fact]
    public void ChangesTheLanguageFromMyAccountAndDropsTheAvatarCache()
    {
        GuestToMyAccount();
        Tap("MyAccountScreen.ChangeLanguageClickEvent");
        Tap("DisplayLanguage#2.tgl");
        Tap("LanguageScreen.UpdateLanguageClickEvent");
        // Changing the language from My account ends on the chapter list.
        RunUntil(() => Shown(ChapterScreen.instance) && !Shown(MyAccountScreen.instance));
        Assert.Equal("fr", PlayerPrefs.GetString("_locale_code"));
        // The server counted exactly one cache reset for this player's avatar.
        lock (Fixture.Server.State.Lock) Assert.Equal(1, Fixture.Server.State.Tokens[Data.AuthToken].Avatar.CacheResets);
        Tap("SettingsScreen.OpenSettingsScreen");
        // After the switch, the settings show the French label.
        RunUntil(() => ScreenText.Contains("Mon compte"));
    }

    [Fact]
    public void SetLoggedStateRefusesExpiredLoggedOutErroneousAndAvatarlessReplies()
    {
        BootToTitle();
        // The user part is shared by every case, so only the session and flag fields differ
        // between the four replies.
        string user = "\"payload\":{\"token\":\"t\",\"user\":{\"id\":7,\"username\":\"x\"}}";
        foreach (string reply in new[]
        {
            "{\"session\":{\"expired\":true,\"avatar\":{\"id\":5}}," + user + "}",
            "{\"failback\":{\"logout\":true},\"session\":{\"avatar\":{\"id\":5}}," + user + "}",
            "{\"errors\":[\"No.\"],\"session\":{\"avatar\":{\"id\":5}}," + user + "}",
            "{\"session\":{\"avatar\":{\"id\":0}}," + user + "}",
        })
        {
            // Each case is refused: an expired session, a logout fallback, an errors list, or
            // avatar id 0. The reply is the assertion message, which shows which one failed.
            Assert.False(Data.SetLoggedState(JsonUtility.FromJson<LoginResponse.RootObject>(reply)), reply);
            Assert.False(SavedUser, reply);
            // A refused reply leaves no avatar selected.
            Assert.Equal(0, Data.GetAvatarId());
        }
    }

    [Fact]
    public void SetLoggedStateTakesAUserWithoutAName()
    {
        BootToTitle();
        // A guest user with id 0 and no username is accepted, because the avatar id 5 is valid.
        Assert.True(Data.SetLoggedState(JsonUtility.FromJson<LoginResponse.RootObject>("{\"session\":{\"avatar\":{\"id\":5}},\"payload\":{\"token\":\"t\",\"user\":{\"id\":0,\"guest\":true}}}")));
        // A missing username is stored as an empty string.
        Assert.Equal("", Data.Username);
        Assert.True(SavedUser);
    }
}
