/*
 * Serializable data classes give the shape of a server JSON response that carries a reward amount
 * and the player's avatar. RootObject extends poco.BaseRootObject and adds a Payload, which holds
 * the reward and an Avatar. The Avatar nests reward counters, a mobile notification setting and
 * per-feature ad settings. This Ads class is a different type from poco.Ads, despite the same
 * name.
 */
using System;
using System.Collections.Generic;

namespace AddPARewardedVideoResponse
{
    [Serializable]
    public class RewardsCounters
    {
        public int video;
        public int woobi;
    }

    [Serializable]
    public class Notification
    {
        public bool game;
    }

    [Serializable]
    public class MobileData
    {
        public Notification notification;
    }

    [Serializable]
    public class Game
    {
        public bool enable;
        public int timer;
        public int step;
    }

    [Serializable]
    public class Ranking
    {
        public bool enable;
        public int timer;
    }

    [Serializable]
    public class Chest
    {
        public bool enable;
        public int timer;
    }

    /// <summary>
    /// Groups the enable flag and timer settings for the game, ranking and chest features. Game
    /// also has a step value.
    /// </summary>
    [Serializable]
    public class Ads
    {
        public Game game;
        public Ranking ranking;
        public Chest chest;
    }

    [Serializable]
    public class Avatar
    {
        public int id;
        public int chapter_id;
        public int level;
        /// <summary>
        /// Fields typed object do not fix what kind of value they hold.
        /// </summary>
        public object xp;
        public string country;
        public int energy_daily;
        public int energy_premium;
        public int slot;
        public int rewards_points;
        public RewardsCounters rewards_counters;
        public int notifications_unread;
        public object device_id;
        public object ad_id;
        public object udid;
        public object game_center_id;
        public object token_guest;
        public object referral_code;
        public object referral_id;
        public object referral_completed;
        public MobileData mobile_data;
        public object rewarded_daily_at;
        public object rated_at;
        public string created_at;
        public string updated_at;
        public string name;
        public List<object> purchases;
        public Ads ads;
        public int counterVideoReward;
    }

    [Serializable]
    public class Payload
    {
        public int reward;
        public Avatar avatar;
    }

    /// <summary>
    /// Only the payload is added here; every other top-level response field comes from
    /// poco.BaseRootObject.
    /// </summary>
    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
