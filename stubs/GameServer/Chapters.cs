// Stand-in for the game's server: the chapter list, chapter play step by step, chapter assets and SMS history.
using System.Text.Json.Nodes;

namespace GameServer;

public static partial class Endpoints
{
    public static void MapChapters(Server s)
    {
        s.Auth("GET", "chapters", c => new
        {
            chapter = c.Content.Chapter(c.Avatar.ChapterId) is Chapter current ? ChapterInfo(c, current) : null,
            items = c.Content.Chapters.GroupBy(ch => ch.group).Select(g => new
            {
                groupId = g.Key,
                groupName = g.Key,
                items = g.Select(ch => ChapterInfo(c, ch)).ToList(),
            }).ToList(),
            promote = new { type = "game", item = PromoteInfo(c) },
        });

        // Starts the chapter, or goes on where the avatar is in it. A fresh start costs the chapter's energy.
        s.Auth("PUT", "chapters/{id}/start", c =>
        {
            var chapter = OpenChapter(c);
            var progress = ProgressOf(c.Avatar, chapter.id);
            if (progress.Step == null)
            {
                if (!Spend(c.Avatar, chapter.price))
                    return new { plan = EmptyPlan(), events = new { bank = "consumable" } };
                progress.Step = chapter.steps[0].id;
            }
            c.Avatar.ChapterId = chapter.id;
            return StepPayload(c, chapter, FindStep(chapter, progress.Step));
        });

        // Puts the avatar back before the chapter's first step; the next start charges it again.
        s.Auth("PUT", "chapters/{id}/restart", c =>
        {
            var chapter = OpenChapter(c);
            ProgressOf(c.Avatar, chapter.id).Step = null;
            c.Avatar.ChapterId = chapter.id;
            return new { plan = EmptyPlan() };
        });

        // Moves on from the current step by the answer (1-based) or the typed text, and returns the next step.
        s.Auth("PUT", "chapters/current/answer/{answer}", c =>
        {
            var chapter = c.Content.Chapter(c.Avatar.ChapterId) ?? throw new Refused("No chapter is being played.");
            var progress = ProgressOf(c.Avatar, chapter.id);
            if (progress.Step == null) throw new Refused("This chapter has not been started.");
            var step = FindStep(chapter, progress.Step);
            int answer = c.RouteInt("answer");

            string next = step.next ?? Following(chapter, step);
            string said = null;
            if (step.answers != null && step.answers.Count > 0)
            {
                if (answer < 1 || answer > step.answers.Count) throw new Refused("This answer does not exist.");
                said = step.answers[answer - 1].text;
                next = step.answers[answer - 1].next ?? Following(chapter, step);
            }
            else if (step.input != null)
            {
                string typed = (c.Json["inputs"]?["1"] as JsonValue)?.ToString().Trim() ?? "";
                if (typed == "") throw new Refused("Please type an answer.");
                c.Avatar.Inputs[step.input.key ?? step.id] = typed;
                said = typed;
            }
            KeepSms(c, step, said);

            if (next == null || next == "end")
            {
                progress.Step = null;
                progress.Completed = true;
                var following = c.Content.Chapters.SkipWhile(ch => ch != chapter).Skip(1).FirstOrDefault();
                return new
                {
                    plan = EmptyPlan(),
                    events = new { chapter = new { state = "completed", next = following == null ? null : ChapterInfo(c, following) } },
                };
            }
            progress.Step = next;
            return StepPayload(c, chapter, FindStep(chapter, next));
        });

        // The images of the current chapter's characters and places.
        s.Auth("GET", "chapters/current/assets", c =>
        {
            var chapter = c.Content.Chapter(c.Avatar.ChapterId) ?? throw new Refused("No chapter is being played.");
            var npcIds = chapter.steps.SelectMany(st => st.show.Append(st.npc)).Where(id => id != 0).Distinct();
            var places = chapter.steps.Select(st => st.place).Where(p => p != null).Distinct();
            return new
            {
                npcs = npcIds.Select(id => c.Content.Npc(id)).Where(n => n != null)
                    .Select(n => new { id = n.id, items = new[] { new { token = n.token, url = c.Asset(n.file) } } }).ToList(),
                places = c.Content.Places.Where(p => places.Contains(p.token))
                    .Select(p => new { id = p.id, items = new[] { new { token = p.token, url = c.Asset(p.file) } } }).ToList(),
            };
        });

        s.Auth("GET", "sms/{npcId}", c =>
        {
            c.Avatar.Sms.TryGetValue(c.RouteInt("npcId"), out var lines);
            return new
            {
                items = (lines ?? new List<SmsLine>()).Select(l => new
                {
                    type = l.Type, name = l.Name, gender = l.Gender, npc_id = c.RouteInt("npcId"),
                    texts = new[] { new { text = l.Text } },
                }).ToList(),
            };
        });
    }

