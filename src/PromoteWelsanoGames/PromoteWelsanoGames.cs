using System;

namespace PromoteWelsanoGames
{
	/// <summary>
	/// The promoted game, shaped like ChaptersGroupResponse.Promote.item.
	/// </summary>
	[Serializable]
	public class Payload
	{
		public ChaptersGroupResponse.Item item;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{
		public Payload payload;
	}
}
