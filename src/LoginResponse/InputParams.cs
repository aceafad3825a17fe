/*
 * Serializable request inputs for Facebook login and for email-and-password login and signup, each
 * extending InputParams with plain string fields only.
 */
using System;


namespace LoginResponse
{
	[Serializable]
	public class FBInputParams : InputParams
	{
		public string facebook_id;
		public string email;
		public string username;
		public string accessToken;
	}
	
	[Serializable]
	public class WelsanoLoginInputParams : InputParams
	{
		public string email;
		public string password;
	}
	
	[Serializable]
	public class WelsanoSignupInputParams : InputParams
	{
		public string email;
		public string password;
		public string username;
	}
}
