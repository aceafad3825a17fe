using System;

namespace LoginResponse
{
	/// <summary>
	/// Fields every login or sign-up body sends besides its own: the device advertising id and the
	/// game-center id. The names are the JSON keys.
	/// </summary>
	[Serializable]
	public class InputParams
	{
		public string adId;
		public string gameCenterId;
	}

	[Serializable]
	public class User
	{

		public int id;
		public bool guest;
		/// <summary>
		/// Account state as the server reports it, e.g. whether the e-mail is confirmed.
		/// </summary>
		public int state;
		public string username;
		public string email;
	}

	[Serializable]
	public class Payload
	{

		/// <summary>
		/// Bearer token for the following requests.
		/// </summary>
		public string token;
		public User user;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}
}
