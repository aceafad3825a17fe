using System;

namespace PromoteWelsanoGames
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
		public string src;
		public string type;
	}

	/// <summary>
	/// The promoted game, shaped like ChaptersGroupResponse.Promote.item.
	/// </summary>
	[Serializable]
	public class Item
	{
		public string name;
		public string logo;
		public string button;
		public Asset asset;
		public Store store;
	}

	[Serializable]
	public class Payload
	{
		public Item item;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{
		public Payload payload;
	}
}
