using System;
using System.Collections.Generic;

namespace PicturePageResponse
{
	/// <summary>
	/// One picture of the memories gallery, unlocked while playing a chapter.
	/// </summary>
	[Serializable]
	public class Items
	{
		public int id;
		public string name;
		/// <summary>
		/// Image URL.
		/// </summary>
		public string image;
		public int chapter_id;
		public bool unlocked;
	}

	[Serializable]
	public class Payload
	{
		public List<Items> items;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{
		public Payload payload;
	}
}
