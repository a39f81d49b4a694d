using System;
using System.Collections.Generic;
using CYNOVIA;
using CYNOVIA.Models;
using CYNOVIA.Utils;
using SyneMex.IAP;
using SyneMex.Utils;

namespace MC.IAP
{
	/// <summary>
	/// The game's purchase flow. Buys a store item through the platform's <see cref="IPurchaser"/> (Google Play, or Amazon on
	/// Kindle devices), sends each receipt the purchaser reports to the game server (<c>verifyPayment</c>), whose answer fills
	/// the <see cref="PurchaseRewardModel"/>, then consumes the purchase. Failures and cancels go to the listeners.
	/// The products the server lists (<see cref="ProductListModel"/>) are handed to the purchaser, which reports the
	/// purchases not consumed yet, so that an interrupted purchase is verified on the next start.
	/// </summary>
	public static class Purchasing
	{
		private const string GOOGLE_PUBLIC_KEY = "googlePlayPublicKey";
		private const string GOOGLE_PLAY_URL = "market://details?id=com.nordavo.monopolyslots";
		private const string AMAZON_APPSTORE_URL = "amzn://apps/android?p=com.nordavo.monopolyslots";
		private const string TIMEOUT_ERROR = "The purchase timed out.";

		private const string PLAYER_ID = "playerId";
		private const string OFFER_ID = "offerId";
		private const string PRODUCT_ID = "productId";
		private const string PURCHASE_TOKEN = "purchaseToken";

		private static IPurchaser _purchaser;
		private static bool _pending;
		private static double _cost;
		private static string _productId;
		private static string _offerId;

		private static Action<string> _onPurchaseFailedEvent;
		private static Action _onPurchaseCanceledEvent;

		/// <summary>
		/// Whether a purchase is under way (bought and not yet verified, failed or cancelled).
		/// </summary>
		public static bool Pending
		{
			get { return _pending; }
		}

		/// <summary>
		/// The cost of the last purchase.
		/// </summary>
		public static double Cost
		{
			get { return _cost; }
		}

		/// <summary>
		/// The platform product id of the last purchase.
		/// </summary>
		public static string ProductId
		{
			get { return _productId; }
		}

		/// <summary>
		/// Creates the platform's purchaser. Call once, after the models are created.
		/// </summary>
		public static void Initialize()
		{
			if(PlatformUtil.IsKindleDevice())
			{
				_purchaser = new KindlePurchaser();
				_purchaser.AskForReviewURL = AMAZON_APPSTORE_URL;
			}
			else
			{
				_purchaser = new AndroidPurchaser(INIParser.ReadValueFromResources(Global.RUNTIME_CONFIG_RESOURCE_PATH, "Startup", GOOGLE_PUBLIC_KEY, string.Empty));
				_purchaser.AskForReviewURL = GOOGLE_PLAY_URL;
			}

			_purchaser.OnPurchaseResponseEvent = OnPurchaseResponse;
			_purchaser.OnPurchaseCanceledEvent = OnPurchaseCanceled;
			_purchaser.OnPurchaseFailedEvent = OnPurchaseFailed;

			ProductListModel.Instance.AddListener(OnProductListUpdated);
		}

		/// <summary>
		/// Starts again after a game reset, on the new models.
		/// </summary>
		public static void Restart()
		{
			_pending = false;
			ProductListModel.Instance.AddListener(OnProductListUpdated);
		}

		/// <summary>
		/// Buys a store item.
		/// </summary>
		public static void Purchase(string platformSpecificId, string offerId, double cost)
		{
			_pending = true;
			_productId = platformSpecificId;
			_offerId = offerId;
			_cost = cost;

			_purchaser.Purchase(platformSpecificId);
		}

		/// <summary>
		/// Called when the processing popup has waited too long: the purchase is given up as failed.
		/// </summary>
		public static void OnPurchaseTimeout()
		{
			OnPurchaseFailed(TIMEOUT_ERROR);
		}

		/// <summary>
		/// Opens the platform's store page of the game.
		/// </summary>
		public static void AskForReview()
		{
			_purchaser.AskForReview();
		}

		/// <summary>
		/// Consumes every owned purchase (testing).
		/// </summary>
		public static void ConsumeAllPurchases()
		{
			_purchaser.ConsumeAllPurchases();
		}

		public static void AddOnPurchaseFailedListener(Action<string> listener)
		{
			_onPurchaseFailedEvent += listener;
		}

		public static void RemoveOnPurchaseFailedListener(Action<string> listener)
		{
			_onPurchaseFailedEvent -= listener;
		}

		public static void AddOnPurchaseCanceledListener(Action listener)
		{
			_onPurchaseCanceledEvent += listener;
		}

		public static void RemoveOnPurchaseCanceledListener(Action listener)
		{
			_onPurchaseCanceledEvent -= listener;
		}

		private static void OnProductListUpdated()
		{
			string[] productIds = ProductListModel.Instance.productIds;
			if(productIds != null && productIds.Length > 0)
			{
				_purchaser.AddProducts(productIds);
			}
		}

		private static void OnPurchaseResponse(Dictionary<string, string> response)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>(response);
			fields[PLAYER_ID] = PlayerModel.Instance.id.ToString();

			string productId;
			response.TryGetValue(PRODUCT_ID, out productId);
			if(_pending && productId == _productId && !string.IsNullOrEmpty(_offerId))
			{
				fields[OFFER_ID] = _offerId;
			}

			// Amazon consumes by receipt, Google by product
			string receiptId;
			if(!response.TryGetValue(PURCHASE_TOKEN, out receiptId))
			{
				receiptId = productId;
			}

			ServerRequestUtil.Send(ServerRequestUtil.VERIFY_PAYMENT, fields, () => OnPaymentVerified(receiptId), OnPurchaseFailed);
		}

		private static void OnPaymentVerified(string receiptId)
		{
			_pending = false;
			_purchaser.ConsumePurchase(receiptId);
		}

		private static void OnPurchaseCanceled()
		{
			_pending = false;

			if(_onPurchaseCanceledEvent != null)
			{
				_onPurchaseCanceledEvent();
			}
		}

		private static void OnPurchaseFailed(string error)
		{
			_pending = false;

			if(_onPurchaseFailedEvent != null)
			{
				_onPurchaseFailedEvent(error);
			}
		}
	}
}
