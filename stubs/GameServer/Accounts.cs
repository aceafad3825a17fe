// Stand-in for the game's server: accounts (guest, e-mail, Facebook), log-in, sign-up, names, log-out, deletion.
namespace GameServer;

public static partial class Endpoints
{
    public static void MapAccounts(Server s)
    {
        s.Open("GET", "config", c => c.Content.BigConfig);

        s.Open("POST", "errors", c =>
        {
            c.State.ErrorReports.Add(c.Body);
            return new { message = "Report recorded." };
        });

        s.Open("POST", "auth/guest", c =>
        {
            var account = NewAccount(c, guest: true, username: "");
            return LoggedIn(c, account);
        });

        // PUT logs in with e-mail and password.
        s.Open("PUT", "auth/email", c =>
        {
            string email = c.Field("email").Trim(), password = c.Field("password");
            if (email == "" || password == "") throw new Refused("E-mail and password are required.");
            var account = c.State.FindByEmail(email) ?? throw new Refused("No account uses this e-mail.");
            if (account.Password != password) throw new Refused("Wrong password.");
            account.Avatar ??= NewAvatar(c, account, "");
            return LoggedIn(c, account);
        });

        // POST signs up; a guest's game becomes the new account's unless new_avatar=1.
        s.Open("POST", "auth/email", c =>
        {
            string email = c.Field("email").Trim(), password = c.Field("password"), username = c.Field("username").Trim();
            if (email == "" || password == "") throw new Refused("E-mail and password are required.");
            if (!ValidEmail(email)) throw new Refused("Enter a valid e-mail address.");
            if (password.Length < 4) throw new Refused("The password must have at least 4 characters.");
            if (c.State.FindByEmail(email) != null) throw new Refused("This e-mail is already registered.");
            if (username == "") username = email.Split('@')[0];

            Account account = c.Account;
            if (account != null && account.Guest && !c.QueryFlag("new_avatar"))
            {
                account.Guest = false;
                account.Avatar.Username = username;
            }
            else
            {
                account = NewAccount(c, guest: false, username: username);
            }
            account.Email = email;
            account.Password = password;
            return LoggedIn(c, account);
        });

        // PUT logs in with Facebook: the account with this Facebook id, or with its e-mail, or a new one.
        s.Open("PUT", "auth/facebook", c =>
        {
            string facebookId = c.Field("facebook_id").Trim(), email = c.Field("email").Trim();
            if (facebookId == "") throw new Refused("Facebook log-in failed.");
            var account = c.State.FindByFacebook(facebookId) ?? (email != "" ? c.State.FindByEmail(email) : null);
            if (account == null)
            {
                account = NewAccount(c, guest: false, username: c.Field("username").Trim());
                account.Email = email == "" ? null : email;
            }
            account.FacebookId = facebookId;
            account.Avatar ??= NewAvatar(c, account, c.Field("username").Trim());
            return LoggedIn(c, account);
        });

        // POST signs up with Facebook; a guest's game becomes the account's unless new_avatar=1.
        s.Open("POST", "auth/facebook", c =>
        {
            string facebookId = c.Field("facebook_id").Trim(), email = c.Field("email").Trim(), username = c.Field("username").Trim();
            if (facebookId == "") throw new Refused("Facebook sign-up failed.");
            var account = c.State.FindByFacebook(facebookId);
            if (account == null)
            {
                if (c.Account != null && c.Account.Guest && !c.QueryFlag("new_avatar"))
                {
                    account = c.Account;
                    account.Guest = false;
                    if (username != "") account.Avatar.Username = username;
                }
                else
                {
                    account = NewAccount(c, guest: false, username: username);
                }
                account.FacebookId = facebookId;
                if (email != "" && c.State.FindByEmail(email) == null) account.Email = email;
            }
            account.Avatar ??= NewAvatar(c, account, username);
            return LoggedIn(c, account);
        });

        s.Open("POST", "auth/recover", c =>
        {
            string email = c.Field("email").Trim();
            if (email == "") throw new Refused("E-mail is required.");
            var account = c.State.FindByEmail(email) ?? throw new Refused("No account uses this e-mail.");
            c.State.RecoveryMails.Add(account.Email);
            return new { message = "We have sent you an e-mail to reset your password." };
        });

        s.Auth("DELETE", "auth/logout", c =>
        {
            c.State.Tokens.Remove(c.Http.Request.Headers.Authorization.ToString().Substring(7).Trim());
            return new { message = "Logged out." };
        });

        // This game only: the avatar goes, the account can log in again and starts anew.
        s.Auth("DELETE", "account/game", c =>
        {
            var account = c.Account;
            c.State.DropTokens(account);
            if (account.Guest) c.State.Accounts.Remove(account);
            account.Avatar = null;
            return new { message = "Your game has been deleted." };
        });

        // All games: the account goes and can no longer log in.
        s.Auth("DELETE", "account", c =>
        {
            c.State.DropTokens(c.Account);
            c.State.Accounts.Remove(c.Account);
            return new { message = "Your account has been deleted." };
        });

        s.Auth("GET", "avatars/{avatarId}/username", c =>
        {
            c.CheckAvatarId();
            return new { username = c.Avatar.Username, price = RenamePrice(c) };
        });

        s.Auth("PUT", "avatars/{avatarId}/username", c =>
        {
            c.CheckAvatarId();
            string username = c.Field("username").Trim();
            if (username == "") throw new Refused("The name can't be empty.");
            if (username.Length > c.Content.Int("username_max_length")) throw new Refused("The name is too long.");
            if (!Spend(c.Avatar, RenamePrice(c))) throw new Refused("Not enough energy to change the name.");
            c.Avatar.Username = username;
            c.Avatar.Renames++;
            return new { username, price = RenamePrice(c) };
        });

        s.Auth("DELETE", "avatars/current/cache", c =>
        {
            c.Avatar.CacheResets++;
            return new { message = "Cache cleared." };
        });
    }

