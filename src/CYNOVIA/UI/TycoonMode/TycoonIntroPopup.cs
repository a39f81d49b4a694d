/*
 * Pages through a fixed-length introduction. _currentPage drives the "nPage" value on the main
 * animator and the "bPageDot" flag on one indicator animator per page. The arrows move one page at
 * a time: the left arrow hides on page 0, and the right arrow and skip button hide on the last
 * page. Animator managers are rebuilt and the page reset to 0 each time the popup is enabled, so
 * OnPopupEnable must run before OnResourcesLoaded uses them. Optionally the popup reports a view
 * through a leaderboard request, and the payouts button opens the hub on its Rewards tab.
 */
using CYNOVIA.Utils;
using CYNOVIA.Stats;
using CYNOVIA.PopupManagement;

using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;

using System.Collections.Generic;

using UnityEngine;
using CYNOVIA.Models;

namespace CYNOVIA.UI.TycoonMode {
    /// <summary>
    /// Displays the Tycoon Intro Popup.
    /// </summary>
    public class TycoonIntroPopup : Popup {
        public const string TYCOON_INTRO_POPUP = "TycoonIntroPopupData";

        private const string AP_PAGEDOT = "bPageDot";
        private const string AP_PAGE = "nPage";
        /// <summary>
        /// Last valid page index is NUM_PAGES - 1, which is 3. _pageIndicatorAnimators needs at
        /// least this many entries, or moving onto a missing page throws when its dot is set.
        /// </summary>
        private const int NUM_PAGES = 4;

        [Space(15)]
        [SerializeField]
        private Animator _introPopupAnimator;
        [SerializeField]
        private Animator[] _pageIndicatorAnimators;
        [SerializeField]
        private GameObject _leftArrow;
        [SerializeField]
        private GameObject _rightArrow;
        [SerializeField]
        private GameObject _skipButton;

        private AnimatorManager _introAnimManager;
        private AnimatorManager[] _pageIndicatorAnimManagers;

        private int _currentPage;
        /// <summary>
        /// Taken from the first popup parameter. When it is false or absent, no view is reported.
        /// </summary>
        private bool _increaseLifetimeViewCount;

        protected override void SetPopupParams(object[] paramList) {
            // An empty list keeps the default of false.
            if (paramList.Length > 0) {
                _increaseLifetimeViewCount = (bool)paramList[0];
            }
        }

        protected override void OnPopupEnable() {
            // Every enable starts again from the first page, even if the popup was left on a later
            // one.
            _currentPage = 0;
            InitializeAnimatorManagers();
        }

        /// <summary>
        /// Called after the resources for this popup have finished loading.
        /// </summary>
        protected override void OnResourcesLoaded() {

            if (_increaseLifetimeViewCount) {
                IncreaseLifetimeViewCount();
            }

            Stat.TycoonModeIntroPopup();
            // Page 0 has nothing before it, so the left arrow starts hidden. The right arrow and
            // skip button keep whatever state the scene gives them.
            _leftArrow.SetActive(false);
            _introAnimManager.SetParameter("bShow", true);
            // Lights the first page's dot. The managers were created in OnPopupEnable.
            _pageIndicatorAnimManagers[_currentPage].SetParameter(AP_PAGEDOT, true);
        }

        /// <summary>
        /// Called when the close button is clicked.
        /// </summary>
        protected override void OnPopupCloseButtonClicked() {
            Stat.TycoonModeIntroClickedClose();
            EventManager.TriggerEvent("slotGameEnableControls", true, false);
            CloseWindow();
        }

