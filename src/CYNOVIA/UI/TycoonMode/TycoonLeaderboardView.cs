/*
 * Shows the Tycoon leaderboard with its prize rows, a season countdown and two docked rows, top
 * and bottom, for the local player. PrepareData fills the docked rows and prizes, initializes the
 * virtual scroller on its first call, and hands the top players to the scroller. The scroller then
 * raises docked-visibility events, and SetPlayerVisible shows or hides the matching docked row.
 * Enabling the view starts a one-second season timer, and disabling it stops both that timer and
 * the event listener, so listening resumes only when PrepareData runs again.
 */
using CYNOVIA.DataModels;
using CYNOVIA.PopupManagement;
using CYNOVIA.ProcessManagement;
using CYNOVIA.Utils;

using SyneMex.Events;
using SyneMex.ServerComs.Models;

using UnityEngine;
using UnityEngine.UI;

using TMPro;
using CYNOVIA.Models;
using System.Text;

namespace CYNOVIA.UI.TycoonMode {
    /// <summary>
    /// Displays the Tycoon Leaderboard.
    /// </summary>
    public class TycoonLeaderboardView : ManagedMonoBehaviour {

        /// <summary>
        /// LeaderboardVirtualScroller raises this event through its own literal string, so the two
        /// must stay identical or the docked rows never update.
        /// </summary>
        public const string SET_DOCKED_PLAYER_VISIBLE = "setDockedPlayerVisible";
        /// <summary>
        /// The same key adds and removes the timed process, so a second UpdateView replaces the
        /// timer instead of stacking another.
        /// </summary>
        private const string UPDATE_LEADERBOARD_SEASON_TIMER = "udpateLeaderboardSeasonTimer";

        [SerializeField]
        private LeaderboardVirtualScroller _leaderboardVirtualScroller;
        [SerializeField]
        private Prize[] _prizes;
        [SerializeField]
        private TMP_Text _seasonTimeRemaining;
        [SerializeField]
        private GameObject _leaderboardItem;
        [SerializeField]
        private LeaderboardItemView _dockedTopPlayerInfo;
        [SerializeField]
        private LeaderboardItemView _dockedBottomPlayerInfo;

        #region SeasonEnded
        private const string SEASON_ENDED = "Season has ended!";
        #endregion

        private TycoonHubPopup _parentPopup;
        private TycoonModeLeaderboardModel _leaderboardModel;
        /// <summary>
        /// Initialize runs once per instance, and later PrepareData calls only swap the data
        /// through SetPlayers.
        /// </summary>
        private bool _virtualScrollerInitialized;

        /// <summary>
        /// Starts the season countdown timer.
        /// </summary>
        protected override void OnManagedEnable() {
            UpdateView();
        }

        /// <summary>
        /// Stop any event listeners that are still listening.
        /// </summary>
        protected override void OnManagedDisable() {
            EventManager.StopListening(SET_DOCKED_PLAYER_VISIBLE, SetPlayerVisible);
            RemoveProcess(UPDATE_LEADERBOARD_SEASON_TIMER);
        }

        public void PrepareData(TycoonHubPopup parent) {
            EventManager.StartListening(SET_DOCKED_PLAYER_VISIBLE, SetPlayerVisible);
            _leaderboardModel = BaseModel<TycoonModeLeaderboardModel>.Instance;
            _parentPopup = parent;
            SetPlayerData();
            SetPrizeData();

            if (!_virtualScrollerInitialized) {
                _virtualScrollerInitialized = true;
                // With more than 5 players the pool holds 8 views; otherwise it holds one view per
                // player, so 3 players give 3 views and an empty list gives 0.
                int maxPoolSize = (_leaderboardModel.topPlayers.Length > 5) ? 8 : _leaderboardModel.topPlayers.Length;
                _leaderboardVirtualScroller.Initialize(_leaderboardItem, maxPoolSize);
            }

            _leaderboardVirtualScroller.SetPlayers(_leaderboardModel.topPlayers);
            _seasonTimeRemaining.SetText(BaseModel<TycoonModeModel>.Instance.GetRemainingSeasonTime());
        }

