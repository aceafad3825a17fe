/*
 * Serializable purchase-verification inputs: a shared base holds product, transaction and client
 * version, which an Apple receipt or Android token extends.
 */
namespace InAppPurchaseResponse
{
	// IAP means In App Purchase
	[System.Serializable]
	public abstract class IAPInputParams
	{
		public string productId;
		public string transactionId;
		public string clientVersion;
	}
	
	[System.Serializable]
	public class InputParamsApple : IAPInputParams
	{
		public string transactionReceipt;
	}
	
	[System.Serializable]
	public class InputParamsAndroid : IAPInputParams
	{
		public string purchaseToken;
	}
}
