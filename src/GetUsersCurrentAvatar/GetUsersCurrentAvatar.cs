/*
 * Models a reply whose Payload is itself the avatar record, with the same fields as the Avatar
 * types elsewhere instead of nesting one. No class here carries [Serializable].
 */
using System.Collections.Generic;

namespace GetUsersCurrentAvatar
{
	public class RewardsCounters
	{

		public int video;
		public int woobi;
	}

	public class Notification
	{

		public bool game;
	}

	public class MobileData
	{

		public Notification notification;
	}

	public class Game
	{

		public bool enable;
		public int timer;
		public int step;
	}

	public class Ranking
	{

		public bool enable;
		public int timer;
	}

	public class Chest
	{

		public bool enable;
		public int timer;
	}

	public class Ads
	{

		public Game game;
		public Ranking ranking;
		public Chest chest;
	}

	public class Payload
	{

		public int id;
		public string device_id;
		public string ad_id;
		public string udid;
		/// <summary>
		/// Typed object, so callers must cast it before use.
		/// </summary>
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
		/// A list of plain objects, so the reader must check any shape itself.
		/// </summary>
		public List<object> purchases;
		public Ads ads;
		public int counterVideoReward;
	}

	public class RootObject : poco.BaseRootObject
	{
		public Payload payload;
	}
}
