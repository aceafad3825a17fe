using System;
using System.Collections.Generic;

namespace OurGamesResponse
{
	/// <summary>
	/// One of the studio's other games, shaped like ChaptersGroupResponse.Item.
	/// </summary>
	[Serializable]
	public class Items : ChaptersGroupResponse.Item
	{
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
