namespace DeleteAvatarGames
{
	/// <summary>
	/// Not marked [Serializable], like the account deletion replies.
	/// </summary>
	public class Payload
	{

		public string message;
	}

	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}
}
