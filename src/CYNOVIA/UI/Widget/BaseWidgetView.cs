/*
 * Base for timed lobby widgets: an AnimatorManager drives the show, pulse and idle states, and a
 * subclass supplies the countdown through TimeRemaining. UpdateTimerText formats the time left,
 * starts the pulse in the last five minutes and calls _timesUpCallback when time runs out. The
 * global hideWidget event toggles the show bool. OnCloseAnimationComplete unregisters the widget
 * from WidgetManager and destroys it unless it is only hiding.
 */
using System;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using CYNOVIA.Audio;

namespace CYNOVIA.UI.Widget
{
    using ProcessManagement;
    using UnityEngine;
    using TMPro;
    using System.Collections.Generic;
    using Utils;

    public class BaseWidgetView : ManagedMonoBehaviour
    {
        public const float NOTIFICATION_TIME_DELAY = 1200f; // 20 minutes
        public const string HIDE_WIDGET = "hideWidget";

        [System.NonSerialized]
        public string widgetId;

        [SerializeField] protected Animator _widgetAnimator;
        [SerializeField] protected TMP_Text _timerText;

        [Space(15f)]
        [Header("Widget Testing Flag (Make sure it is turned off when checking in changes)")]
        [SerializeField] protected bool _testing;

        [Header("Idle Animation Loop Time (in seconds)")]
        [SerializeField] protected float _idleAnimLoopTime;

        protected const string AP_TIMER = "bTimer",
                               AP_NOTIFICATION = "bNotification",
                               AP_PULSE = "bPulse",
                               AP_IDLE = "tIdle";
        private const string DELAYED_SPAWN_ID = "delaySpawnId",
                             IDLE_ANIMATION_TIMER_ID = "idleAnimationTimerId";
        /// <summary>
        /// Seconds left when the pulse starts: a timer at 240 s pulses, while one at 301 s doesn't.
        /// </summary>
        private const double START_TIMER_PULSE = 300d;

        /// <summary>
        /// Takes the first widgetClicked listener's reply and stays unchanged when there is no
        /// reply.
        /// </summary>
        protected bool _canClickWidget = true;

        protected AnimatorManager _widgetAnimatorManager;
        /// <summary>
        /// True while hidden through hideWidget; stops OnCloseAnimationComplete from destroying the
        /// widget.
        /// </summary>
        protected bool _hiding;

        protected TimesUp _timesUpCallback;

        protected delegate void TimesUp();

        private void OnHideWidget(object[] paramList)
        {
            _hiding = (bool)paramList[0];
            _widgetAnimatorManager.SetParameter("bShow", !_hiding);
        }

        private void TriggerIdleAnimation()
        {
            _widgetAnimatorManager.SetTrigger(AP_IDLE);
        }

        protected override void ManagedAwake()
        {
            // Clears the testing flag on awake, whatever the inspector holds.
            _testing = false;

            _widgetAnimatorManager = new AnimatorManager(_widgetAnimator);
        }

        protected override void ManagedStart()
        {
            if (_widgetAnimator != null)
            {
                // Evaluates the animator with zero elapsed time so its initial state applies
                // before bShow is set.
                _widgetAnimator.Update(0.0f);
            }

            _widgetAnimatorManager.SetParameter("bShow", true);
        }

        protected override void OnManagedEnable()
        {
            EventManager.StartListening(HIDE_WIDGET, OnHideWidget);
        }

        protected override void OnManagedDisable()
        {
            string idleAnimationTimerId = widgetId + IDLE_ANIMATION_TIMER_ID;
            RemoveProcess(idleAnimationTimerId);

            EventManager.StopListening(HIDE_WIDGET, OnHideWidget);
        }

        protected virtual void UpdateTimerText()
        {
            TimeSpan timeLeft;
            // Does nothing when TimeRemaining reports no timer; subclasses must override
            // TimeRemaining, because the base throws.
            if (TimeRemaining(out timeLeft))
            {
                if (timeLeft.TotalSeconds > 0) // Collection available
                {
                    if(timeLeft.TotalSeconds <= START_TIMER_PULSE && !_widgetAnimatorManager.GetBoolParameter(AP_PULSE))
                    {
                        _widgetAnimatorManager.SetParameter(AP_PULSE, true);
                    }

                    _timerText.text = TimeFormatUtil.FormatTime(timeLeft);
                }
                else //Timer End
                {
                    _widgetAnimatorManager.SetParameter(AP_PULSE, false);

                    if (_timesUpCallback != null)
                    {
                        _timesUpCallback();
                    }
                }
            }
        }

        public virtual bool TimeRemaining(out TimeSpan timeLeft)
        {
            throw new NotImplementedException();
        }

        public virtual void OnWidgetSpawnComplete()
        {
            // A non-positive loop time turns the idle animation off.
            if (_idleAnimLoopTime <= 0f)
            {
                return;
            }

            var idleAnimationTimerId = widgetId + IDLE_ANIMATION_TIMER_ID;
            // Removes the old timer first, so repeated spawn completions leave a single idle
            // timer.
            RemoveProcess(idleAnimationTimerId);
            AddTimedCall(idleAnimationTimerId, _idleAnimLoopTime, TriggerIdleAnimation);

        }

        public virtual void OnCloseAnimationComplete()
        {
            if (!_hiding)
            {
                WidgetManager.RemoveWidget(widgetId, transform.parent);

                // Clean up
                DestroyAndCleanup();
            }
        }

        public virtual void OnWidgetClicked()
        {
            SoundManager.PlayFromSoundBank("buttonclick");
            // The click sound plays even when a dialog blocks the click.
            if(DialogManager.DialogSequenceActive)
            {
                return;
            }

            // Only the first result's first value is read, and it is cast to bool.
            List<object[]> canCollectResult = EventManager.TriggerEventWithResult("widgetClicked");
            if(canCollectResult.Count > 0)
            {
                _canClickWidget = (bool) canCollectResult[0][0];
            }
        }

        public void CloseWidget()
        {
            DestroyAndCleanup();
        }

        protected void DestroyAndCleanup()
        {
            Destroy(this.gameObject);
        }
    }
}
