// solo este juego
namespace DeleteAccountResponse.ThisGame
{
	/// <summary>
	/// Without [Serializable], Unity's JsonUtility will not fill this nested payload.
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

// todos los juegos
namespace DeleteAccountResponse.AllGames
{
	/// <summary>
	/// Same shape as the single-game reply; only the namespace tells them apart.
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
