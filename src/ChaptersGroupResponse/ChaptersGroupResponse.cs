/*
 * Models a reply that lists chapters grouped under a group id and name, plus one separate chapter
 * and a promotion. RootObject holds Payload, and Payload.items is a list of Items, each holding
 * its own list of Chapter records. Chapter has the same fields as ChaptersResponse.Item but is a
 * separate type, so values cannot pass between the two without copying.
 */
using System;
using System.Collections.Generic;

namespace ChaptersGroupResponse
{
	[Serializable]
	public class Prices 
	{
		public int restart;
		/// <summary>
		/// Verbatim identifier, because default is a C# keyword; the field is still named default.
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
	public class Chapter 
	{
		public int id;
		public int? chapter_parent_id;
		public int? chapter_group_id;
		public string title;
		public string slug;
		public string description;
		public string media;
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
	public class Store 
	{
		public string android;
		public string ios;
	}

	[Serializable]
	public class Asset 
	{
		public string src;
		public string type;
	}

	[Serializable]
	public class Item 
	{
		public string name;
		public string logo;
		public string button;
		public string url;
		public Asset asset;
		public Store store;
	}
		
	[Serializable]
	public class Promote 
	{
		public string type;
		public Item item;
	}

	[Serializable]
	public class Items 
	{
		public string groupId;
		public string groupName;
		public List<Chapter> items;
	}

	[Serializable]
	public class Payload 
	{
		public Chapter chapter;
		public List<Items> items;
		public Promote promote;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}
}