    static Chapter OpenChapter(Call c)
    {
        var chapter = c.Content.Chapter(c.RouteInt("id")) ?? throw new Refused("This chapter does not exist.");
        if (IsLocked(c, chapter)) throw new Refused("This chapter is locked.");
        return chapter;
    }

    static Progress ProgressOf(Avatar av, int chapterId)
    {
        if (!av.Chapters.TryGetValue(chapterId, out var progress))
            av.Chapters[chapterId] = progress = new Progress();
        return progress;
    }

    static bool IsLocked(Call c, Chapter chapter) =>
        chapter.parent != 0 && !(c.Avatar.Chapters.TryGetValue(chapter.parent, out var p) && p.Completed);

    static Step FindStep(Chapter chapter, string id) =>
        chapter.steps.FirstOrDefault(st => st.id == id) ?? throw new Refused("The chapter has no step " + id + ".");

    static string Following(Chapter chapter, Step step) =>
        chapter.steps.SkipWhile(st => st != step).Skip(1).FirstOrDefault()?.id;

    static object ChapterInfo(Call c, Chapter ch)
    {
        c.Avatar.Chapters.TryGetValue(ch.id, out var progress);
        bool inProgress = progress?.Step != null, completed = progress?.Completed == true;
        return new
        {
            id = ch.id,
            chapter_parent_id = ch.parent == 0 ? (int?)null : ch.parent,
            title = ch.title,
            slug = ch.slug,
            description = ch.description,
            media = c.Asset(ch.media),
            ordering = c.Content.Chapters.IndexOf(ch) + 1,
            state = 1,
            prices = new { restart = 0, @default = ch.price },
            can_continue = inProgress,
            can_restart = inProgress || completed,
            completed,
            unlocked = !IsLocked(c, ch),
            failed = false,
            show_history = false,
            show_options = false,
            locked = new { price = false, parent = IsLocked(c, ch) },
        };
    }

    static object EmptyPlan() => new
    {
        modes = new string[0], elements = new object[0], filters = new string[0],
        events = new object[0], functions = new object[0], npc_id = 0,
    };

    /// <summary>A step in the ChapterDataResponse shape that GameV3SceneParser reads.</summary>
    static object StepPayload(Call c, Chapter chapter, Step step)
    {
        var elements = new List<object>();
        bool animated = c.QueryFlag("animated");

        object NpcElement(Npc n, bool speaker) => new
        {
            name = n.name,
            name_alias = n.name,
            npc_id = n.id,
            type = "npc",
            speaker,
            gender = n.gender,
            zoom = speaker && step.zoom,
            face = speaker ? step.face ?? "" : "",
            media = new { token = n.token, image = c.Asset(n.file) },
            animation = animated && n.animation != null ? new { name = n.animation } : null,
            texts = speaker ? Texts(Fill(c, step.text)) : new Dictionary<string, object>(),
        };

        foreach (int id in step.show.Where(id => id != step.npc))
            if (c.Content.Npc(id) is Npc shown) elements.Add(NpcElement(shown, false));

