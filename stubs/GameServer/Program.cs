// Stand-in for the game's server: the host, the reply envelope and the token check.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer;

/// <summary>A refusal: the reply carries the text in "errors".</summary>
public class Refused : Exception
{
    public Refused(string message) : base(message) { }
}

/// <summary>One request as a handler sees it.</summary>
public class Call
{
    public HttpContext Http;
    public ServerState State;
    public Content Content;
    public Account Account;      // null when the request has no known token
    public string Body = "";

    public Avatar Avatar => Account?.Avatar;
    public DateTime Now => State.Now;
    public string BaseUrl => Http.Request.Scheme + "://" + Http.Request.Host + "/";
    public string Asset(string file) => string.IsNullOrEmpty(file) ? "" : BaseUrl + "assets/" + file;

    public string Query(string name) => Http.Request.Query[name].ToString();
    public bool QueryFlag(string name) => Query(name) == "1" || Query(name).Equals("true", StringComparison.OrdinalIgnoreCase);
    public int RouteInt(string name) => int.TryParse(Http.Request.RouteValues[name]?.ToString(), out int v) ? v : 0;
    public string Route(string name) => Http.Request.RouteValues[name]?.ToString() ?? "";

    public JsonObject Json
    {
        get
        {
            try { return string.IsNullOrWhiteSpace(Body) ? new JsonObject() : JsonNode.Parse(Body) as JsonObject ?? new JsonObject(); }
            catch (JsonException) { return new JsonObject(); }
        }
    }

    public string Field(string name) => Json[name] is JsonValue v && v.TryGetValue(out string s) ? s : (Json[name]?.ToString() ?? "");

    /// <summary>The avatar in the URL must be the caller's own.</summary>
    public void CheckAvatarId()
    {
        if (RouteInt("avatarId") != Avatar.Id)
            throw new Refused("This avatar is not yours.");
    }
}

public class Server
{
    public ServerState State = new();
    public Content Content;
    public WebApplication App;

    static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null };

    public static Server Create(string[] args, string dataDir = null)
    {
        var server = new Server();
        server.Content = Content.Load(dataDir ?? Path.Combine(AppContext.BaseDirectory, "data"));
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        server.App = builder.Build();
        server.Map();
        return server;
    }

    public static void Main(string[] args) => Create(args).App.Run();

    void Map()
    {
        App.MapGet("/assets/{file}", (string file) =>
        {
            string path = Path.Combine(Content.Dir, "assets", Path.GetFileName(file));
            if (!File.Exists(path)) return Results.NotFound();
            string type = Path.GetExtension(path) switch { ".png" => "image/png", ".mp3" => "audio/mpeg", _ => "application/octet-stream" };
            return Results.File(File.ReadAllBytes(path), type);
        });

        Endpoints.MapAccounts(this);
        Endpoints.MapChapters(this);
        Endpoints.MapShop(this);
        Endpoints.MapRewards(this);
        Endpoints.MapSupport(this);
    }

    /// <summary>An endpoint that needs a known token (else failback.logout).</summary>
    public void Auth(string method, string path, Func<Call, object> handler) => Add(method, path, handler, true);

    /// <summary>An endpoint the game calls without a token.</summary>
    public void Open(string method, string path, Func<Call, object> handler) => Add(method, path, handler, false);

    void Add(string method, string path, Func<Call, object> handler, bool needsToken)
    {
        App.MapMethods("/api/" + path, new[] { method }, async (HttpContext http) =>
        {
            string body = await new StreamReader(http.Request.Body).ReadToEndAsync();
            lock (State.Lock)
            {
                if (State.FailingRequests > 0 && path != "errors")
                {
                    State.FailingRequests--;
                    return Results.StatusCode(500);
                }
                var call = new Call { Http = http, State = State, Content = Content, Body = body, Account = FindAccount(http) };
                if (needsToken && call.Avatar == null)
                    return Reply(call, null, new List<string> { "You are not logged in." }, logout: true);

                if (call.Avatar != null)
                    Endpoints.RefillDailyEnergy(call);

                try
                {
                    object payload = handler(call);
                    return Reply(call, payload, new List<string>());
                }
                catch (Refused refused)
                {
                    return Reply(call, null, new List<string> { refused.Message });
                }
            }
        });
    }

    Account FindAccount(HttpContext http)
    {
        string header = http.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
        State.Tokens.TryGetValue(header.Substring(7).Trim(), out Account account);
        return account;
    }

    /// <summary>The envelope every reply carries (poco.BaseRootObject) around the payload.</summary>
    IResult Reply(Call call, object payload, List<string> errors, bool logout = false)
    {
        Avatar av = call.Avatar;
        var reply = new Dictionary<string, object>
        {
            ["status"] = errors.Count == 0 ? "success" : "error",
            ["errors"] = errors,
            ["failback"] = new { logout },
            ["session"] = new
            {
                expired = false,
                avatar = av == null ? null : new
                {
                    id = av.Id,
                    chapter_id = av.ChapterId,
                    energy_daily = av.EnergyDaily,
                    energy_premium = av.EnergyPremium,
                    coins = av.Coins,
                    name = av.Username,
                },
                ads = av == null ? null : new { intertistial = av.AdInterstitial, banner = av.AdBanner, native = av.AdNative },
            },
            ["payload"] = payload,
        };
        return Results.Text(JsonSerializer.Serialize(reply, Json), "application/json");
    }
}
