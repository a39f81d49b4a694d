/*
 * Drives store display and the in-app purchase flow, and reports each step to stats. The expected
 * order is DisplayStoreByType, which picks the store into the shared _store field, then
 * DisplayPurchaseProcessing, which records the chosen item id. PurchaseItemFromStore comes next:
 * it notes whether the player had bought before and starts the purchase. Initialize subscribes
 * OnPurchaseConfirmed to the purchase reward model, and a confirmed status there uses the stored
 * store, item id and purchase flag to send stats and queue the success popup.
 */
using System;
using UnityEngine;
using SyneMex.ServerComs.Models;
using SyneMex.Events;
using CYNOVIA.Models;
using CYNOVIA.DataModels;
using CYNOVIA.UI;
using MC.IAP;
using CYNOVIA.PopupManagement;
using CYNOVIA.ToasterManagement;
using CYNOVIA.ProcessManagement;
using CYNOVIA.Stats;

namespace CYNOVIA.Stores
{
    public static class StoresManager
    {
        #region Constants
        public const string DEFAULT_BUNDLE = "common";
        public const string PURCHASE_PENDING_EVENT = "StorePurchasePending";
        /// <summary>
        /// Placeholder until DisplayPurchaseProcessing stores the selected item's id;
        /// ProcessConfirmedPurchase looks the item up by this value.
        /// </summary>
        private static string _itemId = "Unknown ItemId";
        #endregion Constants

        #region Properties
        public delegate void ShopClosedEvent();

        private static DataModels.StoreDataModel _store;
        #endregion Properties

        private static bool _firstOpenStarterPack;
        /// <summary>
        /// Set when a purchase starts, from whether the player already had a last purchase date,
        /// then passed to the purchase stat on confirmation.
        /// </summary>
        private static bool _hasPurchased;

        public static void Initialize()
        {
            BaseModel<PurchaseRewardModel>.Instance.AddListener(OnPurchaseConfirmed);
        }

        #region Public Methods
        public static void OnPurchaseConfirmed()
        {
            PurchaseRewardModel purchaseRewardModel = BaseModel<PurchaseRewardModel>.Instance;
            // Statuses 0 and 1 are only logged; status 2 runs reward processing, and any other
            // value does nothing.
            switch (purchaseRewardModel.status)
            {
                case 0:
                    Debug.Log("No Purchase!");
                    break;

                case 1:
                    Debug.Log("Purchase Pending...");
                    break;

                case 2:
                    Debug.Log("Purchase Confirmed!");
                    ProcessConfirmedPurchase();
                    break;
            }
        }

        private static void ProcessConfirmedPurchase()
        {
            if (BaseModel<PurchaseRewardModel>.Instance.rewards.Length == 0)
            {
                return;
            }

            PurchaseRewardModel purchaseRewardModel = BaseModel<PurchaseRewardModel>.Instance;
            // Sent before the _store check, so the purchase stat goes out even when no store was
            // displayed.
            StatsManager.PurchaseEvent(Purchasing.Cost, Purchasing.ProductId, UpsightPurchaseResolution.Buy, purchaseRewardModel.transactionId, _hasPurchased);

            if (_store == null)
            {
                Debug.LogWarning("StoreManager.OnPurchaseConfirmed - _store is NULL");
                return;
            }

            int coinRewardAmount = purchaseRewardModel.GetCoinRewardAmount();

            StoreItemDataModel storeItem = _store.GetItemById(_itemId);
            // Math.Ceiling rounds the price up to a whole number, so a cost of 4.99 gives 5, and
            // that one value fills both cost fields.
            int costInCents = (int)Math.Ceiling(storeItem.cost);
            StatsManager.SetField("cost", costInCents);
            StatsManager.SetField("cost_rounded", costInCents);
            Debug.LogFormat("Sending purchase complete stat - StoreID: '{0}' Reward: '{1:n0}' Item ID: '{2}'", _store.id, coinRewardAmount, _itemId);
            PopupManager.PausePopupQueue = false;
            PopupManager.AddPopup("PurchaseSuccessful", new object[] { "PURCHASE SUCCESSFUL!", "CONGRATULATIONS! YOU RECEIVED...", coinRewardAmount, _store, _itemId, purchaseRewardModel.rewards });

            Stat.StorePurchaseComplete(storeItem.cost.ToString("0.00"));
            foreach (PackagePossibilitiesDataModel possibility in storeItem.displayPossibilities)
            {
                switch (possibility.internalName)
                {
                    case "CHIPS":
                        Stat.PurchaseCompleteCoins(possibility.min);
                        break;
                    case "MONOPOLY_BUCKS":
                        Stat.PurchaseCompleteMonopolyBucks(possibility.min);
                        break;
                    case "TOKEN":
                        // Only the first id of a token possibility is looked up; an unknown id
                        // sends no unlock stat.
                        TokenDataModel token = BaseModel<TokenListModel>.Instance.GetTokenById(possibility.ids[0]);
                        if (token != null)
                        {
                            Stat.TokenUnlocked(token.name, "purchase");
                        }
                        break;
                }
            }
        }