        /// <summary>
        /// Set player data on the docked player field views.
        /// </summary>
        private void SetPlayerData() {
            TycoonModeModel tycoonModel = BaseModel<TycoonModeModel>.Instance;
            PlayerModel playerModel = BaseModel<PlayerModel>.Instance;

            // An unlisted player gets a model built from their own data and is put in the bottom
            // row only; this branch does not change either row's active state.
            if (_leaderboardModel.GetPlayerOnLeaderboard() == null) {

                TycoonModeTopPlayerDataModel dataModel = new TycoonModeTopPlayerDataModel();
                dataModel.playerName = playerModel.anonymousName;
                dataModel.playerTokenId = playerModel.activeTokenId;
                dataModel.trophyCount = tycoonModel.trophyCount;

                int rank = tycoonModel.GetPlayerRank(_leaderboardModel.topPlayers);
                _dockedBottomPlayerInfo.SetPlayer(dataModel, rank);
            } else {
                // The array follows the event payload order (player, rank, visible, pinnedTop). It
                // passes visible=false, first for the top row and then, after flipping index 3,
                // for the bottom row. Both rows start hidden until the scroller's visibility
                // checks show one.
                object[] param = new object[] { _leaderboardModel.GetPlayerOnLeaderboard(), tycoonModel.GetPlayerRank(_leaderboardModel.topPlayers), false, true };
                SetPlayerVisible(param);

                param[3] = false;
                SetPlayerVisible(param);
            }
        }

        /// <summary>
        /// Set the various payouts for the view.
        /// </summary>
        private void SetPrizeData() {
            int index = 0;
            foreach (Prize prize in _prizes) {
                // Each serialized prize slot takes the reward at its own position, so the number
                // of slots decides how many rewards are read.
                prize._prizeAmount.SetText(this._leaderboardModel.GetRewardAmount(index));
                prize._prizeIcon.sprite = _parentPopup.GetSprite(TycoonHubPopup.COMMON_SPRITEBOOK, _leaderboardModel.GetRewardIcon(index));
                index++;
            }
        }

        /// <summary>
        /// Gets the player name and formats it for display in the leaderboard.
        /// </summary>
        private string GetPlayerName() {
            PlayerModel playerModel = BaseModel<PlayerModel>.Instance;
            StringBuilder sbName = new StringBuilder(playerModel.anonymousName);
            sbName.Append(" (me)");
            return sbName.ToString();
        }

        /// <summary>
        /// Shows player if visible or not based on visibility.
        /// </summary>
        /// <param name="paramList">Parameters to be passed to helper method.</param>
        private void SetPlayerVisible(object[] paramList) {

            // The casts rely on the exact payload order and types, and a mismatched event argument
            // throws here.
            TycoonModeTopPlayerDataModel player = (TycoonModeTopPlayerDataModel)paramList[0];
            int rank = (int)paramList[1];
            bool visible = (bool)paramList[2];
            bool pinnedTop = (bool)paramList[3];

            // A hidden row keeps its last player data, because the data is set only when the row
            // is shown. The scroller sends one event per row on each check, for example above=true
            // for the top row and below=false for the bottom row.
            if (pinnedTop) {
                if (visible) {
                    _dockedTopPlayerInfo.SetPlayer(player, rank);
                }
                _dockedTopPlayerInfo.gameObject.SetActive(visible);
            } else {
                if (visible) {
                    _dockedBottomPlayerInfo.SetPlayer(player, rank);
                }
                _dockedBottomPlayerInfo.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// Updates the view.
        /// </summary>
        private void UpdateView() {
            RemoveProcess(UPDATE_LEADERBOARD_SEASON_TIMER);

            // With no season there is no timer and the countdown text is left as it is.
            if (BaseModel<TycoonModeModel>.Instance.season == null) {
                return;
            }

            long seasonTimeRemaining = BaseModel<TycoonModeModel>.Instance.season.RemainingTimeInSeconds;

            // With time left, for example 90 seconds, the timer is scheduled and the text is
            // refreshed at once, so it does not stay stale for the first second.
            if (seasonTimeRemaining > 0) {
                AddTimedCall(UPDATE_LEADERBOARD_SEASON_TIMER, 1, UpdateSeasonTimer);
                UpdateSeasonTimer();
            } else {
                _seasonTimeRemaining.SetText(SEASON_ENDED);
            }
        }

        /// <summary>
        /// Updates the season timer.
        /// </summary>
        private void UpdateSeasonTimer() {

            if (BaseModel<TycoonModeModel>.Instance.season == null) {
                RemoveProcess(UPDATE_LEADERBOARD_SEASON_TIMER);
                return;
            }

            long seasonTimeRemaining = BaseModel<TycoonModeModel>.Instance.season.RemainingTimeInSeconds;

            if (seasonTimeRemaining > 0) {
                _seasonTimeRemaining.SetText(BaseModel<TycoonModeModel>.Instance.GetRemainingSeasonTime());
            } else {
                // Going back through UpdateView removes the timer and shows the season-ended text,
                // so ticking stops once time reaches zero.
                UpdateView();
            }
        }


        /// <summary>
        /// Serializable, so the icon and amount pairs can be assigned in the Inspector through the
        /// _prizes array.
        /// </summary>
        [System.Serializable]
        private struct Prize {
            public Image _prizeIcon;
            public TmpTextFormatter _prizeAmount;
        }
    }
}
