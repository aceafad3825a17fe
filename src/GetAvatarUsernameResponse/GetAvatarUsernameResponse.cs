/*
 * Models a reply with a username and an integer price; neither class is marked [Serializable].
 */
namespace GetAvatarUsernameResponse
{
	public class Payload
	{

		public string username;
		public int price;
	}

	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}
}
