using System;

namespace RecoverPasswordResponse
{
	/// <summary>
	/// Request body: the e-mail address to send the reset link to.
	/// </summary>
	[Serializable]
	public class InputParams
	{

		public string email;
	}

	[Serializable]
	public class Payload
	{

		/// <summary>
		/// Text shown to the player once the reset mail is sent.
		/// </summary>
		public string message;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}
}
