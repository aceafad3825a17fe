// Stand-in for the game's server: FAQ, contact and problem reports, the unlocked pictures, the promoted game and the studio's games.
namespace GameServer;

public static partial class Endpoints
{
    public static void MapSupport(Server s)
    {
        s.Open("GET", "faq", c => new { items = c.Content.Faq });

        // Records a contact message (contact_category_id) or a problem report (report_category_id).
        s.Auth("POST", "contact", c =>
        {
            string email = c.Field("email").Trim(), message = c.Field("message").Trim();
            if (!ValidEmail(email)) throw new Refused("Enter a valid e-mail address.");
            if (message == "") throw new Refused("The message can't be empty.");
            bool report = int.TryParse(c.Field("report_category_id"), out int reportCategory) && reportCategory > 0;
            var record = new Dictionary<string, string> { ["avatar"] = c.Avatar.Id.ToString(), ["kind"] = report ? "report" : "contact" };
            foreach (var field in c.Json) record[field.Key] = field.Value?.ToString() ?? "";
            c.State.ContactMessages.Add(record);
            return new
            {
                message = report
                    ? "Thank you, we have received your report and will look into it."
                    : "Thank you for your message, we will answer you at " + email + ".",
            };
        });

        // Every picture of the chapters' image events; those the avatar has seen in a chapter are unlocked.
        s.Auth("GET", "pictures", c => new
        {
            items = c.Content.Chapters
                .SelectMany(ch => ch.steps.SelectMany(st => st.events).Where(e => e.name == "image" && e.file != null).Select(e => (chapter: ch.id, file: e.file)))
                .DistinctBy(p => p.file)
                .Select((p, i) => new
                {
                    id = i + 1,
                    name = Path.GetFileNameWithoutExtension(p.file).Replace('_', ' '),
                    image = c.Avatar.Pictures.Contains(p.file) ? c.Asset(p.file) : "",
                    chapter_id = p.chapter,
                    unlocked = c.Avatar.Pictures.Contains(p.file),
                }).ToList(),
        });

        s.Open("GET", "promote", c => new { type = "game", item = PromoteInfo(c) });

        s.Open("GET", "games", c => new { items = c.Content.Games.Select(g => GameInfo(c, g.AsObject())).ToList() });
    }

    static object PromoteInfo(Call c) => GameInfo(c, c.Content.Promote);

    /// <summary>A game of the studio as the promotion banner and the our-games tiles read it.</summary>
    static object GameInfo(Call c, System.Text.Json.Nodes.JsonObject g) => new
    {
        name = (string)g["name"],
        button = (string)g["button"],
        url = (string)g["android"],
        logo = c.Asset((string)g["logo"]),
        asset = new { src = c.Asset((string)g["background"]), type = "image" },
        store = new { android = (string)g["android"], ios = (string)g["ios"] },
    };
}
