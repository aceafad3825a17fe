// Stand-in for the game's server: the content it serves, read from data/*.json at start.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer;

public class Npc { public int id; public string name; public string gender; public string token; public string file; public string animation; }
public class Place { public int id; public string token; public string file; }

public class Answer { public string text; public string next; }
public class InputSpec { public string label; public string placeholder; public string key; }
public class PlanEvent { public string name; public string file; public List<string> parameters = new(); }

/// <summary>One story step as written in data/chapters.json; Chapters.cs turns it into a ChapterDataResponse plan.</summary>
public class Step
{
    public string id;
    public string place;
    public List<int> show = new();          // npc ids drawn on the scene
    public string narrative;                // one speaker per step: narrative, npc (+text), me, think, answers or input
    public int npc;
    public string text;
    public string face;
    public bool zoom;
    public string me;
    public string think;
    public List<Answer> answers;
    public InputSpec input;
    public string next;                     // default: the following step; "end" or nothing after the last = end of chapter
    public List<string> modes = new();      // "sms", "call"
    public int npc_id;                      // the phone's npc in sms/call mode
    public List<string> weather = new();    // "rain", "snow", "fire"
    public List<string> filters = new();
    public List<PlanEvent> events = new();
}

public class Chapter
{
    public int id;
    public string slug;
    public string title;
    public string description = "";
    public string group;
    public int price;
    public int parent;                      // the chapter that must be completed first (0: none)
    public string media;
    public List<Step> steps = new();
}

public class ShopCategory { public int id; public string key; public string name; public string icon; }
public class ShopItem { public int id; public int category; public string name; public int price; public bool is_sale; public bool @new; public string icon; public string image; public bool starter; }
public class BankPack { public string id; public string title; public int reward; public double price; public string currency; public int bonus; public int displayOrder; }
public class CalendarDay { public string name; public int reward; public int bonus; }

public class Content
{
    public string Dir;
    public JsonObject Settings;
    public List<Npc> Npcs;
    public List<Place> Places;
    public List<Chapter> Chapters;
    public List<ShopCategory> Bodies, Clothes;
    public List<ShopItem> Items;
    public List<BankPack> Bank;
    public string BestPack;
    public List<CalendarDay> Calendar;
    public JsonArray Faq;
    public JsonObject Promote;
    public JsonArray Games;
    public JsonObject BigConfig;

    static readonly JsonSerializerOptions Options = new() { IncludeFields = true, PropertyNameCaseInsensitive = true };

    public static Content Load(string dir)
    {
        JsonObject Read(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(dir, name + ".json"))).AsObject();
        T As<T>(JsonNode node) => node.Deserialize<T>(Options);

        var story = Read("chapters");
        var shop = Read("shop");
        var bank = Read("bank");
        var support = Read("support");
        return new Content
        {
            Dir = dir,
            Settings = Read("settings"),
            Npcs = As<List<Npc>>(story["npcs"]),
            Places = As<List<Place>>(story["places"]),
            Chapters = As<List<Chapter>>(story["chapters"]),
            Bodies = As<List<ShopCategory>>(shop["bodies"]),
            Clothes = As<List<ShopCategory>>(shop["clothes"]),
            Items = As<List<ShopItem>>(shop["items"]),
            Bank = As<List<BankPack>>(bank["packs"]),
            BestPack = (string)bank["best"],
            Calendar = As<List<CalendarDay>>(Read("settings")["calendar"]["days"]),
            Faq = support["faq"].AsArray(),
            Promote = support["promote"].AsObject(),
            Games = support["games"].AsArray(),
            BigConfig = Read("bigconfig"),
        };
    }

    public int Int(string path) => (int)Node(path);
    public double Number(string path) => (double)Node(path);

    /// <summary>A settings value by dotted path, e.g. "chests.random.timer".</summary>
    public JsonNode Node(string path)
    {
        JsonNode node = Settings;
        foreach (var part in path.Split('.')) node = node[part];
        return node;
    }

    public Chapter Chapter(int id) => Chapters.FirstOrDefault(c => c.id == id);
    public Npc Npc(int id) => Npcs.FirstOrDefault(n => n.id == id);
    public ShopItem Item(int id) => Items.FirstOrDefault(i => i.id == id);
    public ShopCategory Category(int id) => Bodies.Concat(Clothes).FirstOrDefault(c => c.id == id);
}
