using CYNOVIA.DataModels;
using CYNOVIA.Models;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI.TycoonMode {
    /// <summary>
    /// Sets the leaderboardData dynamically on its child views.
    /// </summary>
    public class LeaderboardVirtualScroller : VirtualContentScroller {
        private TycoonModeTopPlayerDataModel[] _topPlayers;
        private TycoonModeTopPlayerDataModel _player;
        private int _playerRank;
        private bool _playerVisible;
        private bool _playerPinnedTop;
        private float _lastOffset;
        /// <summary>
        /// Used to force an update a bit longer at the beginning, to check if player record on top visible already.
        /// </summary>
        private int _initialUpdateCount;

        /// <summary>
        /// Save the leaderboard data for use.
        /// </summary>
        /// <param name="topPlayers"></param>
        public void SetPlayers(TycoonModeTopPlayerDataModel[] topPlayers) {
            _initialUpdateCount = 10;
            _topPlayers = null;
            _topPlayers = topPlayers;
            _player = BaseModel<TycoonModeLeaderboardModel>.Instance.GetPlayerOnLeaderboard();
            _playerRank = BaseModel<TycoonModeModel>.Instance.GetPlayerRank(BaseModel<TycoonModeLeaderboardModel>.Instance.topPlayers);
            _lastOffset = this.transform.localPosition.y;
            UpdateDataElements();

            if (_player != null) {
                IsPlayerVisible();
            }
        }

        /// <summary>
        /// Gets the data length to be used in VirtualContentScroller.  
        /// </summary>
        /// <returns>Data length.</returns>
        public override int GetDataLength() {
            if (_topPlayers != null) {
                return _topPlayers.Length;
            } else {
                return 0;
            }
        }

        /// <summary>
        /// Checks if player is visible or not.
        /// </summary>
        public override void ManagedUpdate() {
            if (this == null) {
                return;
            }

            //This case happens at the beginning
            if (_initialUpdateCount > 0) {
                IsPlayerVisible();
                _initialUpdateCount--;
            }

            //Here, in case of bounce, we force also an update.
            if (this.transform != null) {
                float currentPosition = this.transform.localPosition.y;

                if (currentPosition < _lastOffset || currentPosition > _lastOffset) {
                    IsPlayerVisible();
                }

                _lastOffset = currentPosition;
            }

            base.ManagedUpdate();
        }

        /// <summary>
        /// Called by the VirtualContentScroller to update each view with the proper data.
        /// </summary>
        /// <param name="rt">View to be updated.</param>
        /// <param name="index">Index to be updated.</param>
        protected override void UpdateElementAtIndex(RectTransform rt, int index) {
            LeaderboardItemView leaderboardItemView = rt.GetComponent<LeaderboardItemView>();

            if (_topPlayers != null) {
                TycoonModeTopPlayerDataModel topPlayer = GetTopPlayerByIndex(index);
                int rank = index + 1;
                leaderboardItemView.SetPlayer(topPlayer, rank);
            }
        }

        /// <summary>
        /// Gets top player on leaderboard list by its index,
        /// </summary>
        /// <param name="index">Index of the top player.</param>
        /// <returns>A top player on the leaderboard.</returns>
        private TycoonModeTopPlayerDataModel GetTopPlayerByIndex(int index) {
            TycoonModeTopPlayerDataModel topPlayer = null;

            if (index >= 0 && index < _topPlayers.Length) {
                topPlayer = _topPlayers[index];
            }

            return topPlayer;
        }

        /// <summary>
        /// Checks if the player was found on the leaderboard list and if it is currently in visible range.
        /// </summary>
        private void IsPlayerVisible() {
            LeaderboardItemView leaderboardItem;
            TycoonModeTopPlayerDataModel child;
            bool found = false;
            int index = 0;
            foreach (RectTransform rt in _elements) {
                leaderboardItem = rt.GetComponent<LeaderboardItemView>();
                child = leaderboardItem.Player;

                if (child == null) {
                    return;
                }

                if (child.playerId == BaseModel<PlayerModel>.Instance.id) {
                    found = true;
                    bool above = IsElementAboveViewingThreshold(index);
                    bool below = IsElementBelowViewingThreshold(index);

                    EventManager.TriggerEvent("setDockedPlayerVisible", _player, _playerRank, above, true);
                    EventManager.TriggerEvent("setDockedPlayerVisible", _player, _playerRank, below, false);
                    _playerPinnedTop = above;
                }

                index++;
            }

            //If it's not found, check if we saved its state before, to avoid double events access
            if (!found && !_playerPinnedTop && _player != null) {
                EventManager.TriggerEvent("setDockedPlayerVisible", _player, _playerRank, true, false);
            }
        }
    }
}