        /// <summary>
        /// Event Receiver for right arrow button click.
        /// </summary>
        public void OnRightArrowClicked() {
            PlayButtonClickSound();
            int nextPage = _currentPage + 1;

            // Example: on page 3, nextPage is 4, which equals NUM_PAGES, so the click is ignored.
            if (nextPage >= NUM_PAGES) {
                return;
            }

            // Example: from page 2, nextPage is 3, which is NUM_PAGES - 1, the final page.
            if (nextPage == NUM_PAGES - 1) {
                //final page. hide the next button
                if (_rightArrow.activeInHierarchy) {
                    _rightArrow.SetActive(false);
                }

                if (_skipButton.activeInHierarchy) {
                    _skipButton.SetActive(false);
                }
            }
            
            // Any forward move leaves at least one page behind, so going back must become
            // possible.
            if (!_leftArrow.activeInHierarchy) {
                _leftArrow.SetActive(true);
            }

            _introAnimManager.SetParameter(AP_PAGE, nextPage);
            // The old dot is switched off before the new one is switched on, so only one page dot
            // is set at a time.
            _pageIndicatorAnimManagers[_currentPage].SetParameter(AP_PAGEDOT, false);
            _pageIndicatorAnimManagers[nextPage].SetParameter(AP_PAGEDOT, true);
            _currentPage = nextPage;
        }

        /// <summary>
        /// Event receiver for the left arrow button clicked.
        /// </summary>
        public void OnLeftArrowClicked() {
            PlayButtonClickSound();
            int nextPage = _currentPage - 1;

            // On page 0, nextPage would be -1, so the click is ignored.
            if (nextPage < 0) {
                return;
            }

            if (nextPage == 0) {
                //starting page. hide left button
                if (_leftArrow.activeInHierarchy) {
                    _leftArrow.SetActive(false);
                }
            }

            // Any backward move leaves at least one page ahead, so forward navigation and skip are
            // restored.
            if (!_rightArrow.activeInHierarchy) {
                _rightArrow.SetActive(true);
            }

            if (!_skipButton.activeInHierarchy) {
                _skipButton.SetActive(true);
            }

            _introAnimManager.SetParameter(AP_PAGE, nextPage);
            _pageIndicatorAnimManagers[_currentPage].SetParameter(AP_PAGEDOT, false);
            _pageIndicatorAnimManagers[nextPage].SetParameter(AP_PAGEDOT, true);
            _currentPage = nextPage;
        }

        /// <summary>
        /// Event receiver for the prize payouts button clicked.
        /// </summary>
        public void OnPrizePayoutsButtonClicked() {
            PlayButtonClickSound();
            Stat.TycoonModeIntroClickedPayout();
            // Opens the hub first, then starts this popup's hide animation. Unlike the close
            // button, this path does not send "slotGameEnableControls".
            PopupManager.AddPopup(TycoonHubPopup.TYCOON_HUB_POPUP, TycoonHubTab.Rewards, true);
            CloseWindow();
        }

        /// <summary>
        /// Event Receiver for when the popup close animation is complete.
        /// </summary>
        public void OnCloseAnimationComplete() {
            DestroyAndCleanup();
        }

        private void InitializeAnimatorManagers() {
            _introAnimManager = new AnimatorManager(_introPopupAnimator);
            _pageIndicatorAnimManagers = new AnimatorManager[_pageIndicatorAnimators.Length];

            // One manager per indicator animator, in the same order, so index i matches page i.
            for (int i = 0, length = _pageIndicatorAnimators.Length; i < length; i++) {
                _pageIndicatorAnimManagers[i] = new AnimatorManager(_pageIndicatorAnimators[i]);
            }
        }

        /// <summary>
        /// Tell the game that the user has viewed this popup.
        /// This should only be called once.
        /// The leaderboard request is used for this, as there is
        /// no dedicated endpoint.
        /// </summary>
        private void IncreaseLifetimeViewCount() {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("playerId", BaseModel<PlayerModel>.Instance.id.ToString());
            // Sent without a callback, so the reply is not awaited here.
            ServerRequestUtil.Send("tycoonLeaderboard", parameters);
        }

        /// <summary>
        /// Only starts the hide animation and fades the modal. The object is destroyed later, in
        /// OnCloseAnimationComplete.
        /// </summary>
        private void CloseWindow() {
            _introAnimManager.SetParameter("bShow", false);
            PopupManager.FadeModal();
        }

        private void DestroyAndCleanup() {
            GameObject.Destroy(gameObject);
        }
    }
}
