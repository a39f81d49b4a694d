/*
 * Drives the tycoon-mode trophy widget: an XP bar held in the animator's Blend parameter, a trophy
 * count, a coin reward and a season countdown. Global events feed it. UPDATE_TYCOON_TROPHY_DATA
 * animates the bar toward the model's progress through ManagedUpdate. TROPHIES_EARNED fills the
 * bar and plays the completion animation, then, after a delay tied to the effect's length, shows
 * the new count and refreshes coins; while that delay runs, _trophiesEarned holds back progress
 * updates. A timed call refreshes the countdown, which shows only in the season's last hour, and
 * season end hides the widget.
 */
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.ProcessManagement;
using CYNOVIA.Stats;
using CYNOVIA.UI.Widget;
using CYNOVIA.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using UnityEngine;

namespace CYNOVIA.UI.TycoonMode
{
    [Serializable]
    public class TycoonTrophyWidgetView : BaseWidgetView
    {
        public const string TROPHY_WIDGET_ID = "tycoon";
        public const string UPDATE_TYCOON_TROPHY_DATA = "refreshTycoonTrophyData";
        public const string TROPHIES_EARNED = "trophiesEarned";
        public const string TROPHY_WIDGET_SPAWN_COMPLETE = "trophyWidgetSpawnComplete";

        private const string TROPHY_WIDGET_TIMED_CALL_ID = "trophyWidgetTimedCallId";
        /// <summary>
        /// Subtracted from the effect's duration so the follow-up runs before the effect ends; a
        /// 2.0 s effect gives a 1.5 s delay.
        /// </summary>
        private const float COMPLETE_FX_DURATION_OFFSET = 0.5f;
        private const string TROPHY_COMPLETE_FX = "trophyCompleteFx";

        /// <summary>
        /// Animator parameter names: a fill flag, a completion trigger and the bar's blend value.
        /// </summary>
        private const string AP_TROPHY_FILL = "bFill";
        private const string AP_TROPHY_COMPLETE = "tComplete";
        private const string AP_BLEND = "Blend";

        [SerializeField]
        private TmpTextFormatter _trophyCountText;
        [SerializeField]
        private TmpTextFormatter _coinRewardText;
        [SerializeField]
        private float _xpBarStepAmount;
        [SerializeField]
        private float _sparkleStopThreshold;
        [SerializeField]
        private ParticleSystem _completeFx;

        private bool _playXPBarAnimation;
        private float _targetXpPercent;

        private bool _trophiesEarned;
        private int _currentTrophyCount;

        private bool _countUpCoins;
        
        public float XpBarProgress
        {
            // The animator parameter is the only store of bar progress; no separate field holds
            // it.
            get { return _widgetAnimatorManager.GetFloatParameter(AP_BLEND); }
            set
            {
                _widgetAnimatorManager.SetParameter(AP_BLEND, value);

                value = (float)Math.Floor(100f * value) / 100f;
            }
        }

        protected override void ManagedAwake()
        {
            base.ManagedAwake();

            // When the base class's countdown runs out, OnSeasonEnded handles it.
            _timesUpCallback += OnSeasonEnded;

            widgetId = TROPHY_WIDGET_ID;

            XpBarProgress = TycoonModeModel.Instance.TrophyProgress;

            _currentTrophyCount = TycoonModeModel.Instance.trophyCount;
            // A count of zero shows blank text rather than 0.
            _trophyCountText.SetText(_currentTrophyCount > 0 ? _currentTrophyCount.ToString() : string.Empty);

            // Asks for the leaderboard only during a season, and only when no top players are
            // cached.
            if(TycoonModeModel.Instance.SeasonActive &&  TycoonModeLeaderboardModel.Instance.topPlayers == null)
            {
                RequestLeaderboard();
            }
        }

        protected override void OnManagedEnable()
        {
            base.OnManagedEnable();

            // Listeners added here are removed in OnManagedDisable, so a disabled widget ignores
            // both events.
            EventManager.StartListening(UPDATE_TYCOON_TROPHY_DATA, UpdateData);
            EventManager.StartListening(TROPHIES_EARNED, OnTrophiesEarned);
        }

        protected override void OnManagedDisable()
        {
            base.OnManagedDisable();

            EventManager.StopListening(UPDATE_TYCOON_TROPHY_DATA, UpdateData);
            EventManager.StopListening(TROPHIES_EARNED, OnTrophiesEarned);
        }

        public override void OnWidgetSpawnComplete()
        {
            base.OnWidgetSpawnComplete();

            // Clears any earlier timer under this id before a new one is registered.
            RemoveProcess(TROPHY_WIDGET_TIMED_CALL_ID);

            if (TycoonModeModel.Instance.season != null)
            {
                EventManager.TriggerEvent(TROPHY_WIDGET_SPAWN_COMPLETE);

                AddTimedCall(TROPHY_WIDGET_TIMED_CALL_ID, 1.0f, UpdateTimerText);

                // Also called directly, so the countdown is current without waiting for the timed
                // call.
                UpdateTimerText();
            }
            else
            {
                // Without a season, the widget and its timer are hidden.
                _widgetAnimatorManager.SetParameter("bShow", false);
                _widgetAnimatorManager.SetParameter(AP_TIMER, false);
            }
        }

        public override void OnWidgetClicked()
        {
            base.OnWidgetClicked();

            if (_canClickWidget)
            {
                Stat.TycoonModeWidgetClicked();
                PopupManager.AddPopup("TycoonHubPopupData", TycoonHubTab.Rewards);
            }
        }

        public override void ManagedUpdate()
        {
            // UpdateData sets this flag and AnimateXpBar clears it, disabling updates when the bar
            // is done.
            if (_playXPBarAnimation)
            {
                AnimateXpBar();
            }
        }

