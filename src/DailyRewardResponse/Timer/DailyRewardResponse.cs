/*
 * Models three related replies, each in its own namespace: Timer, Open and WatchVideo. Timer and
 * Open carry the same full Avatar tree (counters, notification settings, ad settings and energy
 * values). Because each namespace declares its own types, an avatar from one cannot be assigned to
 * the other without copying fields. The two differ only in the payload's other field: Timer has an
 * integer timer, Open a date string. WatchVideo carries a message and a reduced Avatar with just
 * the id, the two energy values and the chapter id. Each RootObject adds only payload over
 * poco.BaseRootObject.
 */
#region DailyRewardResponse.Timer
using System;
using System.Collections.Generic;


namespace DailyRewardResponse.Timer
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

	/// <summary>
	/// Ad settings per feature. Game is the only one with a step besides enable and timer.
	/// </summary>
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
		/// <summary>
		/// The referral fields, xp and the date-like fields are typed object, so callers must cast
		/// them.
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
		/// The elements are plain objects; nothing in this file gives them a shape.
		/// </summary>
		public List<object> purchases;
		public Ads ads;
		public int counterVideoReward;
	}

	[Serializable]
	public class Payload
	{

		/// <summary>
		/// An integer, where Open's payload has a string date instead.
		/// </summary>
		public int timer;
		public Avatar avatar;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}
}
#endregion
#region DailyRewardResponse.Open
namespace DailyRewardResponse.Open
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
		public List<object> purchases;
		public Ads ads;
		public int counterVideoReward;
	}

	[Serializable]
	public class Payload
	{

		/// <summary>
		/// Kept as a string, so any parsing into a date is left to the reader.
		/// </summary>
		public string date;
		public Avatar avatar;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}
}
#endregion
#region DailyRewardResponse.WatchVideo
namespace DailyRewardResponse.WatchVideo
{
	[Serializable]
	public class Payload
	{

		public string message;
		public Avatar avatar;
	}

	/// <summary>
	/// A trimmed avatar with only the ids and energy fields, not the full tree used by Timer or
	/// Open.
	/// </summary>
	[Serializable]
	public class Avatar
	{

		public int id;
		public int energy_premium;
		public int energy_daily;
		public int chapter_id;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}
}
#endregion
