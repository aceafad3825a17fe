/*
 * Models a FAQ list reply whose items carry an id, name, description and a show_button flag.
 * InputParams is a separate request shape that holds only a token.
 */
using System;
using System.Collections.Generic;

namespace GetContactFAQ
{
	[Serializable]
	public class Item
	{

		public int id;
		public string name;
		public string description;
		public bool show_button;
	}

	[Serializable]
	public class Payload
	{

		public List<Item> items;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}

	[Serializable]
	public class InputParams
	{

		public string token;
	}
}
