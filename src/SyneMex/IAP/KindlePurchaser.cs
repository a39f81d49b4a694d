/*
 * Wraps the Amazon IAP v2 plugin behind IPurchaser. The constructor registers four response
 * listeners and then requests user data. AddProducts asks for product data. A successful product
 * response then requests purchase updates, and every receipt is reported through the response
 * callback as productId, userId and purchaseToken, where the token is the receipt id. A purchase
 * response is routed by its status string to the response, cancel or failure callback.
 * ConsumePurchase tells the store that a receipt is fulfilled.
 */
using System;
using System.Collections.Generic;
using com.amazon.device.iap.cpt;
using UnityEngine;

namespace SyneMex.IAP
{
	/// <summary>
	/// Kindle purchaser.
	/// </summary>
	public class KindlePurchaser : IPurchaser
	{
		protected Action<Dictionary<string, string>> _onPurchaseResponseEvent;
		protected Action _onPurchaseCanceledEvent;
		protected Action<string> _onPurchaseFailedEvent;
		protected string _askForReviewURL;

		public KindlePurchaser()
		{
			AddDelegates();

			AmazonIapV2Impl.Instance.GetUserData();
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
			SkusInput input = new SkusInput();
			input.Skus = new List<string>(products);

			// The call only returns a request handle, which is logged. The product data itself
			// arrives in OnGetProductDataResponse.
			RequestOutput productOutput = AmazonIapV2Impl.Instance.GetProductData(input);
			Debug.Log("GetProductData response: " + productOutput.ToJson());
		}

		public void ConsumePurchase(string receiptId)
		{
			NotifyFulfillmentInput input = new NotifyFulfillmentInput();
			input.ReceiptId = receiptId;
			// Fulfillment is always reported as FULFILLED, with no other outcome passed on.
			input.FulfillmentResult = "FULFILLED";

			AmazonIapV2Impl.Instance.NotifyFulfillment(input);
		}

		public void ConsumeAllPurchases()
		{
		}

		public void Purchase(string productId)
		{
			SkuInput input = new SkuInput();
			input.Sku = productId;

			AmazonIapV2Impl.Instance.Purchase(input);
		}

		protected void AddDelegates()
		{
			AmazonIapV2Impl.Instance.AddGetUserDataResponseListener(new GetUserDataResponseDelegate(OnGetUserDataResponse));
			AmazonIapV2Impl.Instance.AddGetProductDataResponseListener(new GetProductDataResponseDelegate(OnGetProductDataResponse));
			AmazonIapV2Impl.Instance.AddGetPurchaseUpdatesResponseListener(new GetPurchaseUpdatesResponseDelegate(OnGetPurchaseUpdatesResponse));
			AmazonIapV2Impl.Instance.AddPurchaseResponseListener(new PurchaseResponseDelegate(OnGetPurchaseResponse));
		}

		protected void OnGetUserDataResponse(GetUserDataResponse args)
		{
			// User data is only checked for failure and logged; nothing from it is kept.
			if (args.Status != "SUCCESSFUL")
			{
				Debug.LogWarningFormat("OnGetUserDataResponse: {0}", args.Status);
			}
		}

		protected void OnGetProductDataResponse(GetProductDataResponse args)
		{
			if(args.Status == "SUCCESSFUL")
			{
				ResetInput reset = new ResetInput();
				// With Reset set to true, purchase updates are requested from the start rather
				// than since the last request, so owned receipts are reported again after each
				// product query.
				reset.Reset = true;
				AmazonIapV2Impl.Instance.GetPurchaseUpdates(reset);
			}
			else
			{
				Debug.LogWarningFormat("OnGetProductDataResponse: {0}", args.Status);
			}
		}

		protected void OnGetPurchaseUpdatesResponse(GetPurchaseUpdatesResponse args)
		{
			if (args.Status == "SUCCESSFUL")
			{
				if(_onPurchaseResponseEvent != null && _onPurchaseResponseEvent.GetInvocationList().Length > 0)
				{
					// One user id from the batch is attached to every receipt in it.
					string userId = args.AmazonUserData.UserId;

					List<PurchaseReceipt> purchaseReceipts = args.Receipts;
					
					foreach (PurchaseReceipt receipt in purchaseReceipts)
					{
						Dictionary<string, string> responseData = new Dictionary<string, string>();
						responseData.Add("productId", receipt.Sku);
						responseData.Add("userId", userId);
						responseData.Add("purchaseToken", receipt.ReceiptId);

						_onPurchaseResponseEvent(responseData);
					}
				}
			}
			else
			{
				Debug.LogWarningFormat("OnGetPurchaseUpdatesResponse: {0}", args.Status);
			}
		}

		protected void OnGetPurchaseResponse(PurchaseResponse args)
		{
			// This text is used only for the log line below, and it falls back to "nullstatus"
			// when args is null.
			string statusText = "nullstatus";
			if (args != null)
			{
				statusText = args.Status;
			}
			Debug.Log("[KindlePurchaser] OnGetPurchaseResponse status: " + statusText);
			if (args.Status == "SUCCESSFUL")
			{
				if (_onPurchaseResponseEvent != null && _onPurchaseResponseEvent.GetInvocationList().Length > 0)
				{

					Dictionary<string, string> responseData = new Dictionary<string, string>();
					responseData.Add("productId", args.PurchaseReceipt.Sku);
					responseData.Add("userId", args.AmazonUserData.UserId);
					responseData.Add("purchaseToken", args.PurchaseReceipt.ReceiptId);

					_onPurchaseResponseEvent(responseData);
				}
			}
			else if(args.Status == "FAILED")
			{
				if (_onPurchaseCanceledEvent != null && _onPurchaseCanceledEvent.GetInvocationList().Length > 0)
				{
					_onPurchaseCanceledEvent();
				}
			}
			else
			{
				if (_onPurchaseFailedEvent != null && _onPurchaseFailedEvent.GetInvocationList().Length > 0)
				{
					_onPurchaseFailedEvent(args.Status);
				}
			}
		}
	}
}
