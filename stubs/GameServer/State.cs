// Stand-in for the game's server: the state it keeps in memory (accounts, tokens, avatars, reports).
namespace GameServer;

public class Account
{
    public int Id;
    public bool Guest;
    public string Email;
    public string Password;
    public string FacebookId;
    public string GameCenterId;   // the Play Games id the last log-in or sign-up sent
    public Avatar Avatar;
}

public class Progress
{
    public string Step;          // the step the avatar is on, null when not in the chapter
    public bool Completed;
}

public class SmsLine
{
    public string Type;          // "me" or "npc"
    public string Name;
    public string Gender;
    public string Text;
}

public class Avatar
{
    public int Id;
    public Account Account;
    public string Username = "";
    public int Renames;
    public int ChapterId;
    public int EnergyDaily;
    public int EnergyPremium;
    public int Coins;
    public DateTime EnergyDay;   // the day the daily energy was last refilled
    public bool AdInterstitial = true, AdBanner = true, AdNative = true;
    public Dictionary<int, Progress> Chapters = new();
    public Dictionary<string, string> Inputs = new();
    public HashSet<int> OwnedItems = new();
    public List<int> Bodies = new();
    public List<int> Dressup = new();
    public Dictionary<string, DateTime> ChestReadyAt = new();
    public int CalendarDay;
    public DateTime VideoDay;
    public int VideosToday;
    public Dictionary<int, List<SmsLine>> Sms = new();
    public List<string> Pictures = new();
    public HashSet<string> PurchaseTokens = new();
    public int CacheResets;
}

public class ServerState
{
    public readonly object Lock = new();
    public readonly List<Account> Accounts = new();
    public readonly Dictionary<string, Account> Tokens = new();
    public readonly List<string> ErrorReports = new();
    public readonly List<string> RecoveryMails = new();
    public readonly List<Dictionary<string, string>> ContactMessages = new();
    public readonly List<Dictionary<string, string>> IapReports = new();
    public readonly List<string> Purchases = new();
    public readonly HashSet<string> PaidTokens = new();   // the store's paid purchase tokens: only an in-process test marks one
    public TimeSpan ClockOffset = TimeSpan.Zero;   // tests move the clock forward to run timers out
    public int FailingRequests;                     // tests make the next requests fail with a server error
    private int nextId = 1000;
    private int nextPurchaseId = 1;

    public DateTime Now => DateTime.UtcNow + ClockOffset;

    public int NewId() => ++nextId;
    public int NewPurchaseId() => nextPurchaseId++;

    public string NewToken(Account account)
    {
        string token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        Tokens[token] = account;
        return token;
    }

    public void DropTokens(Account account)
    {
        foreach (var key in Tokens.Where(t => t.Value == account).Select(t => t.Key).ToList())
            Tokens.Remove(key);
    }

    public Account FindByEmail(string email) =>
        Accounts.FirstOrDefault(a => a.Email != null && string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

    public Account FindByFacebook(string facebookId) =>
        Accounts.FirstOrDefault(a => a.FacebookId != null && a.FacebookId == facebookId);
}
