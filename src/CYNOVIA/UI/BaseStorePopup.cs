/*
 * Base for store popups. It takes a store model as its first popup parameter and builds an
 * animator wrapper on awake. Once resources load, it fills its fields, shows the store animation
 * and pauses the popup queue. A purchase goes through BuyItem, which records the item and asks
 * StoresManager to show a processing popup, and then through OnPurchaseProcessingReady, which
 * sends the purchase and closes the popup. Teardown in CleanUpAndDestroy fires the shop-closed
 * event, clears the store, runs the close callback and destroys the game object.
 */
using CYNOVIA.PopupManagement;
using SyneMex.Events;
using System;

namespace CYNOVIA.UI {
    public class BaseStorePopup : Popup {
        /// <summary>
        /// Run by OnDestroyWindow and then cleared, so each assignment fires at most once.
        /// </summary>
        public Action _closeCallback;

        [UnityEngine.SerializeField]
        protected UnityEngine.Animator _storeAnimator;
        protected SyneMex.AnimationManagement.AnimatorManager _storeAnimatorManager;

        protected bool _closing = false;
        protected bool _awaitingConfirmation = false;

        protected CYNOVIA.DataModels.StoreDataModel store = null;
        protected CYNOVIA.DataModels.StoreItemDataModel _purchasedItem = null;

        protected bool _closedFromPurchase = false;

        protected CYNOVIA.Stores.StoresManager.ShopClosedEvent _onShopClosedEvent = null;

        /// <summary>
        /// Only the first parameter is read, and it is cast to StoreDataModel; a parameter of
        /// another type throws here, and an empty list leaves store unchanged.
        /// </summary>
        protected override void SetPopupParams(object[] paramList) {
            if (paramList.Length > 0) {
                this.store = (CYNOVIA.DataModels.StoreDataModel)paramList[0];
            }
        }

        protected override void OnResourcesLoaded() {
            Populate();
            this._storeAnimatorManager.SetParameter("bShow", true);
            // Nothing in this class releases the queue; OneItemPopup's dismiss button and
            // PurchaseProcessingPopup's cancel and fail handlers set it back to false.
            PopupManager.PausePopupQueue = true;
        }

        protected override void PopupAwake() {
            this._storeAnimatorManager = new SyneMex.AnimationManagement.AnimatorManager(_storeAnimator);
        }

        protected override void OnPopupEnable() {
            // Paired with StopListening in OnPopupDisable, so back presses reach the popup only
            // while it is enabled.
            EventManager.StartListening("backButtonPressed", this.OnBackButtonPressed);
        }

        protected override void OnPopupDisable() {
            EventManager.StopListening("backButtonPressed", this.OnBackButtonPressed);
        }

        protected void OnBackButtonPressed() {
            OnPopupCloseButtonClicked();
        }

        public virtual void OnCloseAnimationComplete() {

        }

        /// <summary>
        /// Sets Store Data
        /// </summary>
        public void SetStoreData(CYNOVIA.DataModels.StoreDataModel sdm) {
            this.store = sdm;
        }

        public void ClearStoreData() {
            store = null;
        }

        public void SetCloseCallback(Action callback) {
            this._closeCallback = callback;
        }

        public void OnDestroyWindow() {
            if (this._closeCallback != null) {
                this._closeCallback();
            }

            this._closeCallback = null;
        }

        public virtual void Populate() {
            //derivation of this class will hold onto data, animate in, and populate feilds
        }

        protected virtual void CloseWindow() {
            // Only marks the popup as closing; OneItemPopup overrides this with an animated close.
            this._closing = true;
        }

        protected virtual void CloseWithAnimation() {
            this._closing = true;
            this._storeAnimatorManager.SetParameter("bShow", false);
        }

        protected virtual void CleanUpAndDestroy() {

            if (this._onShopClosedEvent != null) {
                this._onShopClosedEvent();
            }

            this._onShopClosedEvent = null;

            // The store is cleared before the close callback runs, so the callback finds no store
            // data on this popup.
            ClearStoreData();
            OnDestroyWindow();

            UnityEngine.Object.Destroy(this.gameObject);
        }

        protected void OnPurchaseProcessingReady() {
            UnityEngine.Debug.Log("[BaseStorePopup] - OnPurchaseProcessingReady");
            // Relies on BuyItem having set _purchasedItem first; with no item set, this line
            // throws.
            CYNOVIA.Stores.StoresManager.PurchaseItemFromStore(this._purchasedItem.platformSpecificIdentifier, this._purchasedItem.offerId, this._purchasedItem.cost);
            // Set before closing so that OnPopupSoundClose skips the normal close sound after a
            // purchase.
            _closedFromPurchase = true;
            CloseWindow();
        }

        protected override void OnPopupSoundClose() {
            if (!_closedFromPurchase) {
                base.OnPopupSoundClose();
            }
        }

        /// <summary>
        /// Buys the item.
        /// </summary>
        /// <param name="item">Item.</param>
        protected void BuyItem(CYNOVIA.DataModels.StoreItemDataModel item) {
            // Sent even when a purchase is already pending, because it comes before the guard
            // below.
            EventManager.TriggerEvent("cancelCoinCountUp");

            // Blocks a second purchase while one is awaiting confirmation.
            if (this._awaitingConfirmation) {
                return;
            }

            this._purchasedItem = item;
            this._awaitingConfirmation = true;
            CYNOVIA.Stores.StoresManager.DisplayPurchaseProcessing(OnPurchaseProcessingReady, item); //Show Purchase Processing popup
            this.PlayButtonClickSound();
        }
    }
}
