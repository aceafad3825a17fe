/*
 * Models a username and price reply, plus the single-field input used to send a new username.
 */
using System;

namespace GetUserName
{
	[Serializable]
	public class Payload
	{

		public string username;
		public int price;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}

	[Serializable]
	public class WelsanoChangeUserNameInputParams
	{

		public string username;
	}
}
