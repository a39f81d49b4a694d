/*
 * Store popup for a single offer. Populate shows the store's first item with its coins,
 * multiplier, price and an expiry timer, and once the offer has expired the buy button only closes
 * the popup. Populate first runs from the base OnResourcesLoaded. It runs a second time through
 * OnLoadComplete when PopupStart or OnResourcesLoaded finds _loadingComplete already set. Closing
 * plays the store hide animation, and destruction waits for OnCloseAnimationComplete.
 */
using CYNOVIA.UI.Utils;
using SyneMex.Events;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI
{
    public class OneItemPopup : BaseStorePopup
    {
        private const string TIMED_CALL_ID = "timerUpdate";
        private const string AP_TIMER = "bTimer";

        [SerializeField]
        protected TMP_Text expirationLabel;
        [SerializeField]
        protected TMP_Text title;
        [SerializeField]
        protected TMP_Text description;
        [SerializeField]
        protected TMP_Text multiplier;

        [SerializeField]
        protected CYNOVIA.Utils.TmpCreditsTextFormatter itemStrikeCoins = null;
        [SerializeField]
        protected CYNOVIA.Utils.TmpCreditsTextFormatter itemCoins = null;
        [SerializeField]
        protected CYNOVIA.Utils.TmpTextFormatter itemPrice = null;
        [SerializeField]
        protected Image itemIcon = null;

        [SerializeField]
        protected TMP_Text claimButtonText;

        [SerializeField]
        protected GameObject timerObject;

        private CYNOVIA.DataModels.StoreItemDataModel _item = null;
        private DateTime _expireTime;
        /// <summary>
        /// Set at the end of OnResourcesLoaded. If PopupStart runs after that, it populates again;
        /// if PopupStart runs first, it does nothing.
        /// </summary>
        private bool _loadingComplete = false;
        private bool _expired = false;

        public void OnPurchaseButtonClicked() {
            // Once UpdateTimerText has marked the offer expired, this button (then labelled OK)
            // closes the popup instead of buying.
            if (_expired) {
                CloseWindow();
            }
            else {
                BuyItem(_item);
            }
        }

        public void OnDismissButtonClicked() {
            // Releases the queue that the base OnResourcesLoaded paused.
            CYNOVIA.PopupManagement.PopupManager.PausePopupQueue = false;
            CloseWindow();
        }

        protected override void OnResourcesLoaded() {
            base.OnResourcesLoaded();

            _storeAnimatorManager.SetParameter(AP_TIMER, true);

            if (this._loadingComplete) {
                this.OnLoadComplete();
            }

            this._loadingComplete = true;
        }

        protected override void PopupStart() {
            base.PopupStart();

            if (this._loadingComplete) {
                this.OnLoadComplete();
            }
        }

        public override void Populate() {
            title.SetText(store.GetThemeStoreName());

            // An empty items collection throws here, before the null check below.
            _item = store.items[0];
            if (_item != null) {
                if (itemStrikeCoins != null) {
                    itemStrikeCoins.SetText((long)_item.GetStrikeThruAmount());
                }
                if (itemCoins != null) {
                    itemCoins.SetText((long)_item.GetRewardAmount());
                }
                if (multiplier != null) {
                    multiplier.SetText(_item.multiplierText);
                }
                if (itemPrice != null) {
                    itemPrice.SetText(_item.cost);
                }

                // Expiry tracking is set up only when the label is assigned; without it, _expired
                // stays false and the offer never ends in this popup.
                if (expirationLabel != null) {
                    this._expireTime = this.store.GetExpireTime();

                    if (store.shopTheme.showTimer) {
                        timerObject.SetActive(true);
                        // With the timer shown, the countdown text is refreshed by a timed call
                        // every second.
                        AddTimedCall(TIMED_CALL_ID, 1, UpdateTimerText);
                    }
                    else {
                        DateTime currentTime = SyneMex.ServerComs.Utils.ServerTimeUtil.clientToServerDateTime(DateTime.UtcNow);
                        TimeSpan timeLeft = _expireTime - currentTime;
                        timerObject.SetActive(false);
                        // A hidden timer needs only one call just after expiry. For example, an
                        // offer ending in 90 seconds gets a call at 91 seconds, which takes the
                        // expired branch. An offer that has already expired gives a negative
                        // delay, but the UpdateTimerText call below marks it expired at once.
                        AddTimedCall(TIMED_CALL_ID, (float)timeLeft.TotalSeconds + 1, UpdateTimerText);

                    }
                    // Runs immediately so the label and the expired state are correct before the
                    // first timed call.
                    UpdateTimerText();
                }
            }
        }

        protected override void CloseWindow() {
            // Replaces the base close, which only sets a flag, with the hide animation;
            // CleanUpAndDestroy then waits for OnCloseAnimationComplete.
            base.CloseWithAnimation();
        }

        public override void OnCloseAnimationComplete() {
            CleanUpAndDestroy();
        }

        private void UpdateTimerText() {
            // Compares against server-adjusted time so the countdown matches the expiry taken from
            // the store data.
            DateTime currentTime = SyneMex.ServerComs.Utils.ServerTimeUtil.clientToServerDateTime(DateTime.UtcNow);
            TimeSpan timeLeft = _expireTime - currentTime;
            if (timeLeft.TotalSeconds > 0) {
                if (store.shopTheme.showTimer) {
                    expirationLabel.SetText("Ends in " + TimeFormatUtil.FormatTime(timeLeft));

                }
            }
            else {
                _expired = true;
                if (store.shopTheme.showTimer) {
                    expirationLabel.SetText("Expired");
                }
                claimButtonText.SetText("OK");
                itemPrice.Text.SetText("Offer Ended.");
                // Stops the timed call so the expired state is applied only once.
                RemoveProcess(TIMED_CALL_ID);
            }
        }

        private void OnLoadComplete() {
            this.Populate();
        }

        protected override void CleanUpAndDestroy() {
            this._item = null;
            base.CleanUpAndDestroy();
        }
    }
}
