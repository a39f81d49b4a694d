/*
 * Shows the daily bonus reward card, adding up base and chance-card rewards into coin and bucks
 * totals and playing its show and hide animations. PopupAwake builds the animator manager.
 * SetPopupParams then fills the labels from DailyBonusRewardModel and stores the parent popup.
 * OnResourcesLoaded sets the chance-card sprite, starts the show animation and notifies the
 * parent. The collect button records stats, spawns collect effects, fades the modal and starts the
 * hide animation. OnCloseAnimationComplete finally destroys the object.
 */
using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.Models;
using CYNOVIA.DataModels;
using CYNOVIA.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CYNOVIA.UI
{
    public class DailyBonusRewardCardPopup : Popup
    {
        /// <summary>
        /// Totals kept from SetPopupParams for the collect step. They stay at their default of zero
        /// when a total is not positive, and a zero skips that currency's stats call and effect.
        /// </summary>
        private int _coinsForStats;
        private int _bucksForStats;

        [SerializeField]
        protected Animator _dailyBonusRewardAnimator;
        /// <summary>
        /// Created in PopupAwake around the serialized animator. Every later show or hide goes
        /// through it, so it must exist before OnResourcesLoaded or OnCollectButtonClicked runs.
        /// </summary>
        protected AnimatorManager _dailyBonusRewardAnimatorManager;

        [SerializeField]
        protected GameObject _coinsObject;
        [SerializeField]
        protected TmpTextFormatter _coinsText;
        [SerializeField]
        protected GameObject _bucksObject;
        [SerializeField]
        protected TmpTextFormatter _bucksText;
        [SerializeField]
        protected Image _chanceImage;
        [SerializeField]
        protected TextMeshProUGUI _chanceCopyText;

        /// <summary>
        /// Set from the first popup parameter; OnResourcesLoaded calls back into it.
        /// </summary>
        protected DailyBonusPopup _parentView;

        protected override void PopupAwake()
        {
            _dailyBonusRewardAnimatorManager = new AnimatorManager(_dailyBonusRewardAnimator);
        }

        protected override void SetPopupParams(object[] paramList)
        {
            DailyBonusRewardModel model = BaseModel<DailyBonusRewardModel>.Instance;
            // The cast throws if the first parameter is not a DailyBonusPopup, and indexing throws
            // on an empty list.
            _parentView = (DailyBonusPopup)paramList[0];

            // Base and chance-card rewards are pooled: id 1 adds to coins, id 3 adds to bucks, and
            // any other id is ignored. For example, base {1:100} plus chance {1:50, 3:2} gives 150
            // coins and 2 bucks.
            int coins = 0;
            int bucks = 0;

            if (model.baseReward != null)
            {
                foreach (RewardDataModel reward in model.baseReward)
                {
                    if (reward.id == 1)
                    {
                        coins += reward.quantity;
                    }
                    else if (reward.id == 3)
                    {
                        bucks += reward.quantity;
                    }
                }
            }

            if (model.chanceCardReward != null)
            {
                foreach (RewardDataModel reward in model.chanceCardReward)
                {
                    if (reward.id == 1)
                    {
                        coins += reward.quantity;
                    }
                    else if (reward.id == 3)
                    {
                        bucks += reward.quantity;
                    }
                }
            }

            // A zero total hides that currency's row instead of showing 0.
            if (coins > 0)
            {
                _coinsObject.SetActive(true);
                _coinsText.SetText((long)coins);
                _coinsForStats = coins;
            }
            else
            {
                _coinsObject.SetActive(false);
            }
            if (bucks > 0)
            {
                _bucksObject.SetActive(true);
                _bucksText.SetText((long)bucks);
                _bucksForStats = bucks;
            }
            else
            {
                _bucksObject.SetActive(false);
            }

            _chanceCopyText.SetText(model.chanceCardInfo.copy);
        }

        protected override void OnResourcesLoaded()
        {
            // The sprite is looked up by the chance card's asset name, so it can only be assigned
            // once resources have loaded.
            _chanceImage.sprite = _resourceManager.GetSprite("DailyBonusSpriteBook", BaseModel<DailyBonusRewardModel>.Instance.chanceCardInfo.asset);

            _dailyBonusRewardAnimatorManager.SetParameter("bShow", true);

            // The parent is notified as soon as the show animation starts, not when it finishes.
            _parentView.OnRewardComplete();
        }

        /// <summary>
        /// This method and the next two each play one sound-bank cue and change no state.
        /// </summary>
        public void OnOpenPropertyCard()
        {
            CYNOVIA.Audio.SoundManager.PlayFromSoundBank("propertycardflip");
        }

        public void OnChanceCardFlipped()
        {
            CYNOVIA.Audio.SoundManager.PlayFromSoundBank("chancecardflip");
        }

        public void OnFinalTotalAppear()
        {
            CYNOVIA.Audio.SoundManager.PlayFromSoundBank("dailybonustotal");
        }

        public void OnCollectButtonClicked()
        {
            CYNOVIA.Stats.Stat.DailyBonusCollectClicked();
            CYNOVIA.Stats.StatsManager.SetField("day", BaseModel<DailyBonusModel>.Instance.consecutiveDaysCount);

            if (_coinsForStats > 0)
            {
                CYNOVIA.Stats.Stat.DailyBonusCollectCoins(_coinsForStats);

                // Each currency gets its own effect prefab that flies from the input position to
                // the dashboard destination for its reward type. If the instance is not a
                // GameObject, the effect is skipped, but the stat has already been recorded.
                Object uiResource = _resourceManager.GetAsset("fx_coincollect");
                GameObject effectGO = Instantiate(uiResource) as GameObject;
                if (effectGO != null)
                {
                    CoinCollectEffect cef = effectGO.GetComponent<CoinCollectEffect>();
                    cef.UseInputPosition = true;
                    cef.SetDestinationPosition(Dashboard.BaseDashboardView.Instance.FindEffectDestination(cef.RewardType).position);
                    cef.OnCompleteEvent = "updatecoins";
                    cef.ShowEffect();
                }
            }

            if (_bucksForStats > 0)
            {
                CYNOVIA.Stats.Stat.DailyBonusCollectMonopolyBucks(_bucksForStats);

                Object uiResource = _resourceManager.GetAsset("fx_buckscollect");
                GameObject effectGO = Instantiate(uiResource) as GameObject;
                if (effectGO != null)
                {
                    CoinCollectEffect cef = effectGO.GetComponent<CoinCollectEffect>();
                    cef.UseInputPosition = true;
                    cef.SetDestinationPosition(Dashboard.BaseDashboardView.Instance.FindEffectDestination(cef.RewardType).position);
                    cef.OnCompleteEvent = "updatecoins";
                    cef.ShowEffect();
                }
            }

            EventManager.TriggerEvent("dashboardUpdateOnDisable", true);

            PopupManager.FadeModal();

            // Clearing bShow starts the hide animation. The object is destroyed only in
            // OnCloseAnimationComplete, so it stays alive until that is called.
            _dailyBonusRewardAnimatorManager.SetParameter("bShow", false);
        }

        public void OnCloseAnimationComplete()
        {
            DestroyAndCleanUp();
        }

        private void DestroyAndCleanUp()
        {
            Destroy(gameObject);
        }
    }
}
