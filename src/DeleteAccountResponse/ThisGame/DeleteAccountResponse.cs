using System;

// solo este juego
namespace DeleteAccountResponse.ThisGame
{
	/// <summary>
	/// Marked [Serializable] so Unity's JsonUtility fills this nested payload.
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

// todos los juegos
namespace DeleteAccountResponse.AllGames
{
	/// <summary>
	/// Same shape as the single-game reply; only the namespace tells them apart.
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
