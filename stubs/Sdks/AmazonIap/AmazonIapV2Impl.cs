// Stand-in for Amazon In-App Purchasing's com.amazon.device.iap.cpt.AmazonIapV2Impl: billing that answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.amazon.device.iap.cpt
{
	/// <summary>
	/// The IAP service. Every purchase answers FAILED (the user cancelled), unless a test has called
	/// <see cref="SetNextPurchaseSucceeds"/>; answers go at once to the listeners.
	/// </summary>
	public class AmazonIapV2Impl
	{
		private static readonly AmazonIapV2Impl _instance = new AmazonIapV2Impl();
		private static readonly AmazonUserData _user = new AmazonUserData { UserId = "amzn1.account.STANDINTESTUSER", Marketplace = "US" };

		private readonly List<GetUserDataResponseDelegate> _userDataListeners = new List<GetUserDataResponseDelegate>();
		private readonly List<GetProductDataResponseDelegate> _productDataListeners = new List<GetProductDataResponseDelegate>();
		private readonly List<GetPurchaseUpdatesResponseDelegate> _purchaseUpdatesListeners = new List<GetPurchaseUpdatesResponseDelegate>();
		private readonly List<PurchaseResponseDelegate> _purchaseListeners = new List<PurchaseResponseDelegate>();

		// Paid purchases not yet fulfilled, as the store keeps them.
		private readonly List<PurchaseReceipt> _unfulfilled = new List<PurchaseReceipt>();
		private bool _nextPurchaseSucceeds;
		private int _requestCount;

		public static AmazonIapV2Impl Instance
		{
			get { return _instance; }
		}

		/// <summary>Test hook: the next Purchase call is paid and succeeds.</summary>
		public static void SetNextPurchaseSucceeds()
		{
			_instance._nextPurchaseSucceeds = true;
		}

		/// <summary>
		/// Listeners run inside the call, before the caller holds the returned RequestId; the
		/// service answers later, asynchronously.
		/// </summary>
		public RequestOutput GetUserData()
		{
			RequestOutput output = NewRequest();
			GetUserDataResponse response = new GetUserDataResponse { RequestId = output.RequestId, AmazonUserData = _user, Status = "SUCCESSFUL" };
			_userDataListeners.ForEach(listener => listener(response));
			return output;
		}

		/// <summary>
		/// Every SKU comes back as a consumable titled with its own SKU; the service would list
		/// unknown SKUs as unavailable.
		/// </summary>
		public RequestOutput GetProductData(SkusInput input)
		{
			RequestOutput output = NewRequest();
			GetProductDataResponse response = new GetProductDataResponse
			{
				RequestId = output.RequestId,
				ProductDataMap = input.Skus.Distinct().ToDictionary(sku => sku, sku => new ProductData { Sku = sku, ProductType = "CONSUMABLE", Title = sku }),
				Status = "SUCCESSFUL"
			};
			_productDataListeners.ForEach(listener => listener(response));
			return output;
		}

		/// <summary>
		/// input.Reset is ignored, so each call returns every unfulfilled receipt; the service uses
		/// Reset to choose between all purchases and those since the last call.
		/// </summary>
		public RequestOutput GetPurchaseUpdates(ResetInput input)
		{
			RequestOutput output = NewRequest();
			GetPurchaseUpdatesResponse response = new GetPurchaseUpdatesResponse
			{
				RequestId = output.RequestId,
				AmazonUserData = _user,
				Receipts = new List<PurchaseReceipt>(_unfulfilled),
				Status = "SUCCESSFUL"
			};
			_purchaseUpdatesListeners.ForEach(listener => listener(response));
			return output;
		}

		public RequestOutput Purchase(SkuInput input)
		{
			RequestOutput output = NewRequest();
			PurchaseResponse response = new PurchaseResponse { RequestId = output.RequestId, AmazonUserData = _user, Status = "FAILED" };
			if (_nextPurchaseSucceeds)
			{
				_nextPurchaseSucceeds = false;
				response.Status = "SUCCESSFUL";
				response.PurchaseReceipt = new PurchaseReceipt
				{
					ReceiptId = "standin-receipt-" + _requestCount,
					Sku = input.Sku,
					ProductType = "CONSUMABLE",
					PurchaseDate = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
				};
				_unfulfilled.Add(response.PurchaseReceipt);
			}

			_purchaseListeners.ForEach(listener => listener(response));
			return output;
		}

		public void NotifyFulfillment(NotifyFulfillmentInput input)
		{
			if (input.FulfillmentResult == "FULFILLED")
				_unfulfilled.RemoveAll(receipt => receipt.ReceiptId == input.ReceiptId);
		}

		public void AddGetUserDataResponseListener(GetUserDataResponseDelegate responseDelegate)
		{
			_userDataListeners.Add(responseDelegate);
		}

		public void AddGetProductDataResponseListener(GetProductDataResponseDelegate responseDelegate)
		{
			_productDataListeners.Add(responseDelegate);
		}

		public void AddGetPurchaseUpdatesResponseListener(GetPurchaseUpdatesResponseDelegate responseDelegate)
		{
			_purchaseUpdatesListeners.Add(responseDelegate);
		}

		public void AddPurchaseResponseListener(PurchaseResponseDelegate responseDelegate)
		{
			_purchaseListeners.Add(responseDelegate);
		}

		private RequestOutput NewRequest()
		{
			_requestCount++;
			return new RequestOutput { RequestId = "standin-request-" + _requestCount };
		}
	}
}
