using CYNOVIA.DataModels;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.ProcessManagement;
using CYNOVIA.Stats;
using CYNOVIA.UI.TycoonMode;
using CYNOVIA.Utils;
using Newtonsoft.Json;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI.TycoonMode {
    /// <summary>
    /// Displays the Trophy Earned MiniView. All prize amounts have been formatted by comma to support greater bet multipliers.
    /// </summary>
    public class TierChangedPopup : Popup {
        public const string TIER_CHANGED_POPUP = "TierChangedPopupData";

        private const string TYCOON_SPRITE_BOOK = "TycoonModeSpriteBook";

        private const string UPDATE_TROPHY_EARNED_TIMER = "updateTrophyEarnedTimer";

        #region SeasonEnded
        private const string SEASON_ENDED = "Season has ended!";
        #endregion

        #region Views
        [Space(15)]
        [Header("Animators")]
        [SerializeField]
        private Animator _trophyEarnedPopupAnimator;

        [Space(15)]
        [Header("Icons")]
        [SerializeField]
        private Image _currentTierIcon;
        [SerializeField]
        private Image _newTierIcon;

        [Space(15)]
        [Header("Text Fields")]
        [SerializeField]
        private TmpTextFormatter _trophySeasonalTotal;
        [SerializeField]
        private TmpTextFormatter _nextTier;
        [SerializeField]
        private TMP_Text _seasonTimeRemaining;
        [SerializeField]
        private GameObject _nextTierObj;
        #endregion

        private AnimatorManager _trophyEarnedAnimManager;

        private bool _viewLeaderboard;
        private string _oldTier;


        #region Models
        private TycoonModeModel _tycoonMode;
        #endregion

        /// <summary>
        /// Stores the name of the previous tier.
        /// </summary>
        protected override void SetPopupParams(object[] paramList) {
            _oldTier = (string)paramList[0];
        }

        /// <summary>
        /// Serve as an Awake(). Called after <see cref="Popup.OnPopupPrepared(Dictionary<string, object>)"/>.
        /// </summary>
        protected override void OnResourcesLoaded() {
            RequestLeaderboard();

            _tycoonMode = BaseModel<TycoonModeModel>.Instance;

            UpdateView();
            _trophyEarnedAnimManager = new AnimatorManager(_trophyEarnedPopupAnimator);
            SetUIFields();

            Stat.TycoonModeRankUpPopup();

            this._trophyEarnedAnimManager.SetParameter("bShow", true);
        }

        /// <summary>
        /// Event listener for back button clicked.
        /// </summary>
        protected override void OnPopupEnable() {
            EventManager.StartListening("backButtonPressed", OnCloseButtonClicked);
        }

        /// <summary>
        /// Ensure the MiniView turns off even if it's still animating when the window closes.
        /// </summary>
        protected override void OnPopupDisable() {
            RemoveProcess(UPDATE_TROPHY_EARNED_TIMER);
            EventManager.StopListening("backButtonPressed", OnCloseButtonClicked);
        }

        /// <summary>
        /// Open the Tycoon Mode Leaderboard to show top tyconns and rewards.
        /// </summary>
        public void OnLeaderboardButtonClicked() {
            PlayButtonClickSound();
            Stat.TycoonModeRankUpClickedPayout();
            EventManager.TriggerEvent("dashboardBlockInput", true);
            _viewLeaderboard = true;
            _trophyEarnedAnimManager.SetParameter("bShow", false);
        }

        /// <summary>
        /// Close the tier changed popup.
        /// </summary>
        protected override void OnPopupCloseButtonClicked() {
            Stat.TycoonModeRankUpClickedClose();
            EventManager.TriggerEvent("dashboardBlockInput", true);
            this._trophyEarnedAnimManager.SetParameter("bShow", false);
            PopupManager.FadeModal();
        }

        /// <summary>
        /// Executed after the leaderboard close animation completes to invoke cleanup and possibly open the TycoonHubPopup.
        /// </summary>
        public void OnCloseAnimationComplete() {
            if (_viewLeaderboard) {
                PopupManager.AddPopup(TycoonHubPopup.TYCOON_HUB_POPUP, TycoonHubTab.Rewards, true);
            } else {
                EventManager.TriggerEvent("slotGameEnableControls", true, true);
            }
            DestroyAndCleanUp();
        }

        /// <summary>
        /// Set data and listeners on various UI elements.
        /// </summary>
        private void SetUIFields() {
            TycoonModeTrophiesEarnedModel earnedModel = BaseModel<TycoonModeTrophiesEarnedModel>.Instance;

            //If we're at the top tier, show the level cap and don't use tier display as the current tier
            if (_tycoonMode.IsAtTopTier) {
                _nextTierObj.SetActive(false);
            }

            _trophySeasonalTotal.SetText(_tycoonMode.trophyCount);
            SetTierIcons();

            //If we aren't at the top tier, set up the next tier display
            if (!_tycoonMode.IsAtTopTier) {
                _nextTier.SetText(earnedModel.nextTier.requiredTrophies);
            } else {
                _nextTier.SetText(string.Empty);
            }

            //Initial update of UI text fields with seasonal information
            _seasonTimeRemaining.SetText(_tycoonMode.GetRemainingSeasonTime());            
        }
        
        /// <summary>
        /// Sets the old and new tier icons.
        /// </summary>
        private void SetTierIcons() {
            if (_tycoonMode.season != null) {
                TycoonModeTierDataModel attributeTierData;

                if (!string.IsNullOrEmpty(_oldTier)) {
                    attributeTierData = _tycoonMode.season.GetTierDataByName(this._oldTier);

                    if (attributeTierData != null) {
                        _currentTierIcon.sprite = _resourceManager.GetSprite(TYCOON_SPRITE_BOOK, attributeTierData.icon);
                    } else {
                        _currentTierIcon.sprite = _resourceManager.GetSprite(TYCOON_SPRITE_BOOK, _tycoonMode.baseTierIcon);
                    }
                }
                
                attributeTierData = _tycoonMode.currentTier;
                _newTierIcon.sprite = _resourceManager.GetSprite(TYCOON_SPRITE_BOOK, attributeTierData.icon);
            }
        }

        /// <summary>
        /// Check for season ending and begins the countdown timer.
        /// </summary>
        private void UpdateView() {
            RemoveProcess(UPDATE_TROPHY_EARNED_TIMER);

            long seasonTimeRemaining = _tycoonMode.season.RemainingTimeInSeconds;

            if (seasonTimeRemaining > 0) {
                AddTimedCall(UPDATE_TROPHY_EARNED_TIMER, 1, UpdateSeasonTimer);
                UpdateSeasonTimer();
            } else {
                _seasonTimeRemaining.SetText(SEASON_ENDED);
            }
        }

        /// <summary>
        /// Updates the season timer.
        /// </summary>
        private void UpdateSeasonTimer() {
            long seasonTimeRemaining = _tycoonMode.season.RemainingTimeInSeconds;

            if (seasonTimeRemaining > 0) {
                _seasonTimeRemaining.SetText(_tycoonMode.GetRemainingSeasonTime());
            } else {
                UpdateView();
            }
        }

        /// <summary>
        /// Makes a server call to get the tycoon mode leaderboard.
        /// </summary>
        private void RequestLeaderboard() {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("playerId", BaseModel<PlayerModel>.Instance.id.ToString());
            ServerRequestUtil.Send("tycoonLeaderboard", parameters);
        }

        /// <summary>
        /// Unblocks the dashboard input and destroys this GameObject.
        /// </summary>
        private void DestroyAndCleanUp() {
            EventManager.TriggerEvent("dashboardBlockInput", false);
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
