// Stand-in for Prime31's Google In-App Billing plugin (Prime31.GoogleIAB and GoogleIABManager): billing that answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prime31
{
	/// <summary>
	/// The plugin's calls. Every purchase fails as cancelled by the user, unless a test has called
	/// <see cref="SetNextPurchaseSucceeds"/>; answers come at once through <see cref="GoogleIABManager"/>.
	/// </summary>
	public static class GoogleIAB
	{
		private const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;

		// Purchases made and not yet consumed, as the store keeps them.
		private static readonly List<GooglePurchase> _owned = new List<GooglePurchase>();
		private static bool _nextPurchaseSucceeds;
		private static int _orderCount;

		/// <summary>Test hook: the next purchaseProduct call is paid and succeeds (unsigned: signature is empty).</summary>
		public static void SetNextPurchaseSucceeds()
		{
			_nextPurchaseSucceeds = true;
		}

		public static void init(string publicKey)
		{
		}

		public static void queryInventory(string[] skus)
		{
			List<GoogleSkuInfo> products = skus.Select(sku => new GoogleSkuInfo { productId = sku, title = sku, type = "inapp" }).ToList();
			if (GoogleIABManager.queryInventorySucceededEvent != null)
				GoogleIABManager.queryInventorySucceededEvent(new List<GooglePurchase>(_owned), products);
		}

		public static void purchaseProduct(string sku)
		{
			if (!_nextPurchaseSucceeds)
			{
				if (GoogleIABManager.purchaseFailedEvent != null)
					GoogleIABManager.purchaseFailedEvent("User canceled. (response: 1:User Canceled)", BILLING_RESPONSE_RESULT_USER_CANCELED);
				return;
			}

			_nextPurchaseSucceeds = false;
			_orderCount++;
			GooglePurchase purchase = new GooglePurchase
			{
				orderId = "GPA.0000-0000-0000-" + _orderCount.ToString("00000"),
				productId = sku,
				purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
				purchaseState = GooglePurchase.GooglePurchaseState.Purchased,
				purchaseToken = "standin-purchase-token-" + _orderCount,
				signature = string.Empty
			};
			purchase.originalJson = string.Format("{{\"orderId\":\"{0}\",\"productId\":\"{1}\",\"purchaseTime\":{2},\"purchaseState\":0,\"purchaseToken\":\"{3}\"}}",
				purchase.orderId, purchase.productId, purchase.purchaseTime, purchase.purchaseToken);
			_owned.Add(purchase);

			if (GoogleIABManager.purchaseSucceededEvent != null)
				GoogleIABManager.purchaseSucceededEvent(purchase);
		}

		public static void consumeProduct(string sku)
		{
			GooglePurchase purchase = _owned.Find(p => p.productId == sku);
			if (purchase != null)
				_owned.Remove(purchase);
			else if (GoogleIABManager.consumePurchaseFailedEvent != null)
				GoogleIABManager.consumePurchaseFailedEvent("Item not owned: " + sku);
		}
	}

	/// <summary>The plugin's events (Prime31 raises them from its manager object).</summary>
	public static class GoogleIABManager
	{
		public static Action<string> billingNotSupportedEvent;
		public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static Action<string> queryInventoryFailedEvent;
		public static Action<GooglePurchase> purchaseSucceededEvent;
		public static Action<string, int> purchaseFailedEvent;
		public static Action<string> consumePurchaseFailedEvent;
	}
}