    static bool ValidEmail(string email)
    {
        int at = email.IndexOf('@');
        return at > 0 && email.IndexOf('.', at) > at + 1 && !email.EndsWith(".") && !email.Contains(' ');
    }

    static int RenamePrice(Call c) => c.Avatar.Renames == 0 ? 0 : c.Content.Int("rename_price");

    static Account NewAccount(Call c, bool guest, string username)
    {
        var account = new Account { Id = c.State.NewId(), Guest = guest };
        account.Avatar = NewAvatar(c, account, username);
        c.State.Accounts.Add(account);
        return account;
    }

    static Avatar NewAvatar(Call c, Account account, string username)
    {
        var av = new Avatar
        {
            Id = c.State.NewId(),
            Account = account,
            Username = username ?? "",
            EnergyDaily = c.Content.Int("energy.daily_max"),
            EnergyPremium = c.Content.Int("energy.premium_start"),
            Coins = c.Content.Int("coins_start"),
            EnergyDay = c.Now.Date,
        };
        foreach (var item in c.Content.Items.Where(i => i.starter))
        {
            av.OwnedItems.Add(item.id);
            var worn = c.Content.Bodies.Any(b => b.id == item.category) ? av.Bodies : av.Dressup;
            if (!worn.Any(id => c.Content.Item(id).category == item.category)) worn.Add(item.id);
        }
        return av;
    }

    /// <summary>The log-in reply: a new token, the user, and (through the envelope) the avatar.</summary>
    static object LoggedIn(Call c, Account account)
    {
        c.Account = account;
        if (c.Field("gameCenterId") != "") account.GameCenterId = c.Field("gameCenterId");
        return new
        {
            token = c.State.NewToken(account),
            user = new
            {
                id = account.Guest ? 0 : account.Id,   // the game takes user id 0 for a guest (MyAccountScreen)
                guest = account.Guest,
                state = account.Guest ? 0 : 1,
                username = account.Avatar.Username,
                email = account.Email ?? "",
            },
        };
    }

    /// <summary>The daily energy is filled up to its maximum once a day.</summary>
    public static void RefillDailyEnergy(Call c)
    {
        var av = c.Avatar;
        if (av.EnergyDay < c.Now.Date)
        {
            av.EnergyDaily = Math.Max(av.EnergyDaily, c.Content.Int("energy.daily_max"));
            av.EnergyDay = c.Now.Date;
        }
    }

    /// <summary>Takes the amount from the daily energy first, then the premium; false when both together are short.</summary>
    public static bool Spend(Avatar av, int amount)
    {
        if (amount <= 0) return true;
        if (av.EnergyDaily + av.EnergyPremium < amount) return false;
        int fromDaily = Math.Min(av.EnergyDaily, amount);
        av.EnergyDaily -= fromDaily;
        av.EnergyPremium -= amount - fromDaily;
        return true;
    }
}