        public override void OnCloseAnimationComplete()
        {
            RemoveProcess(TROPHY_COMPLETE_FX);

            base.OnCloseAnimationComplete();
        }

        private void AnimateXpBar()
        {
            float updatedAmount = XpBarProgress;

            // Stop condition, reached on the frame after the bar has been clamped to the target.
            if (updatedAmount >= _targetXpPercent)
            {
                _widgetAnimatorManager.SetParameter(AP_TROPHY_FILL, false);

                _playXPBarAnimation = false;

                updatedAmount = _targetXpPercent;
                // Truncated to a whole percent: 0.657 becomes 65.
                StatsManager.TycoonXPPercent = (int)(_targetXpPercent * 100);
                DisableUpdate();
            }
            else
            {
                // Moves _xpBarStepAmount per second whatever the frame rate; with 0.5 the bar goes
                // from 0.2 to 0.6 in 0.8 s.
                updatedAmount += (_xpBarStepAmount * Time.deltaTime);

                XpBarProgress = updatedAmount > _targetXpPercent ? _targetXpPercent : updatedAmount;
            }
        }

        private void OnTrophiesEarned(object[] paramList)
        {
            if (paramList.Length > 0)
            {
                // The flag is inverted: passing true sets coins later without counting up, unless
                // the player is at max level. With no parameters the previous value stays.
                _countUpCoins = !(bool)paramList[0];
            }

            // Removes any pending finish call from an earlier earning before a new one is
            // scheduled.
            RemoveProcess(TROPHY_COMPLETE_FX);

            // Holds back UpdateData until OnCompleteFxFinished, so progress updates cannot animate
            // the bar while it shows full.
            _trophiesEarned = true;
            _playXPBarAnimation = false;
            _widgetAnimatorManager.SetParameter(AP_TROPHY_FILL, false);
            XpBarProgress = 1;
            _widgetAnimatorManager.SetTrigger(AP_TROPHY_COMPLETE);
            _coinRewardText.SetText(TycoonModeTrophiesEarnedModel.Instance.CoinReward);

            AddDelayCall(TROPHY_COMPLETE_FX, _completeFx.main.duration - COMPLETE_FX_DURATION_OFFSET, OnCompleteFxFinished);

            // The new count is stored here and shown only when the effect finishes.
            _currentTrophyCount = TycoonModeModel.Instance.trophyCount;
        }

        private void OnCompleteFxFinished()
        {
            _trophyCountText.SetText(_currentTrophyCount > 0 ? _currentTrophyCount.ToString() : string.Empty);

            EventManager.TriggerEvent("trophiesEarnedFXComplete");

            _trophiesEarned = false;
            // Snaps the bar to the model's remaining progress, with no fill animation.
            XpBarProgress = TycoonModeModel.Instance.TrophyProgress;

            // At max level, or when counting up was asked for, coins refresh through updatecoins;
            // otherwise credits are pushed straight to the slot game.
            if (PlayerModel.Instance.IsMaxLevel || _countUpCoins)
            {
                EventManager.TriggerEvent("updatecoins");
            }
            else if (!_countUpCoins)
            {
                // set coins without the counting up for the coins
                EventManager.TriggerEvent("slotGameUpdateCredits", PlayerModel.Instance.credits);
            }

            _countUpCoins = false;
        }

        private void UpdateData()
        {
            // Ignored outside a season and while a trophy completion is showing.
            if (TycoonModeModel.Instance.SeasonActive && !_trophiesEarned)
            {
                _targetXpPercent = TycoonModeModel.Instance.TrophyProgress;
                // The bar only animates upward; a target at or below the current value leaves it
                // untouched.
                if (XpBarProgress < _targetXpPercent)
                {
                    _widgetAnimatorManager.SetParameter(AP_TROPHY_FILL, true);
                    _playXPBarAnimation = true;
                    EnableUpdate();
                }
            }
        }

        private void RequestLeaderboard()
        {
            Dictionary<string, string> requestData = new Dictionary<string, string>();
            requestData.Add("playerId", PlayerModel.Instance.id.ToString());

            ServerRequestUtil.Send(
                "tycoonLeaderboard", 
                requestData,
                null,
                null
            );
        }

        protected override void UpdateTimerText()
        {
            if (TycoonModeModel.Instance.season == null)
            {
                RemoveProcess(TROPHY_WIDGET_TIMED_CALL_ID);
                return;
            }
            
            TimeSpan timeSpan;
            
            // The timer is shown and updated only in the final hour: with 45 minutes left it
            // updates, with 3 hours left nothing happens.
            if (TimeRemaining(out timeSpan) && (timeSpan.TotalHours <= 1f))
            {
                // Set only when not already on.
                if (!_widgetAnimatorManager.GetBoolParameter(AP_TIMER))
                {
                    _widgetAnimatorManager.SetParameter(AP_TIMER, true);
                }
                
                base.UpdateTimerText();
            }
        }
        
        public override bool TimeRemaining(out TimeSpan timeLeft)
        {
            // Without a season this returns false with a zero span.
            timeLeft = TycoonModeModel.Instance.season != null ? TycoonModeModel.Instance.season.TimeTilSeasonEnd : new TimeSpan();
            return TycoonModeModel.Instance.season != null;
        }

        private void OnSeasonEnded()
        {
            // Stops the countdown, announces the season end globally, then hides the widget and
            // its timer.
            RemoveProcess(TROPHY_WIDGET_TIMED_CALL_ID);

            EventManager.TriggerEvent("tycoonSeasonEnded");
            
            _widgetAnimatorManager.SetParameter("bShow", false);
            _widgetAnimatorManager.SetParameter(AP_TIMER, false);
        }
    }
}
