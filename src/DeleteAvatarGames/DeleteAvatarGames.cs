using System;

namespace DeleteAvatarGames
{
	/// <summary>
	/// Marked [Serializable], like the account deletion replies.
	/// </summary>
	[Serializable]
	public class Payload
	{

		public string message;
	}

	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}
}