        string me = string.IsNullOrEmpty(c.Avatar.Username) ? "Me" : c.Avatar.Username;
        var filters = new List<string>(step.filters);
        if (step.npc != 0 && c.Content.Npc(step.npc) is Npc speaking)
            elements.Add(NpcElement(speaking, true));
        else if (step.narrative != null)
            elements.Add(new { name = "", type = "narrative", speaker = true, texts = Texts(Fill(c, step.narrative)) });
        else if (step.me != null || step.think != null)
        {
            if (step.think != null && !filters.Contains("thoughts")) filters.Add("thoughts");
            elements.Add(new { name = me, name_alias = me, type = "me", speaker = true, texts = Texts(Fill(c, step.me ?? step.think)) });
        }
        else if (step.answers != null)
            elements.Add(new { name = me, name_alias = me, type = "me", speaker = true, texts = Texts(step.answers.Select(a => Fill(c, a.text)).ToArray()) });
        else if (step.input != null)
            elements.Add(new
            {
                name = me, name_alias = me, type = "me", speaker = true, texts = new Dictionary<string, object>(),
                inputs = new { a1 = new { label = step.input.label, placeholder = step.input.placeholder, index = 1 } },
            });

        foreach (var e in step.events.Where(e => e.name == "image" && e.file != null))
            if (!c.Avatar.Pictures.Contains(e.file)) c.Avatar.Pictures.Add(e.file);

        return new
        {
            plan = new
            {
                id = chapter.id + "-" + step.id,
                first = step == chapter.steps[0],
                modes = step.modes,
                npc_id = step.npc_id,
                filters,
                functions = step.weather.Count > 0 ? new[] { new { method = "weather", parameters = step.weather } } : new object[0],
                events = step.events.Select(e => new { name = e.name, type = e.name, file = e.file == null ? null : c.Asset(e.file), parameters = e.parameters }).ToList(),
                elements,
            },
            place = c.Content.Places.FirstOrDefault(p => p.token == step.place) is Place place
                ? new { id = place.id, token = place.token, image = c.Asset(place.file) } : null,
            events = new { },
        };
    }

    /// <summary>texts.a1..aN with value = the answer's number.</summary>
    static Dictionary<string, object> Texts(params string[] lines)
    {
        var texts = new Dictionary<string, object>();
        for (int i = 0; i < lines.Length; i++) texts["a" + (i + 1)] = new { text = lines[i], value = i + 1 };
        return texts;
    }

    /// <summary>Puts the player's name and typed answers ({username}, {key}) into a text.</summary>
    static string Fill(Call c, string text)
    {
        if (text == null) return null;
        text = text.Replace("{username}", string.IsNullOrEmpty(c.Avatar.Username) ? "Me" : c.Avatar.Username);
        foreach (var input in c.Avatar.Inputs) text = text.Replace("{" + input.Key + "}", input.Value);
        return text;
    }

    /// <summary>An SMS step's lines go into the avatar's history with the phone's npc once answered.</summary>
    static void KeepSms(Call c, Step step, string said)
    {
        if (!step.modes.Contains("sms") || step.npc_id == 0) return;
        if (!c.Avatar.Sms.TryGetValue(step.npc_id, out var lines)) c.Avatar.Sms[step.npc_id] = lines = new List<SmsLine>();
        string me = string.IsNullOrEmpty(c.Avatar.Username) ? "Me" : c.Avatar.Username;
        if (step.npc != 0 && c.Content.Npc(step.npc) is Npc n)
            lines.Add(new SmsLine { Type = "npc", Name = n.name, Gender = n.gender, Text = Fill(c, step.text) });
        else if (step.me != null)
            lines.Add(new SmsLine { Type = "me", Name = me, Gender = "", Text = Fill(c, step.me) });
        if (said != null)
            lines.Add(new SmsLine { Type = "me", Name = me, Gender = "", Text = said });
    }
}
