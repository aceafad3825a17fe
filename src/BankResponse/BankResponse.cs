using System;
using System.Collections.Generic;

namespace BankResponse
{
	/// <summary>
	/// One energy pack of the bank.
	/// </summary>
	[Serializable]
	public class Item
	{

		/// <summary>
		/// Store product id.
		/// </summary>
		public string id;
		public string title;
		public int reward;
		/// <summary>
		/// Server price, shown only until the store gives a localized one.
		/// </summary>
		public double price;
		public int bonus;
		/// <summary>
		/// 1-based position in the list.
		/// </summary>
		public int displayOrder;
	}

	[Serializable]
	public class Payload
	{

		public List<Item> items;
		/// <summary>
		/// Index in items of the featured pack.
		/// </summary>
		public int bestProductIndex;
	}

	[Serializable]
	public class RootObject : poco.BaseRootObject
	{

		public Payload payload;
	}
}
