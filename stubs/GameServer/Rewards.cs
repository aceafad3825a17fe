// Stand-in for the game's server: free rewards (random chest, calendar / daily reward, coins chest, rewarded videos), each chest on its own timer per avatar.
namespace GameServer;

public static partial class Endpoints
{
    public static void MapRewards(Server s)
    {
        s.Auth("GET", "chests/random", c => new { timer = Timer(c, "random") });

        s.Auth("GET", "chests/random/open", c =>
        {
            Ready(c, "random", "The chest is not ready yet.");
            var rnd = Random.Shared;
            int count = rnd.Next(c.Content.Int("chests.random.items_min"), c.Content.Int("chests.random.items_max") + 1);
            var items = new List<object>();
            for (int i = 0; i < count; i++)
            {
                int value = rnd.Next(c.Content.Int("chests.random.value_min"), c.Content.Int("chests.random.value_max") + 1);
                bool premium = rnd.Next(2) == 0;
                if (premium) c.Avatar.EnergyPremium += value; else c.Avatar.EnergyDaily += value;
                items.Add(new
                {
                    asset = c.Asset((string)c.Content.Node(premium ? "chests.random.icon_premium" : "chests.random.icon_daily")),
                    value,
                    type = "energy",
                    energyType = premium ? "premium" : "daily",
                });
            }
            Restart(c, "random");
            return new { items };
        });

        // The daily reward is the calendar's day: one claim per calendar timer.
        s.Auth("GET", "chests/daily", c => new { timer = Timer(c, "calendar") });

        s.Auth("GET", "avatars/{avatarId}/daily/open", c =>
        {
            c.CheckAvatarId();
            Ready(c, "calendar", "Today's reward has already been claimed.");
            var day = c.Content.Calendar[c.Avatar.CalendarDay % c.Content.Calendar.Count];
            int energy = day.reward + day.bonus + (c.QueryFlag("video") ? c.Content.Int("chests.calendar.reward_video") : 0);
            c.Avatar.EnergyPremium += energy;
            c.Avatar.CalendarDay++;
            Restart(c, "calendar");
            return new { energy, date = c.Now.ToString("yyyy-MM-dd") };
        });

        s.Auth("GET", "avatars/{avatarId}/calendar", c =>
        {
            c.CheckAvatarId();
            var days = c.Content.Calendar;
            int timer = Timer(c, "calendar");
            bool claimedToday = timer > 0;
            // Days claimed in the current week; the day just claimed stays "current" until the timer runs out.
            int claimed = claimedToday ? (c.Avatar.CalendarDay - 1) % days.Count + 1 : c.Avatar.CalendarDay % days.Count;
            int current = claimedToday ? claimed - 1 : claimed;
            object Day(int i, bool completed) => new { days = i + 1, name = days[i].name, reward = days[i].reward, bonus = days[i].bonus, completed };
            return new
            {
                current = Day(current, claimedToday),
                calendar = days.Select((d, i) => Day(i, i < claimed)).ToList(),
                rewardVideo = c.Content.Int("chests.calendar.reward_video"),
                timer,
            };
        });

        s.Auth("GET", "avatars/{avatarId}/coins-chest", c =>
        {
            c.CheckAvatarId();
            return new { timer = Timer(c, "coins") };
        });

        s.Auth("PUT", "avatars/{avatarId}/coins-chest", c =>
        {
            c.CheckAvatarId();
            Ready(c, "coins", "The coins chest is not ready yet.");
            int reward = Random.Shared.Next(c.Content.Int("chests.coins.min"), c.Content.Int("chests.coins.max") + 1);
            c.Avatar.Coins += reward;
            Restart(c, "coins");
            return new { reward, timer = Timer(c, "coins"), coins = c.Avatar.Coins };
        });

        // A watched rewarded video gives energy, up to a number of videos a day.
        s.Auth("GET", "rewards/video", c =>
        {
            var av = c.Avatar;
            if (av.VideoDay != c.Now.Date) { av.VideoDay = c.Now.Date; av.VideosToday = 0; }
            if (av.VideosToday >= c.Content.Int("video.daily_limit")) throw new Refused("No more video rewards today.");
            av.VideosToday++;
            int reward = c.Content.Int("video.reward");
            av.EnergyPremium += reward;
            return new { reward };
        });
    }

    /// <summary>Seconds left before the chest opens (0: it can be opened).</summary>
    static int Timer(Call c, string chest) =>
        c.Avatar.ChestReadyAt.TryGetValue(chest, out var at) ? Math.Max(0, (int)Math.Ceiling((at - c.Now).TotalSeconds)) : 0;

    static void Ready(Call c, string chest, string refusal)
    {
        if (Timer(c, chest) > 0) throw new Refused(refusal);
    }

    static void Restart(Call c, string chest) =>
        c.Avatar.ChestReadyAt[chest] = c.Now.AddSeconds(c.Content.Int("chests." + chest + ".timer"));
}
