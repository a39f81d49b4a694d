/*
 * Fills one day tile of the daily bonus popup. It shows the day number and the minimum coin and
 * bucks amounts that day offers, and marks the tile collected or not against the current day
 * count. Initialize must run first, because it builds the animator manager and stores the model,
 * parent and count used by DisplayInfo. ShowComplete plays the tile transition. TriggerChancePopup
 * hands control back to the parent popup.
 */
using SyneMex.AnimationManagement;
using CYNOVIA.ProcessManagement;
using CYNOVIA.DataModels;
using CYNOVIA.Utils;
using UnityEngine;

namespace CYNOVIA.UI
{
    public class DailyBonusTile : ManagedMonoBehaviour
    {
        private const int COINS_ID = 1;
        private const int BUCKS_ID = 3;
        /// <summary>
        /// Days at or past this value get a "+" after the number, so day 5 reads "5+" and day 4
        /// reads "4".
        /// </summary>
        private const int PLUS_DAY = 5;

        protected AnimatorManager _dailyBonusTileAnimatorManager;

        protected DailyBonusPopup _parentView;
        protected DailyBonusCardDataModel _model;

        private const string AP_COLLECTED = "bCollected";
        private const string AP_TRANSITION = "tTransition";

        /// <summary>
        /// The count passed in by the parent. DisplayInfo compares each tile's day against it to
        /// set the collected state.
        /// </summary>
        protected int _daysCount;

        [SerializeField]
        protected Animator _dailyBonusTileAnimator;
        [SerializeField]
        protected TmpTextFormatter _dayText;
        [SerializeField]
        protected GameObject _coinsObject;
        [SerializeField]
        protected TmpCreditsTextFormatter _coinsAmountText;
        [SerializeField]
        protected GameObject _bucksObject;
        [SerializeField]
        protected TmpCreditsTextFormatter _bucksAmountText;

        /// <summary>
        /// Must run before DisplayInfo or ShowComplete, since it creates the animator manager they
        /// both use.
        /// </summary>
        public void Initialize(DailyBonusPopup parentView, DailyBonusCardDataModel dbm, int daysCount)
        {
            _dailyBonusTileAnimatorManager = new AnimatorManager(_dailyBonusTileAnimator);
            _parentView = parentView;
            _model = dbm;
            _daysCount = daysCount;
        }

        public void DisplayInfo()
        {
            _dayText.SetText(_model.day);
            if (_model.day >= PLUS_DAY)
            {
                _dayText.Text.text += "+";
            }

            if (_model.chanceCard)
            {
            }
            else
            {
                // Adds the min of every possibility per currency, so two coin entries with min 100
                // and 200 display 300. Totals are kept as long.
                long coins = 0;
                long bucks = 0;
                for (int i = 0; i < _model.possibilities.Length; i++)
                {
                    if (_model.possibilities[i].id == COINS_ID)
                    {
                        coins += _model.possibilities[i].min;
                    }
                    if (_model.possibilities[i].id == BUCKS_ID)
                    {
                        bucks += _model.possibilities[i].min;
                    }
                }

                if (coins > 0)
                {
                    _coinsObject.SetActive(true);
                    _coinsAmountText.SetText(coins);
                }
                else
                {
                    _coinsObject.SetActive(false);
                }
                if (bucks > 0)
                {
                    _bucksObject.SetActive(true);
                    _bucksAmountText.SetText(bucks);
                }
                else
                {
                    _bucksObject.SetActive(false);
                }

                // Days below the count are marked collected. With a count of 3, days 1 and 2 show
                // collected, and day 3 onward do not.
                if (_model.day >= _daysCount)
                {
                    _dailyBonusTileAnimatorManager.SetParameter(AP_COLLECTED, false);
                }
                else
                {
                    _dailyBonusTileAnimatorManager.SetParameter(AP_COLLECTED, true);
                }
            }
        }

        public void ShowComplete()
        {
            // Fires the transition trigger, then plays the token sound.
            _dailyBonusTileAnimatorManager.SetTrigger(AP_TRANSITION);

            CYNOVIA.Audio.SoundManager.PlayFromSoundBank("movetoken");
        }

        /// <summary>
        /// Only forwards to the parent's OnDayDisplaycomplete; the tile itself keeps no state for
        /// this.
        /// </summary>
        public void TriggerChancePopup()
        {
            _parentView.OnDayDisplaycomplete();
        }
    }
}
