using System;

namespace PostContact
{
	[Serializable]
	public class Payload
	{

		/// <summary>
		/// Confirmation text shown after a contact or report message is sent.
		/// </summary>
		public string message;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}
}
