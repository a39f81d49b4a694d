/*
 * Dashboard widget for the hot_offer store. When spawned, it looks up that store, starts a
 * per-second timer toward the store's expiry and shows the timer animation, or hides itself if no
 * such store exists. OnOneItemEnded hides the widget and stops the timer; it runs from the base
 * time-up callback and from the removeHotOfferWidget event.
 */
using System;
using SyneMex.Events;

namespace CYNOVIA.UI.Widget {
    public class OneItemWidgetView : BaseWidgetView {
        public const string ONE_ITEM_WIDGET_ID = "hotOffer";
        public const string REMOVE_ONE_ITEM_WIDGET = "removeHotOfferWidget";

        private const string ONE_ITEM_TIMED_CALL_ID = "hotOfferTimedCallId";

        private DateTime _expireTime;

        protected override void ManagedAwake() {
            base.ManagedAwake();
            // Hooked once on awake so the widget hides when the base timer reports that time is
            // up.
            this._timesUpCallback += OnOneItemEnded;
            this.widgetId = ONE_ITEM_WIDGET_ID;
        }

        protected override void OnManagedEnable() {
            base.OnManagedEnable();
            EventManager.StartListening(REMOVE_ONE_ITEM_WIDGET, OnOneItemEnded);
        }

        protected override void OnManagedDisable() {
            base.OnManagedDisable();
            EventManager.StopListening(REMOVE_ONE_ITEM_WIDGET, OnOneItemEnded);
        }

        public override void OnWidgetSpawnComplete() {
            base.OnWidgetSpawnComplete();

            DataModels.StoreDataModel store = SyneMex.ServerComs.Models.BaseModel<CYNOVIA.Models.StoreListModel>.Instance.GetStoreByType("hot_offer");
            if (store != null) {
                // Removed first so that a repeated spawn restarts the timed call from the new
                // expiry.
                this.RemoveProcess(ONE_ITEM_TIMED_CALL_ID);
                this._expireTime = store.GetExpireTime();
                this.AddTimedCall(ONE_ITEM_TIMED_CALL_ID, 1, UpdateTimerText);
                UpdateTimerText();
                _widgetAnimatorManager.SetParameter(AP_TIMER, true);
            }
            else {
                OnOneItemEnded();
            }
        }

        public override void OnWidgetClicked() {
            base.OnWidgetClicked();

            if (this._canClickWidget) {
                CYNOVIA.Stats.Stat.HotOfferWidgetClicked();
                global::CYNOVIA.Stores.StoresManager.DisplayStoreByType("hot_offer");
            }
        }

        public override bool TimeRemaining(out TimeSpan timeLeft) {
            DateTime currentTime = SyneMex.ServerComs.Utils.ServerTimeUtil.clientToServerDateTime(DateTime.UtcNow);
            timeLeft = this._expireTime - currentTime;
            // Returns true in every case; timeLeft goes negative once the expiry has passed.
            return true;
        }

        private void OnOneItemEnded() {
            this.RemoveProcess(ONE_ITEM_TIMED_CALL_ID);
            // Clears the text so no stale countdown remains while the hide animation plays.
            _timerText.text = string.Empty;
            _widgetAnimatorManager.SetParameter("bShow", false);
            _widgetAnimatorManager.SetParameter(AP_TIMER, false);
        }
    }
}
