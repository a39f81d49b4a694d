// Stand-in for Prime31's Google In-App Billing data classes (Prime31.GooglePurchase, GoogleSkuInfo).
namespace Prime31
{
	public class GooglePurchase
	{
		public enum GooglePurchaseState
		{
			Purchased,
			Canceled,
			Refunded
		}

		public string orderId;
		public string productId;
		public long purchaseTime;
		public GooglePurchaseState purchaseState;
		public string purchaseToken;
		public string signature;
		public string originalJson;
	}

	public class GoogleSkuInfo
	{
		public string productId;
		public string title;
		public string type;
	}
}
