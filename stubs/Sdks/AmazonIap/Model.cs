// Stand-in for Amazon In-App Purchasing's data classes (com.amazon.device.iap.cpt: inputs, responses, receipts, AmazonException).
using System;
using System.Collections.Generic;

namespace com.amazon.device.iap.cpt
{
	public class SkuInput
	{
		public string Sku;
	}

	public class SkusInput
	{
		public List<string> Skus;
	}

	public class ResetInput
	{
		public bool Reset;
	}

	public class NotifyFulfillmentInput
	{
		public string ReceiptId;
		public string FulfillmentResult;
	}

	public class RequestOutput
	{
		public string RequestId;

		public string ToJson()
		{
			// Builds the JSON by joining strings, so the id is not escaped and a null id gives an
			// empty string, unlike the SDK, which serializes its field dictionary.
			return "{\"requestId\":\"" + RequestId + "\"}";
		}
	}

	public class AmazonUserData
	{
		public string UserId;
		public string Marketplace;
	}

	public class ProductData
	{
		public string Sku;
		public string ProductType;
		public string Title;
	}

	public class PurchaseReceipt
	{
		public string ReceiptId;
		public string Sku;
		public string ProductType;
		public long PurchaseDate;
	}

	public class GetUserDataResponse
	{
		public string RequestId;
		public AmazonUserData AmazonUserData;
		public string Status;
	}

	public class GetProductDataResponse
	{
		public string RequestId;
		public Dictionary<string, ProductData> ProductDataMap;
		public string Status;
	}

	public class GetPurchaseUpdatesResponse
	{
		public string RequestId;
		public AmazonUserData AmazonUserData;
		public List<PurchaseReceipt> Receipts;
		public string Status;
	}

	public class PurchaseResponse
	{
		public string RequestId;
		public AmazonUserData AmazonUserData;
		public PurchaseReceipt PurchaseReceipt;
		public string Status;
	}

	public class AmazonException : Exception
	{
		public AmazonException(string message) : base(message)
		{
		}
	}
}
