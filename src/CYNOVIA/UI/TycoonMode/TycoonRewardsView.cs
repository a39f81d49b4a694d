using CYNOVIA.DataModels;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.ProcessManagement;
using CYNOVIA.Utils;
using SyneMex.AnimationManagement;
using SyneMex.ServerComs.Models;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI.TycoonMode
{
    /// <summary>
    /// A <see cref="ManagedMonoBehaviour"/> that manages all the interactions of the UI
    /// for Tycoon Mode Rewards popup menu.
    /// </summary>
    public class TycoonRewardsView : ManagedMonoBehaviour
    {
        #region Constants

        private const string AP_TIER_SELECTED = "bTierSelected";

        private const string COMMON_SPRITE_BOOK = "CommonSpriteBook";

        private const string UPDATE_REWARD_SEASON_TIMER = "udpateRewardSeasonTimer";

        /// <summary>
        /// A string signifying that the current season has ended.
        /// </summary>
        private const string SEASON_ENDED = "Season has ended!";

        #endregion Constants

        #region Unity Inspector Variables

        [Space(15f)]
        [Header("Icons")]
        /// <summary>
        /// The image that represents the tier the player is currently in.
        /// </summary>
        [SerializeField]
        private Image _currentTierIcon;

        /// <summary>
        /// The image that represents the next tier the player is working towards getting to.
        /// </summary>
        [SerializeField]
        private Image _nextTierIcon;

        [Space(15f)]
        [Header("Text")]

        /// <summary>
        /// The TMP Text of how many trophies the player has earned so far.
        /// </summary>
        [SerializeField]
        private TmpTextFormatter _totalTrophiesEarned;

        /// <summary>
        /// The TMP Text of how much time is left in the season for the player to work.
        /// </summary>
        [SerializeField]
        private TMP_Text _remainingSeasonTime;

        /// <summary>
        /// The TMP Text in the event that the player is not eligible to enter Tycoon Mode.
        /// </summary>
        [SerializeField]
        private TMP_Text _tycoonModeLevelReq;

        [Space(15f)]
        [Header("Misc...")]

        /// <summary>
        /// The visual progress the player has made so far in order to move to the next tier.
        /// </summary>
        [SerializeField]
        private Slider _progressBar;

        /// <summary>
        /// The overlay that displays when the player is not eligible to play Tycoon Mode.
        /// </summary>
        [SerializeField]
        private GameObject _notInTycoonModeOverlay;

        [SerializeField]
        private Animator[] _tierButtonAnimators;

        [SerializeField]
        private TierObject[] _tierObjects;

        [SerializeField]
        private TierReward[] _tierRewards;

        [SerializeField]
        private GameObject _plusSymbolOne;

        [SerializeField]
        private GameObject _plusSymbolTwo;

        [SerializeField]
        private GameObject _rewardText;

        [SerializeField]
        private GameObject _rewardBaseTierText;

        [SerializeField]
        private GameObject _nextTierObject;

        #endregion Unity Inspector Variables

        #region Private Variables

        private List<GameObject> _activeRewardObjects = new List<GameObject>();

        private AnimatorManager[] _tierButtonAnimManagers;

        private TycoonHubPopup _parentPopup;

        private TycoonModeModel _tycoonModeModel;

        private TierObject _currentTierViewed;

        private int _currentTierAnimManagerIndex;

        #endregion Private Variables

        #region Unity Methods

        protected override void OnManagedEnable()
        {
            UpdateView();

            InitializeAnimationManagers();

            SetTierData();
        }

        protected override void OnManagedDisable()
        {
            RemoveProcess(UPDATE_REWARD_SEASON_TIMER);

            foreach (GameObject rewardObject in _activeRewardObjects)
            {
                rewardObject.SetActive(false);
            }

            _activeRewardObjects.Clear();
        }

        #endregion Unity Methods

        #region Public Methods

        public void PrepareData(TycoonHubPopup parent)
        {
            _parentPopup = parent;

            _tycoonModeModel = BaseModel<TycoonModeModel>.Instance;

            // check if player can enter tycoon mode and adjust displays accordingly.
            if (!_tycoonModeModel.CanEnterTycoonMode)
            {
                // getting text string and entering the unlock level into it.
                string tycoonModeLevelString = _tycoonModeLevelReq.text.Replace("#", _tycoonModeModel.unlockLevel.ToString());

                // setting text for tycoon mode level to display text.
                _tycoonModeLevelReq.SetText(tycoonModeLevelString);

                _notInTycoonModeOverlay.SetActive(true);
            }

            // determine if the tier icon is base tier or not and set tier icon accordingly.
            if (_tycoonModeModel.currentTier.icon == null)
            {
                _currentTierIcon.sprite = _parentPopup.GetSprite("TycoonModeSpriteBook", _tycoonModeModel.baseTierIcon);
            }
            else
            {
                _currentTierIcon.sprite = _parentPopup.GetSprite("TycoonModeSpriteBook", _tycoonModeModel.currentTier.icon);
            }

            // progress bar calculations.
            int trophiesNeeded = _tycoonModeModel.nextTier.requiredTrophies - _tycoonModeModel.trophyCount;
            _progressBar.value = 1 - ((float)trophiesNeeded / (float)_tycoonModeModel.nextTier.requiredTrophies);

            // setting total trophy count.
            _totalTrophiesEarned.SetText(_tycoonModeModel.trophyCount.ToString());

            // setting remaining time.
            _remainingSeasonTime.SetText(_tycoonModeModel.GetRemainingSeasonTime());

            // setting the next tier the player will be working towards and adjusting if
            // the player has reached the top tier or not.
            if (!_tycoonModeModel.IsAtTopTier)
            {
                _nextTierIcon.sprite = _parentPopup.GetSprite("TycoonModeSpriteBook", _tycoonModeModel.nextTier.icon);
            }
            else
            {
                _nextTierObject.SetActive(false);
            }
        }

        /// <summary>
        /// Handles setting the data for tier rewards to be viewed by the player at the player's request.
        /// </summary>
        /// <param name="tier"> The current tier. </param>
        public void OnTierButtonPressed(int tier)
        {
            ActivateAllRewardArrows(false);

            ActivatePlusSymbols(false, false);

            _rewardText.SetActive(true);

            _rewardBaseTierText.SetActive(false);

            TycoonModeSeasonDataModel seasonData = _tycoonModeModel.season;

            if (_currentTierViewed.currentTierArrow != null)
            {
                ActivateTierObject(false, _currentTierViewed);
            }

            _currentTierViewed = _tierObjects[tier];

            _currentTierAnimManagerIndex = tier;

            ActivateTierObject(true, _currentTierViewed);

            TycoonModeTierDataModel tierDataModel = seasonData.GetTierDataByIndex(tier);

            int activeRewardCounter = 0;

            foreach (TierReward tierRewardItem in _tierRewards)
            {
                if (activeRewardCounter < tierDataModel.rewards.Length)
                {
                    tierRewardItem.rewardObject.SetActive(true);

                    tierRewardItem.rewardIcon.sprite = _parentPopup.GetSprite(COMMON_SPRITE_BOOK, tierDataModel.RewardIconName(activeRewardCounter));

                    tierRewardItem.rewardAmount.SetText(tierDataModel.RewardAmount(activeRewardCounter));

                    _activeRewardObjects.Add(tierRewardItem.rewardObject);

                    activeRewardCounter++;
                }
                else
                {
                    tierRewardItem.rewardObject.SetActive(false);
                }
            }

            if (activeRewardCounter > 2)
            {
                ActivatePlusSymbols(true, true);
            }
            else if (activeRewardCounter > 1)
            {
                ActivatePlusSymbols(true, false);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Assigns tier data to the used tier objects.
        /// </summary>
        private void SetTierData()
        {
            TycoonModeSeasonDataModel seasonData = _tycoonModeModel.season;

            bool baseTier = false;

            int tierIndex = 0;

            foreach (TycoonModeTierDataModel tierData in seasonData.tiers)
            {
                // this is necessary because if the player is in the base tier then the current tier will
                // have a blank tier name and leaving the tier name blank could result in a malfunction.
                if (tierData.name == _tycoonModeModel.currentTier.name)
                {
                    baseTier = true;

                    _currentTierViewed = _tierObjects[tierIndex];

                    _currentTierAnimManagerIndex = tierIndex;

                    OnTierButtonPressed(tierIndex);
                }

                _tierObjects[tierIndex].trophiesNeeded.SetText(tierData.requiredTrophies);

                tierIndex++;
            }

            _rewardText.SetActive(baseTier);

            // quick switch to set base tier text since player is in the base tier.
            _rewardBaseTierText.SetActive(!baseTier);

            if (!baseTier)
            {
                ActivateAllRewardArrows(true);
            }
        }

        private void ActivateTierObject(bool activate, TierObject tObj)
        {
            if (activate)
            {
                _activeRewardObjects.Add(tObj.currentTierArrow);
            }

            tObj.currentTierArrow.SetActive(activate);

            _tierButtonAnimManagers[_currentTierAnimManagerIndex].SetParameter(AP_TIER_SELECTED, activate);
        }

        private void ActivateAllRewardArrows(bool activate)
        {
            foreach (TierObject tierObject in _tierObjects)
            {
                tierObject.currentTierArrow.SetActive(activate);

                if (activate)
                {
                    _activeRewardObjects.Add(tierObject.currentTierArrow);
                }
                else if (!activate && tierObject.currentTierArrow.activeInHierarchy)
                {
                    _activeRewardObjects.Remove(tierObject.currentTierArrow);
                }
            }
        }

        private void ActivatePlusSymbols(bool activateOne, bool activateTwo)
        {
            if (activateTwo)
            {
                _plusSymbolOne.SetActive(true);

                _plusSymbolTwo.SetActive(true);

                _activeRewardObjects.Add(_plusSymbolOne);

                _activeRewardObjects.Add(_plusSymbolTwo);
            }
            else if (activateOne)
            {
                _plusSymbolOne.SetActive(true);

                _activeRewardObjects.Add(_plusSymbolOne);
            }
            else
            {
                _plusSymbolOne.SetActive(false);

                _plusSymbolTwo.SetActive(false);
            }
        }

        private void InitializeAnimationManagers()
        {
            int numOfAnims = _tierButtonAnimators.Length;

            _tierButtonAnimManagers = new AnimatorManager[numOfAnims];

            for (int i = 0; i < numOfAnims; i++)
            {
                _tierButtonAnimManagers[i] = new AnimatorManager(_tierButtonAnimators[i]);
            }
        }

        /// <summary>
        /// Updates this view based on changes in the <see cref="TycoonModeModel"/> that occur
        /// while this view is active.
        /// </summary>
        private void UpdateView()
        {
            RemoveProcess(UPDATE_REWARD_SEASON_TIMER);

            if (BaseModel<TycoonModeModel>.Instance.season == null)
            {
                return;
            }

            long rewardRemainingTime =
                BaseModel<TycoonModeModel>.Instance.season.RemainingTimeInSeconds;

            if (rewardRemainingTime > 0)
            {
                AddTimedCall(UPDATE_REWARD_SEASON_TIMER, 1, UpdateSeasonTimer);

                UpdateSeasonTimer();
            }
            else
            {
                _remainingSeasonTime.SetText(SEASON_ENDED);
            }
        }

        /// <summary>
        /// Update the timer text on this view based on the current time remaining in the
        /// tycoon season.
        /// </summary>
        private void UpdateSeasonTimer()
        {
            if (BaseModel<TycoonModeModel>.Instance.season == null)
            {
                RemoveProcess(UPDATE_REWARD_SEASON_TIMER);

                return;
            }

            long rewardRemainingTime =
                BaseModel<TycoonModeModel>.Instance.season.RemainingTimeInSeconds;

            if (rewardRemainingTime > 0)
            {
                _remainingSeasonTime.SetText(_tycoonModeModel.GetRemainingSeasonTime());
            }
            else
            {
                UpdateView();
            }
        }

        // Used for each tier object within Tycoon Mode.
        [System.Serializable]
        private struct TierObject
        {
            /// <summary>
            /// The GameObject that is positioned onto the tier button that the player is currently
            /// viewing.
            /// </summary>
            public GameObject currentTierArrow;

            /// <summary>
            /// The individual tier button the player will click on to view a specific tier's reward set.
            /// </summary>
            public Button tierButton;

            /// <summary>
            /// The text that displays for the reward set's tier.
            /// </summary>
            public TMP_Text tierName;

            /// <summary>
            /// The text that displays how many trophies are required for the reward.
            /// </summary>
            public TmpTextFormatter trophiesNeeded;
        }

        /// <summary>
        /// Used for each tier's reward set.
        /// </summary>
        [System.Serializable]
        private struct TierReward
        {
            public GameObject rewardObject;

            public Image rewardIcon;

            public TmpTextFormatter rewardAmount;
        }

        #endregion Private Methods
    }
}
