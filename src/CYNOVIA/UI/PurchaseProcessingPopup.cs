/*
 * Overlay shown while a purchase is in progress. SetPopupParams stores an activation callback in a
 * static field, starts a 62-second timeout that calls Purchasing.OnPurchaseTimeout, and then
 * invokes the callback at once. While enabled, the popup listens for the purchase reward model,
 * for cancellation and for failure; each outcome removes the timeout and plays the hide animation.
 * When the hide animation completes, DestroyAndCleanUp tells the dashboard whether to block input,
 * clears the static callback and destroys the object.
 */
using MC.IAP;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.Utils;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Utils;
using System;
using UnityEngine;

namespace CYNOVIA.UI
{
    /// <summary>
    /// stand in for purchase processing popup.
    /// </summary>
    public class PurchaseProcessingPopup : Popup
    {
        public const float PURCHASE_TIME_OUT_TIME = 62f;
        public const string PURCHASE_TIME_OUT_CALL = "PurchaseProcessingTimeout";
        /// <summary>
        /// Compared in OnApplicationPause against the difference between two serverTimeNow
        /// readings.
        /// </summary>
        protected const long refreshTime = 120;
        
        [SerializeField]
        protected Animator _purchaseProcessingAnimator;

        protected AnimatorManager _purchaseProcessingAnimatorManager;
        protected bool _blockInputOnClose;
        /// <summary>
        /// Taken on awake and never updated, so OnApplicationPause measures the time since the
        /// popup appeared, not the length of the pause.
        /// </summary>
        protected long _popupAwakeTime = 0;

        /// <summary>
        /// Static, so every instance shares it, and it lasts until DestroyAndCleanUp clears it.
        /// </summary>
        private static Action _activationCallback = null;

        protected override void SetPopupParams(object[] paramList) {
            if (paramList.Length > 0) {
                PurchaseProcessingPopup._activationCallback = (Action)paramList[0];
            }
            Debug.Log("[PurchaseProcessingPopup] - Invoking on activation callback");

            // If no outcome arrives within 62 seconds, Purchasing.OnPurchaseTimeout runs; each
            // outcome handler removes this call first.
            AddDelayCall(PURCHASE_TIME_OUT_CALL, PURCHASE_TIME_OUT_TIME, Purchasing.OnPurchaseTimeout);

            if (PurchaseProcessingPopup._activationCallback != null) {
                Debug.Log("[PurchaseProcessingPopup] - Invoking non-null callback.");
                PurchaseProcessingPopup._activationCallback.Invoke();
            }
            else {
                Debug.Log("[PurchaseProcessingPopup] - Callback is null.");
            }
        }

        protected override void PopupAwake() {
            this._popupAwakeTime = (long)ServerTimeUtil.serverTimeNow();
            this._purchaseProcessingAnimatorManager = new AnimatorManager(_purchaseProcessingAnimator);
        }

        protected override void OnResourcesLoaded() {
            _purchaseProcessingAnimatorManager.SetParameter("bShow", true);
            _purchaseProcessingAnimatorManager.SetTrigger("tOpen");
        }

        protected override void OnPopupEnable() {
            BaseModel<PurchaseRewardModel>.Instance.AddListener(OnPurchaseConfirmed);
            Purchasing.AddOnPurchaseCanceledListener(OnPurchaseCanceled);
            Purchasing.AddOnPurchaseFailedListener(OnPurchaseFailed);
        }

        protected override void OnPopupDisable() {
            BaseModel<PurchaseRewardModel>.Instance.RemoveListener(OnPurchaseConfirmed);
            Purchasing.RemoveOnPurchaseCanceledListener(OnPurchaseCanceled);
            Purchasing.RemoveOnPurchaseFailedListener(OnPurchaseFailed);
        }

        public void OnApplicationFocus(bool hasFocus) {
            // Cleared on any focus change and added again only when focus returns, so no timeout
            // runs while the app is unfocused, and regaining focus restarts the full 62 seconds.
            RemoveProcess(PURCHASE_TIME_OUT_CALL);
            if (hasFocus) {
                AddDelayCall(PURCHASE_TIME_OUT_CALL, PURCHASE_TIME_OUT_TIME, Purchasing.OnPurchaseTimeout);
            }
        }

        public void PlayCloseAnim() {
            _purchaseProcessingAnimatorManager.SetParameter("bShow", false);
        }

        public void OnCloseAnimationComplete() {
            DestroyAndCleanUp();
        }

        public void OnPurchaseConfirmed() {
            RemoveProcess(PURCHASE_TIME_OUT_CALL);

            int status = BaseModel<PurchaseRewardModel>.Instance.status;

            // Only statuses 0 and 2 close the popup, with input blocked on close; any other status
            // still cancels the timeout but leaves the popup open.
            if (status == 2 || status == 0) {
                //Success!
                this._blockInputOnClose = true;
                PlayCloseAnim();
            }
        }

        public void OnPurchaseCanceled() {
            RemoveProcess(PURCHASE_TIME_OUT_CALL);
            Debug.Log("PurchaseProcessingPopup - Purchase Canceled!");
            // Unpaused before the destroyed check, so the popup queue resumes even when this popup
            // is already gone.
            PopupManager.PausePopupQueue = false;

            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // callbacks that arrive late stop here.
            if (this == null) {
                Debug.Log("PurchaseProcessingPopup - Callback recieved while destroyed.");
                return;
            }

            this._blockInputOnClose = false;
            PlayCloseAnim();
        }

        public void OnPurchaseFailed(string error) {
            RemoveProcess(PURCHASE_TIME_OUT_CALL);
            Debug.Log("PurchaseProcessingPopup - Purchase Failed! = " + error);
            PopupManager.PausePopupQueue = false;

            if (this == null) {
                Debug.Log("PurchaseProcessingPopup - Callback recieved while destroyed.");
                return;
            }

            this._blockInputOnClose = false;
            PlayCloseAnim();
        }

        private void OnApplicationPause(bool isPaused) {
            if (!isPaused) {
                long currentTimer = (long)ServerTimeUtil.serverTimeNow();
                long backgroundedTime = currentTimer - this._popupAwakeTime;

                Debug.Log("PurchaseProcessingPopup - Backgrounded for " + backgroundedTime + " seconds");

                // For example, an awake time of 1000 and a resume time of 1150 give 150, which is
                // above 120, so a player refresh is sent; OnRefreshPlayer then closes the popup
                // without blocking input.
                if (backgroundedTime > 0 && backgroundedTime > refreshTime) {
                    ServerRefreshUtil.SendRefreshRequest(OnRefreshPlayer, new string[] { "player" });
                }
            }
        }

        private void OnRefreshPlayer() {
            Debug.Log("PurchaseProcessingPopup - Player Refreshed");

            if (this == null) {
                Debug.Log("PurchaseProcessingPopup - Callback recieved while destroyed.");
                return;
            }

            this._blockInputOnClose = false;
            PlayCloseAnim();
        }

        private void DestroyAndCleanUp() {
            // True after a confirmed purchase; false after a cancel, a failure or a refresh.
            EventManager.TriggerEvent("dashboardBlockInput", _blockInputOnClose);

            PurchaseProcessingPopup._activationCallback = null;

            UnityEngine.Object.Destroy(this.gameObject);
        }
    }
}
