/*
 * Runs the level-up popup: once resources load it fills the reward widgets from the LevelUpModel
 * singleton, logs impressions and opens the animator through the "bShow" parameter. The Collect,
 * OK and play-now actions all end in CloseLevelUp, which only clears "bShow".
 * OnCloseAnimationComplete then finishes the flow: it fires events, launches collect effects from
 * positions saved at the Collect click, may switch to the slot loading state, and destroys the
 * popup. The reward and _playSlot flags carry state from setup and clicks through to that final
 * step, and PopupAwake must run first because it builds the animator manager every later step
 * uses.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using CYNOVIA.Audio;
using CYNOVIA.DataModels;
using CYNOVIA.FTUE;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.Stats;
using CYNOVIA.StateMachine;
using CYNOVIA.UI.Dashboard;
using CYNOVIA.UI.Utils;
using CYNOVIA.Utils;

using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;

namespace CYNOVIA.UI
{
    public class LevelUpPopup : Popup
    {
        /// <summary>
        /// COLLECT is fired as an animator trigger when Collect is clicked, and NEW_SLOT is a bool
        /// parameter that selects the new-slot variant of the animation.
        /// </summary>
        private const string COLLECT = "tCollect";
        private const string NEW_SLOT = "bNewSlot";

        [SerializeField] protected Animator _animator;

        [SerializeField] protected GameObject _coinRewardObject;
        [SerializeField] protected TmpCreditsTextFormatter _coinRewardText;

        [SerializeField] protected GameObject _bucksRewardObject;
        [SerializeField] protected TmpCreditsTextFormatter _bucksRewardText;

        [SerializeField] protected GameObject _maxBetRewardObject;

        [SerializeField] protected Image _newSlotImage;
        [SerializeField] protected Button _collectButton;
        [SerializeField] protected Button _okButton;

        [SerializeField] protected TmpTextFormatter _levelText;

        protected SlotDataModel _slotData;
        protected bool _playSlot = false;

        protected bool _coinsRewarded = false;
        protected bool _bucksRewarded = false;
        protected bool _newSlotRewarded = false;

        /// <summary>
        /// Saved in OnCollectButtonClicked as start points for the collect effects; if the popup
        /// closes through OK without Collect, they keep their default zero vector.
        /// </summary>
        protected Vector3 _coinRewardPosition;
        protected Vector3 _bucksRewardPosition;

        /// <summary>
        /// Set from the "checkSpecialAward" result when play-now is chosen; it routes the close
        /// toward a message and cash-out request instead of loading the slot.
        /// </summary>
        protected bool _playNowBlockedBySlot = false;

        private AnimatorManager _animManager;

        /// <summary>
        /// When this is true and the player is at max level, the close step destroys the popup
        /// right after "levelUpDisplayComplete" and skips the reward effects.
        /// </summary>
        private bool _tycoonTrophiesEarned;

        protected override void SetPopupParams(object[] paramList)
        {
            // Only the first parameter is read; with an empty list the flag stays false, and a
            // non-bool value makes the cast throw.
            if (paramList.Length > 0)
            {
                _tycoonTrophiesEarned = (bool)paramList[0];
            }
        }

        protected override void PopupAwake()
        {
            base.PopupAwake();
            _animManager = new AnimatorManager(_animator);
        }

        protected override void OnResourcesLoaded()
        {
            // Setup runs before ShowLevelUp so the text, reward objects and NEW_SLOT are in place
            // before "bShow" starts the animation.
            SetUpLevelUp();
            ShowLevelUp();
            SoundManager.PlayFromSoundBank("questcomplete");
        }

        public void SetUpLevelUp()
        {
            LevelUpModel levelModel = BaseModel<LevelUpModel>.Instance;

            _playSlot = false;

            _levelText.SetText(levelModel.newLevel);

            _maxBetRewardObject.SetActive(levelModel.denomsChanged);

            // Only the first unlocked slot is shown: with slotsUnlocked [12, 15], slot 12's icon
            // is displayed and play-now loads slot 12. A null or empty array leaves
            // _newSlotRewarded false.
            if (levelModel.slotsUnlocked != null && levelModel.slotsUnlocked.Length > 0)
            {
                _animManager.SetParameter(NEW_SLOT, true);
                _newSlotRewarded = true;

                _slotData = BaseModel<GameListModel>.Instance.GetSlotById(levelModel.slotsUnlocked[0]);
                _newSlotImage.sprite = _resourceManager.GetSprite("SlotIconsSpriteBook", _slotData.IconName);
                SoundManager.PlayFromSoundBank("dailybonus");
            }
            else
            {
                _animManager.SetParameter(NEW_SLOT, false);
            }

            // A reward of zero or less hides its object, and the false flag also skips the
            // matching collect effect after close.
            _coinsRewarded = levelModel.CoinReward > 0;
            _coinRewardObject.SetActive(_coinsRewarded);

            if (_coinsRewarded)
            {
                _coinRewardText.SetText(levelModel.CoinReward);
            }

            _bucksRewarded = levelModel.MonopolyBucksReward > 0;
            _bucksRewardObject.SetActive(_bucksRewarded);

            if (_bucksRewarded)
            {
                _bucksRewardText.SetText(levelModel.MonopolyBucksReward);
            }
        }

        public void ShowLevelUp()
        {
            // The onboarding stage stat is logged only while onboarding is active and the level
            // just reached equals the onboarding tasks level.
            if (FTUEManager.IsActive
                && BaseModel<LevelUpModel>.Instance.newLevel == BaseModel<FtueModel>.Instance.tasksLevel)
            {
                Stat.FTUEStage(FTUEStat.FTUE_Stat_LevelUpImpression);
            }

            Stat.LevelUpImpression(BaseModel<LevelUpModel>.Instance.levelsGained, BaseModel<LevelUpModel>.Instance.denomsChanged);

            _animManager.SetParameter("bShow", true);
        }

        public void PlayNewSlot()
        {
            // _playSlot is never reset here after being set, so repeated play-now clicks act only
            // once.
            if (!_playSlot)
            {
                // If returning - a value of a true means that the slot reward has triggered but its not available at this time
                List<object[]> results = EventManager.TriggerEventWithResult("checkSpecialAward");
                // Only the first value of the first listener's result is used; with no listener
                // the flag keeps its previous value.
                if (results.Count > 0)
                {
                    _playNowBlockedBySlot = (bool)results[0][0];
                }
                _playSlot = true;
                Stat.LevelUpUnlockedSlotPlayNowClicked();
                // Because _playSlot is already true, CloseLevelUp does not log the unlocked-slot
                // close stat.
                CloseLevelUp();
            }
        }

        public void OnCollectButtonClicked()
        {
            _collectButton.interactable = false;

            if (FTUEManager.IsActive
              && BaseModel<LevelUpModel>.Instance.newLevel == BaseModel<FtueModel>.Instance.tasksLevel)
            {
                Stat.FTUEStage(FTUEStat.FTUE_Stat_LevelUpCollect);
            }
            Stat.LevelUpClickedCollect();
            PlayButtonClickSound();

            // Positions are taken now, while the popup is still shown, because the effects that
            // use them start only after the close animation ends.
            if (_coinsRewarded)
            {
                _coinRewardPosition = _coinRewardObject.transform.position;
            }

            if (_bucksRewarded)
            {
                _bucksRewardPosition = _bucksRewardObject.transform.position;
            }

            _animManager.SetTrigger(COLLECT);

            // With a new slot the popup stays open under the collect animation and waits for
            // play-now or OK to close it; without one it closes at once.
            if (!_newSlotRewarded)
            {
                CloseLevelUp();
            }
            else
            {
                SoundManager.PlayFromSoundBank("dailybonus");
            }
        }

        public void OnOkButtonClicked()
        {
            _okButton.interactable = false;
            PlayButtonClickSound();
            CloseLevelUp();
        }

        public void CloseLevelUp()
        {
            // The close stat is logged only when a slot was offered and the player did not choose
            // to play it.
            if (_newSlotRewarded && !_playSlot)
            {
                Stat.LevelUpUnlockedSlotClickedClose();
            }
            _animManager.SetParameter("bShow", false);
        }

        public void OnCloseAnimationComplete()
        {
            // When play-now was chosen, the display-complete event and the max-level early exit
            // are both skipped.
            if (!_playSlot)
            {
                EventManager.TriggerEvent("levelUpDisplayComplete");

                if (BaseModel<PlayerModel>.Instance.IsMaxLevel && _tycoonTrophiesEarned)
                {
                    Destroy(gameObject);
                    return;
                }
            }

            // Reward effects play when onboarding is inactive or the reach-level-two flag has been
            // seen; otherwise the popup closes without them.
            if (!FTUEManager.IsActive || FTUEManager.HasSeenFlag(FTUEFlag.FTUE_ReachLevelTwo))
            {
                if (_coinsRewarded)
                {
                    EventManager.TriggerEvent("dashboardUpdateOnDisable", true);

                    // juicy effect for purple coins!
                    Object resourceObject = _resourceManager.GetAsset("fx_coincollect");

                    GameObject emitter = Instantiate(resourceObject) as GameObject;
                    // The "as" cast yields null when the asset is not a GameObject, and in that
                    // case no effect is shown.
                    if (emitter != null)
                    {
                        CoinCollectEffect effect = emitter.GetComponent<CoinCollectEffect>();
                        effect.UseInputPosition = false;
                        effect.StartPosition = _coinRewardPosition;
                        effect.SetDestinationPosition(BaseDashboardView.Instance.FindEffectDestination(effect.RewardType).position);
                        // Only the coin effect names a completion event; the bucks effect below
                        // sets none.
                        effect.OnCompleteEvent = "updatecoins";
                        effect.ShowEffect();
                    }
                }

                if (_bucksRewarded)
                {
                    EventManager.TriggerEvent("dashboardUpdateOnDisable", true);

                    // juicy effect for purple bucks!
                    Object resourceObject = _resourceManager.GetAsset("fx_buckscollect");

                    GameObject emitter = Instantiate(resourceObject) as GameObject;
                    if (emitter != null)
                    {
                        CoinCollectEffect effect = emitter.GetComponent<CoinCollectEffect>();
                        effect.UseInputPosition = false;
                        effect.StartPosition = _bucksRewardPosition;
                        effect.SetDestinationPosition(BaseDashboardView.Instance.FindEffectDestination(effect.RewardType).position);
                        effect.ShowEffect();
                    }
                }
            }

            if (_playSlot)
            {
                // When the special award blocks play-now, the player gets a message and a cash-out
                // request instead of the slot load.
                if (_playNowBlockedBySlot)
                {
                    GenericPopupUtil.AddGenericOneButtonPopup("UpdatePopupData", "Before You Go…", "You’ve made progress in this slot. Please check it before you go.", "OK", null, true, true);
                    EventManager.TriggerEvent("requestCashOut");
                }
                else
                {
                    // Loads the slot picked in SetUpLevelUp and passes LEVEL_UP as the entry
                    // reason.
                    SceneStateMachine.ChangeState(
                        States.SlotLoadingState,
                        new object[]
                            {
                                _slotData.id,
                                StateMachine.State.SlotGameState.LEVEL_UP
                            }
                    );
                }
            }

            // Every path that did not leave early ends here, after any effects have been spawned
            // as separate objects.
            Destroy(gameObject);
        }
    }
}