        public static void DisplayStoreByType(string storeType)
        {
            DisplayStoreByType(storeType, 0);
        }
        
        public static void DisplayStoreByType(string storeType, int priority)
        {
            _store = BaseModel<StoreListModel>.Instance.GetStoreByType(storeType);
            if(_store != null)
            {
                string storeName = _store.GetThemeAssetName();
                // Nothing is recorded or shown when the store has no theme asset name, though
                // _store still holds that store.
                if(storeName.Length > 0)
                {
                    float coinMultiplier = 0f;
                    foreach(StoreItemDataModel item in _store.items)
                    {
                        coinMultiplier += item.multiplier;
                    }
                    // Averages the item multipliers: 1, 1 and 1.6 sum to 3.6 and average 1.2,
                    // which is above 1, so the store type gets the sale_ prefix. With no items the
                    // float division gives NaN, which is not above 1.
                    coinMultiplier /= _store.items.Length;

                    string storeType2 = string.Format("{0}{1}", coinMultiplier > 1 ? "sale_" : string.Empty, _store.type);
                    StatsManager.SetField("store_type", storeType2);

                    StatsManager.SetField("store_id", _store.id);
                    StatsManager.SetField("shop_logic_id", _store.shopLogicId);
                    StatsManager.SetField("shop_event_id", _store.GetShopeEventId());
                    StatsManager.SetField("theme", _store.GetThemeAssetName());
                    StatsManager.SetField("coin_multiplier", coinMultiplier.ToString());

                    Stat.StoreImpression(_store.id);
                    PopupManager.AddPopup(storeName, true, true, false, true, priority, 0, new object[] { _store });
                }
            }
        }

        public static void PurchaseItemFromStore(string platformSpecificId, string offerId, double cost)
        {
            EventManager.TriggerEvent(PURCHASE_PENDING_EVENT);
            // Read before Purchasing.Purchase starts, so it reflects only purchases made before
            // this one.
            _hasPurchased = !string.IsNullOrEmpty(BaseModel<PlayerModel>.Instance.GetPlatformDataModel().lastPurchaseDate);
            Purchasing.Purchase(platformSpecificId, offerId, cost);

            // The starter pack widget is removed as soon as a hot_offer purchase starts, not on
            // confirmation.
            if (_store != null && _store.type == "hot_offer")
            {
                EventManager.TriggerEvent("removeWidget", new object[] { "Widget_StarterPack" });
            }
        }

        public static void DisplayPurchaseProcessing(Action activationCallback, StoreItemDataModel item)
        {
            _itemId = item.id;

            StatsManager.SetField("item_id", item.id);
            StatsManager.SetField("coin_multiplier", item.GetMultiplier());

            Stat.StoreClickedBuy(item.cost.ToString("0.00"));

            // A null callback is only logged; the processing popup is still queued with it.
            if (activationCallback == null)
            {
                Debug.Log("[StoresManager] - PurchaseProcessing activation callback is null.");
            }
            PopupManager.AddPopup("PurchaseProcessing", new object[] { activationCallback });
        }
        #endregion Public Methods

    }
}
