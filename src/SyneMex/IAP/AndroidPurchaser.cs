/*
 * Wraps the Prime31 Google in-app billing plugin behind IPurchaser. The constructor subscribes to
 * GoogleIABManager events and then starts the plugin with the public key. The caller supplies
 * callbacks through setter-only properties. Owned purchases found by an inventory query and newly
 * completed purchases both reach the purchase response callback as the same dictionary: productId,
 * the purchase JSON as Base64, and its signature. Billing-unsupported, inventory-query and consume
 * failures are only logged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Prime31;
using UnityEngine;

namespace SyneMex.IAP
{
	/// <summary>
	/// Android purchaser.
	/// </summary>
	public class AndroidPurchaser : IPurchaser
	{
		protected Action<Dictionary<string, string>> _onPurchaseResponseEvent;
		protected Action _onPurchaseCanceledEvent;
		protected Action<string> _onPurchaseFailedEvent;
		protected string _askForReviewURL;


		public AndroidPurchaser(string publicKey)
		{
			// Handlers are attached before init, so any event the plugin raises while starting up
			// already has a listener.
			AddDelegates();

			GoogleIAB.init(publicKey);
		}

		public Action<Dictionary<string, string>> OnPurchaseResponseEvent
		{
			set { _onPurchaseResponseEvent = value; }
		}

		public Action OnPurchaseCanceledEvent
		{
			set { _onPurchaseCanceledEvent = value; }
		}

		public Action<string> OnPurchaseFailedEvent
		{
			set { _onPurchaseFailedEvent = value; }
		}

		public string AskForReviewURL
		{
			set { _askForReviewURL = value; }
		}

		public void AskForReview()
		{
			Application.OpenURL(_askForReviewURL);
		}

		public void AddProducts(string[] products)
		{
			// The product list starts an inventory query; any owned purchases arrive later in
			// OnQueryInventorySucceeded.
			GoogleIAB.queryInventory(products);
		}

		public void ConsumePurchase(string receiptId)
		{
			GoogleIAB.consumeProduct(receiptId);
		}

		public void ConsumeAllPurchases()
		{
		}

		public void Purchase(string productId)
		{
			GoogleIAB.purchaseProduct(productId);
		}

		protected void AddDelegates()
		{
			GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;
			GoogleIABManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
			GoogleIABManager.queryInventoryFailedEvent += OnQueryInventoryFailed;
			GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
			GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;
			GoogleIABManager.consumePurchaseFailedEvent += OnConsumePurchaseFailed;
		}

		protected void OnBillingNotSupported(string error)
		{
			Debug.LogWarningFormat("OnBillingNotSupported: {0}", error);
		}

		protected void OnQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> products)
		{
			// If no response callback has been set, the purchases from the query are dropped
			// rather than queued.
			if(_onPurchaseResponseEvent != null && _onPurchaseResponseEvent.GetInvocationList().Length > 0)
			{
				// Each owned purchase is reported separately, exactly as a fresh purchase would
				// be.
				foreach(GooglePurchase purchase in purchases)
				{
					// The JSON is encoded as UTF-8 and then Base64, so "{}" becomes bytes 7B 7D
					// and then "e30=".
					byte[] bytesEncoded = Encoding.UTF8.GetBytes(purchase.originalJson);
					string data = System.Convert.ToBase64String(bytesEncoded);

					Dictionary<string, string> responseData = new Dictionary<string, string>();
					responseData.Add("productId", purchase.productId);
					responseData.Add("data", data);
					responseData.Add("signature", purchase.signature);

					_onPurchaseResponseEvent(responseData);
				}
			}
		}

		protected void OnQueryInventoryFailed(string error)
		{
			Debug.LogWarningFormat("OnQueryInventoryFailed: {0}", error);
		}

		protected void OnPurchaseSucceeded(GooglePurchase purchase)
		{
			// A success event whose state is Canceled goes to the cancel callback, not the
			// response callback.
			if (purchase.purchaseState == GooglePurchase.GooglePurchaseState.Canceled)
			{
				if(_onPurchaseCanceledEvent != null && _onPurchaseCanceledEvent.GetInvocationList().Length > 0)
				{
					_onPurchaseCanceledEvent();
				}
			}
			else
			{
				if(_onPurchaseResponseEvent != null && _onPurchaseResponseEvent.GetInvocationList().Length > 0)
				{
					byte[] bytesEncoded = Encoding.UTF8.GetBytes(purchase.originalJson);
					string data = System.Convert.ToBase64String(bytesEncoded);

					Dictionary<string, string> responseData = new Dictionary<string, string>();
					responseData.Add("productId", purchase.productId);
					responseData.Add("data", data);
					responseData.Add("signature", purchase.signature);

					_onPurchaseResponseEvent(responseData);
				}
			}
		}

		/// <summary>
		/// The numeric response code is ignored; only the error text reaches the failure callback.
		/// </summary>
		protected void OnPurchaseFailed(string error, int response)
		{
			if(_onPurchaseFailedEvent != null && _onPurchaseFailedEvent.GetInvocationList().Length > 0)
			{
				_onPurchaseFailedEvent(error);
			}
		}

		protected void OnConsumePurchaseFailed(string error)
		{
			Debug.LogWarningFormat("OnConsumePurchaseFailed: {0}", error);
		}
	}
}
