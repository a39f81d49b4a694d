/*
 * Runs the dashboard widget for the starter-pack store offer. When the widget finishes spawning,
 * it reads the offer's expiry, shows the countdown and refreshes it once a second through a timed
 * call. If no offer exists, or the base timer or the removal event fires, it stops the timed call,
 * clears the text and hides the widget. Clicks open the starter-pack store, but only while the
 * base class allows clicking.
 */
using SyneMex.Events;

using System;

using UnityEngine;

using TMPro;

using CYNOVIA.UI.Dashboard;

using SyneMex.ServerComs.Utils;

using CYNOVIA.Models;
using CYNOVIA.Utils;
using CYNOVIA.Stats;
using CYNOVIA.Audio;

using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;
using CYNOVIA.Stores;
using CYNOVIA.UI.Utils;


namespace CYNOVIA.UI.Widget
{
    public class StarterPackWidgetView : BaseWidgetView
    {
        public const string STARTER_PACK_WIDGET_ID = "starterPack";
        public const string REMOVE_STARTER_PACK_WIDGET = "removeStarterPackWidget";

        const string STARTER_PACK_TIMED_CALL_ID = "starterPackTimedCallId";

        DateTime _expireTime;

        protected override void ManagedAwake()
        {
            base.ManagedAwake();

            // The base class calls _timesUpCallback when the countdown runs out, which hides the
            // widget the same way as the removal event.
            _timesUpCallback += OnStarterPackEnded;
            widgetId = STARTER_PACK_WIDGET_ID;
        }

        protected override void OnManagedEnable()
        {
            base.OnManagedEnable();

            EventManager.StartListening(REMOVE_STARTER_PACK_WIDGET, OnStarterPackEnded);
        }

        protected override void OnManagedDisable()
        {
            base.OnManagedDisable();

            EventManager.StopListening(REMOVE_STARTER_PACK_WIDGET, OnStarterPackEnded);
        }

        public override void OnWidgetSpawnComplete()
        {
            base.OnWidgetSpawnComplete();

            var starter = StoreListModel.Instance.GetStoreByType("starter_pack");

            if(starter != null)
            {
                // Removes any earlier timed call first, so a second spawn doesn't leave two
                // ticking.
                RemoveProcess(STARTER_PACK_TIMED_CALL_ID);
                _expireTime = starter.GetExpireTime();
                AddTimedCall(STARTER_PACK_TIMED_CALL_ID, 1f, UpdateTimerText);
                // Called once straight away so the text is correct before the first one-second
                // tick.
                UpdateTimerText();
                _widgetAnimatorManager.SetParameter(AP_TIMER, true);
            }
            else
            {
                OnStarterPackEnded();
            }
        } // OnWidgetSpawnComplete

        public override void OnWidgetClicked()
        {
            base.OnWidgetClicked();

            if(_canClickWidget)
            {
                Stat.ClickedFlashsale();
                Stat.StarterPackWidgetClicked();
                StoresManager.DisplayStoreByType("starter_pack");
            }
        } // OnWidgetClicked

        public override bool TimeRemaining(out TimeSpan timeLeft)
        {
            // Client UTC is converted to server time before subtracting. For example, an expiry 30
            // seconds ahead on the server clock gives 30 seconds. After expiry the span is
            // negative, yet the method still returns true.
            var timeNow = ServerTimeUtil.clientToServerDateTime(DateTime.UtcNow);
            timeLeft = _expireTime - timeNow;
            return true;
        } // TimeRemaining

        void OnStarterPackEnded()
        {
            RemoveProcess(STARTER_PACK_TIMED_CALL_ID);
            _timerText.text = String.Empty;
            _widgetAnimatorManager.SetParameter("bShow", false);
            _widgetAnimatorManager.SetParameter(BaseWidgetView.AP_TIMER, false);
        } // OnStarterPackEnded
    } // StarterPackWidgetView
} // MC.UI.Widget
