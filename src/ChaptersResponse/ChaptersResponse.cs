/*
 * Models a flat chapter list reply. RootObject holds Payload, which carries a counters integer and
 * a list of chapter Items, each with prices, lock flags and progress flags.
 */
using System;
using System.Collections.Generic;

namespace ChaptersResponse
{
	[Serializable]
	public class Prices
	{

		public int restart;
		/// <summary>
		/// The @ prefix lets the keyword default serve as the field name.
		/// </summary>
		public int @default;
	}

	[Serializable]
	public class Locked
	{

		public bool price;
		public bool parent;
	}

	[Serializable]
	public class Item
	{

		public int id;
		public int? chapter_parent_id;
		public int? chapter_group_id;
		public string title;
		public string slug;
		public string description;
		public string media;
		/// <summary>
		/// Fields typed object hold whatever the reply put there, so callers must cast them before
		/// use.
		/// </summary>
		public object data;
		public int ordering;
		public int state;
		public object free_until_at;
		public object opened_at;
		public object closed_at;
		public string created_at;
		public string updated_at;
		public Prices prices;
		public bool can_continue;
		public bool can_restart;
		public bool completed;
		public bool failed;
		public bool show_history;
		public bool show_options;
		public Locked locked;
	}

	[Serializable]
	public class Payload
	{

		public int counters;
		public List<Item> items;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}
}
