/*
 * Shows a two-tab hub, Leaderboard and Rewards, that appears only after two separate things have
 * both happened: the popup's resources have loaded and the server has answered the leaderboard
 * request sent in PopupAwake. Whichever of OnResourcesLoaded and OnLeaderboardRecieved runs second
 * finds the other's flag already set. It then shows the starting tab and sets "bShow" on the hub
 * animator. The starting tab defaults to Leaderboard, and SetPopupParams can replace it. Closing
 * takes two steps: the close button plays the hide animation, and OnCloseAnimationComplete
 * re-enables slot controls and destroys the object.
 */
using CYNOVIA.PopupManagement;
using CYNOVIA.ProcessManagement;
using CYNOVIA.Stats;
using CYNOVIA.Utils;

using Newtonsoft.Json;

using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;

using System.Collections.Generic;

using UnityEngine;
using TMPro;
using UnityEngine.UI;
using CYNOVIA.Models;

namespace CYNOVIA.UI.TycoonMode {
    /// <summary>
    /// Displays the Tycoon Hub Popup.
    /// </summary>
    public class TycoonHubPopup : Popup {
        public const string TYCOON_HUB_POPUP = "TycoonHubPopupData";

        public const string TYCOON_MODE_SPRITEBOOK = "TycoonModeSpriteBook";
        public const string COMMON_SPRITEBOOK = "CommonSpriteBook";

        private const string AP_TAB_ACTIVE = "bTabActive";
        
        [SerializeField]
        private Animator _tycoonHubPopupAnimator;
        [SerializeField]
        private Animator _rewardsTabAnimator;
        [SerializeField]
        private Animator _leaderboardTabAnimator;
        [SerializeField]
        private TycoonRewardsView _rewardPage;
        [SerializeField]
        private TycoonLeaderboardView _leaderboardPage;
        [SerializeField]
        private TMP_Text _titleText;

        private AnimatorManager _tycoonHubAnimManager;
        private AnimatorManager _rewardsTabAnimManager;
        private AnimatorManager _leaderboardTabAnimManager;

        /// <summary>
        /// Tab to show once loading finishes. It is later changed by tab clicks through ShowTab
        /// only indirectly, since ShowTab does not write it back.
        /// </summary>
        private TycoonHubTab _activeTab;
        /// <summary>
        /// Set by the server callback. Together with _resourcesLoaded it ensures ShowTab and
        /// "bShow" run exactly once, whichever event comes last.
        /// </summary>
        private bool _leaderboardRecieved;
        private bool _resourcesLoaded;

        /// <summary>
        /// Set when SetPopupParams receives more than one parameter. Only the count matters, not
        /// the second value. It decides the second argument of "slotGameEnableControls" on close.
        /// </summary>
        private bool _triggerTierChangedDisplayComplete;

        /// <summary>
        /// Called when the popup is created.
        /// </summary>
        protected override void PopupAwake() {
            _tycoonHubAnimManager = new AnimatorManager(_tycoonHubPopupAnimator);
            _rewardsTabAnimManager = new AnimatorManager(_rewardsTabAnimator);
            _leaderboardTabAnimManager = new AnimatorManager(_leaderboardTabAnimator);
            _activeTab = TycoonHubTab.Leaderboard;
            // Sent at creation so the server reply can arrive while resources are still loading.
            RequestLeaderboard();
        }
        protected override void SetPopupParams(object[] paramList) {
            // With a null list, the tab stays at its default and the flag stays false. Otherwise
            // the first entry must be castable to TycoonHubTab.
            if (paramList != null) {
                this._activeTab = (TycoonHubTab)paramList[0];
                if (paramList.Length > 1) {
                    _triggerTierChangedDisplayComplete = true;
                }
            }
        }

        protected override void OnPopupEnable() {
            // Lets the device back button behave like the close button. It is unsubscribed in
            // OnPopupDisable, so a disabled popup ignores it.
            EventManager.StartListening("backButtonPressed", OnCloseButtonClicked);
        }

        protected override void OnPopupDisable() {
            EventManager.StopListening("backButtonPressed", OnCloseButtonClicked);
        }

        /// <summary>
        /// Called after the resources for this popup have finished loading.
        /// </summary>
        protected override void OnResourcesLoaded() {
            Stat.TycoonModeLeaderboardPopup();
            _resourcesLoaded = true;

            //make sure the leaderboard data loaded from server
            if (_leaderboardRecieved) {
                ShowTab(_activeTab);
                _tycoonHubAnimManager.SetParameter("bShow", true);
            }
        }

