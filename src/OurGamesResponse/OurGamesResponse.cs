using System;
using System.Collections.Generic;

namespace OurGamesResponse
{
	[Serializable]
	public class Store
	{
		public string android;
		public string ios;
	}

	[Serializable]
	public class Asset
	{
		/// <summary>
		/// Background image URL of the tile.
		/// </summary>
		public string src;
		public string type;
	}

	/// <summary>
	/// One of the studio's other games, shaped like ChaptersGroupResponse.Item.
	/// </summary>
	[Serializable]
	public class Items
	{
		public string name;
		public string logo;
		public string button;
		public string url;
		public Asset asset;
		public Store store;
	}

	[Serializable]
	public class Payload
	{
		public List<Items> items;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{
		public Payload payload;
	}
}
