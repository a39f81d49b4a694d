// Stand-in for Prime31's Google In-App Billing plugin (Prime31.GoogleIAB and GoogleIABManager): billing that answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Prime31
{
	/// <summary>
	/// The plugin's calls. Every purchase fails unpaid (billing unavailable: the stand-in has no Play account), unless a test
	/// has called <see cref="SetNextPurchaseSucceeds"/> or <see cref="SetNextPurchaseUnanswered"/>. A purchase's answer comes
	/// through <see cref="GoogleIABManager"/> once Google's purchase screen would close (<see cref="PURCHASE_SCREEN_SECONDS"/>
	/// of game time later), the other answers at once.
	/// </summary>
	public static class GoogleIAB
	{
		private const int BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE = 3;
		private const float PURCHASE_SCREEN_SECONDS = 0.5f;

		// Purchases made and not yet consumed, as the store keeps them.
		private static readonly List<GooglePurchase> _owned = new List<GooglePurchase>();
		private static bool _nextPurchaseSucceeds;
		private static bool _nextPurchaseUnanswered;
		private static int _orderCount;

		/// <summary>Test hook: the next purchaseProduct call is paid and succeeds (unsigned: signature is empty).</summary>
		public static void SetNextPurchaseSucceeds()
		{
			_nextPurchaseSucceeds = true;
		}

		/// <summary>Test hook: the next purchaseProduct call never answers (the purchase screen is left open).</summary>
		public static void SetNextPurchaseUnanswered()
		{
			_nextPurchaseUnanswered = true;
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
			bool paid = _nextPurchaseSucceeds, unanswered = _nextPurchaseUnanswered;
			_nextPurchaseSucceeds = _nextPurchaseUnanswered = false;
			float answerAt = Time.time + PURCHASE_SCREEN_SECONDS;
			EngineLoop.AddFrameCallback(() =>
			{
				if (Time.time < answerAt)
					return false;
				if (!unanswered)
					AnswerPurchase(sku, paid);
				return true;
			});
		}

		private static void AnswerPurchase(string sku, bool paid)
		{
			if (!paid)
			{
				if (GoogleIABManager.purchaseFailedEvent != null)
					GoogleIABManager.purchaseFailedEvent("Unable to buy item (response: 3:Billing Unavailable)", BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE);
				return;
			}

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