        /// <summary>
        /// Called when the close button is clicked.
        /// </summary>
        protected override void OnPopupCloseButtonClicked() {
            Stat.TycoonModeLeaderboardClickedClose();
            _tycoonHubAnimManager.SetParameter("bShow", false);
            PopupManager.FadeModal();
        }

        /// <summary>
        /// Event Receiver for when the popup close animation is complete.
        /// </summary>
        public void OnCloseAnimationComplete() {
            // The first argument is always true. Only the second differs, and it is true just when
            // the hub was opened with an extra parameter.
            if (_triggerTierChangedDisplayComplete) {
                EventManager.TriggerEvent("slotGameEnableControls", true, true);
            } else {
                EventManager.TriggerEvent("slotGameEnableControls", true, false);
            }            
            DestroyAndCleanup();
        }

        /// <summary>
        /// Event Receiver for when the info button is clicked.
        /// </summary>
        public void OnInfoButtonClicked() {
            PlayButtonClickSound();
            Stat.TycoonModeLeaderboardClickedHelp();
            PopupManager.AddPopup("TycoonIntroPopupData", true, false, false, true, 0);
        }

        /// <summary>
        /// Event receiver for when a tab is clicked.
        /// </summary>
        /// <param name="selectedTab"></param>
        public void OnTabClicked(int selectedTab) {
            PlayButtonClickSound();
            // The int comes from the UI button, so its value must match a TycoonHubTab member. Any
            // other value is ignored by ShowTab.
            ShowTab((TycoonHubTab)selectedTab);
        }

        /// <summary>
        /// Gets a sprite from the given sprite book by its name.
        /// </summary>
        public Sprite GetSprite(string assetId, string spriteName) {
            return _resourceManager.GetSprite(assetId, spriteName);
        }

        /// <summary>
        /// A page is prepared and switched in only when it is not already active, so clicking the
        /// current tab or showing it twice does nothing. PrepareData runs before the page is
        /// activated, and each branch deactivates the other page and flips both tab animators. A
        /// value that is neither Leaderboard nor Rewards changes nothing.
        /// </summary>
        private void ShowTab(TycoonHubTab selectedTab) {
            if (selectedTab == TycoonHubTab.Leaderboard) {
                if (!_leaderboardPage.gameObject.activeInHierarchy) {
                    _leaderboardPage.PrepareData(this);
                    _leaderboardTabAnimManager.SetParameter(AP_TAB_ACTIVE, true);
                    _rewardsTabAnimManager.SetParameter(AP_TAB_ACTIVE, false);
                    _titleText.SetText("Top Tycoons");
                    _leaderboardPage.gameObject.SetActive(true);
                    _rewardPage.gameObject.SetActive(false);
                    Stat.TycoonModeLeaderboardTopTycoons();
                }
                return;
            }
            if (selectedTab == TycoonHubTab.Rewards) {
                if (!_rewardPage.gameObject.activeInHierarchy) {
                    _rewardPage.PrepareData(this);
                    _rewardsTabAnimManager.SetParameter(AP_TAB_ACTIVE, true);
                    _leaderboardTabAnimManager.SetParameter(AP_TAB_ACTIVE, false);
                    _titleText.SetText("Rewards");
                    _rewardPage.gameObject.SetActive(true);
                    _leaderboardPage.gameObject.SetActive(false);
                    Stat.TycoonModeLeaderboardRewards();
                }
                return;
            }
        }

        /// <summary>
        /// Makes a server call to get the tycoon mode leaderboard.
        /// </summary>
        private void RequestLeaderboard() {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("playerId", BaseModel<PlayerModel>.Instance.id.ToString());
            ServerRequestUtil.Send("tycoonLeaderboard", parameters, OnLeaderboardRecieved);
        }

        /// <summary>
        /// Mirrors OnResourcesLoaded. If resources are not ready yet, it only records the reply and
        /// leaves showing the tab to OnResourcesLoaded.
        /// </summary>
        private void OnLeaderboardRecieved() {
            _leaderboardRecieved = true;

            //make sure the resources for this popup are all already loaded
            if (_resourcesLoaded) {
                ShowTab(_activeTab);
                _tycoonHubAnimManager.SetParameter("bShow", true);
            }
        }

        private void DestroyAndCleanup() {
            // Does not unblock dashboard input. Controls are re-enabled only through the event
            // sent in OnCloseAnimationComplete.
            GameObject.Destroy(gameObject);
        }
      
    }
}
