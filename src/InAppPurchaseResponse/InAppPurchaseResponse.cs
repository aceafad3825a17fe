/*
 * Models avatar data and a purchase record for in-app purchase replies. Avatar repeats the full
 * avatar tree found in the other namespaces as separate types, so converting between them means
 * copying fields. Purchase describes one bought product: identifiers, a category, a price with its
 * currency string, and reward and quantity integers.
 */
#region Avatar 
using System;
using System.Collections.Generic;
using UnityEngine;


namespace InAppPurchaseResponse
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
        public string device_id;
        public string ad_id;
        public string udid;
        public object referral_code;
        public object referral_completed;
        public object referral_id;
        public int chapter_id;
        public string country;
        public int energy_daily;
        public int energy_premium;
        public int slot;
        public int rewards_points;
        public RewardsCounters rewards_counters;
        public int level;
        public object xp;
        public int notifications_unread;
        public MobileData mobile_data;
        public object rewarded_daily_at;
        public object rated_at;
        public string created_at;
        public string updated_at;
        public string name;
        /// <summary>
        /// Still a list of plain objects, not of Purchase, so entries must be cast or re-parsed to
        /// reach Purchase fields.
        /// </summary>
        public List<object> purchases;
        public Ads ads;
        public int counterVideoReward;
    }

    [Serializable]
    public class Purchase
    {

        /// <summary>
        /// A string here, unlike the integer id on Avatar.
        /// </summary>
        public string id;
        public string name;
        public string sku;
        public string category;
        /// <summary>
        /// A double, so prices are binary floating point and small rounding differences can appear
        /// when they are summed.
        /// </summary>
        public double price;
        public string currency;
        public int reward;
        public int quantity;
    }
}
#endregion
