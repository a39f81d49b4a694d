/*
 * Lists the top three finishers of the ended tycoon season and, if the player placed, either the
 * player's own row or the prize earned. The season finished popup opens it with two bools that say
 * whether chips and bucks were rewarded. When resources load and the player is on the leaderboard,
 * it instantiates up to three rows. For ranks above three it then shows the player's own row; for
 * ranks of three and below it fills the reward slots and marks the player eligible. The continue
 * button plays the hide animation. Once that completes, the popup either opens the prize popup
 * with only the bucks flag, or raises the completion event and plays the trails itself, and then
 * destroys itself.
 */
using CYNOVIA.DataModels;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.Stats;
using CYNOVIA.UI.Dashboard;
using CYNOVIA.Utils;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI.TycoonMode
{
    /// <summary>
    /// A popup that presents the user with the top finishers for the Tycoon mode season just ended.
    /// </summary>
    public class TycoonTopFinishersPopup : Popup
    {
        #region Constants

        /// <summary>
        /// Key that the season finished popup passes to the popup manager to open this popup.
        /// </summary>
        public const string TOP_FINISHERS_POPUP = "TopFinishersPopupData";

        private const string COMMON_SPRITE_BOOK = "CommonSpriteBook";

        #endregion Constants

        #region Variables

        [SerializeField]
        private Animator _topFinishersPopupAnimator;
        /// <summary>
        /// Row prefab cloned for each top-three entry and for the player's own row.
        /// </summary>
        [SerializeField]

        private LeaderboardItemView _leaderboardItem;

        [SerializeField]
        private Transform _leaderboardContent;

        /// <summary>
        /// Start point of both currency trail effects played from this popup.
        /// </summary>
        [SerializeField]
        private Transform _currencyTrailStartPosition;

        [Space(10f)]
        [Header("Reward Data")]
        [SerializeField]
        private GameObject _rewardZone;

        /// <summary>
        /// Reward slots filled in list order by SetLeaderboardReward.
        /// </summary>
        [SerializeField]
        private RewardData [] _rewards;

        [Space(10f)]
        [Header("Player Data")]
        [SerializeField]
        private GameObject _playerItemZone;
        /// <summary>
        /// Parent of the player's own row inside _playerItemZone; used only for ranks above three.
        /// </summary>
        [SerializeField]

        private Transform _playerItemParent;

        private TycoonModeSeasonRewardModel _seasonRewardModel;

        private TycoonModeTopPlayerDataModel _player;

        private AnimatorManager _topFinishersAnimManager;

        /// <summary>
        /// Set only by SetLeaderboardReward; decides whether closing opens the prize popup.
        /// </summary>
        private bool _isEligibleForPrize;

        private bool _coinsRewarded;

        private bool _bucksRewarded;

        private TycoonModeModel _tycoonMode;

        #endregion Variables

        #region Private Methods

        protected override void SetPopupParams(object[] paramList)
        {
            if (paramList.Length > 0)
            {
                // Parameters come in the order chips flag, then bucks flag, as the season finished
                // popup passes them; with none, both stay false.
                _coinsRewarded = (bool)paramList[0];

                _bucksRewarded = (bool)paramList[1];
            }
        }

        protected override void PopupAwake()
        {
            _isEligibleForPrize = false;

            _topFinishersAnimManager = new AnimatorManager(_topFinishersPopupAnimator);
        }

        protected override void OnResourcesLoaded()
        {
            _tycoonMode = BaseModel<TycoonModeModel>.Instance;

            _seasonRewardModel = BaseModel<TycoonModeSeasonRewardModel>.Instance;

            _player = _seasonRewardModel.GetPlayerOnLeaderboard();
            // When the player is not on the leaderboard, no rows or rewards are filled, yet the
            // stat is still logged and the popup still shows.
            if (_player != null)
            {
                SetLeaderboardData();

                int tycoonPlayerRank = _tycoonMode.GetPlayerRank(_seasonRewardModel.topPlayers);

                // For example, rank 5 adds the player's own row below the top three, while rank 2
                // fills the reward slots instead.
                if (tycoonPlayerRank > 3)
                {
                    SetPlayerItemData(tycoonPlayerRank);
                }
                else
                {
                    SetLeaderboardReward();
                }
            }

            Stat.TycoonModeTopFinisherPopup();

            _topFinishersAnimManager.SetParameter("bShow", true);
        }

        public void OnContinueButtonClicked()
        {
            PlayButtonClickSound();

            Stat.TycoonModeTopFinisherClickedClose();

            // Only the hide animation starts here; the closing work follows in
            // OnCloseAnimationComplete.
            _topFinishersAnimManager.SetParameter("bShow", false);
        }


        public void OnCloseAnimationComplete()
        {
            if (_isEligibleForPrize)
            {
                // Only the bucks flag is passed on; the prize popup plays its chips trail
                // regardless of _coinsRewarded.
                PopupManager.AddPopup(TycoonTopFinisherPrizePopup.TYCOON_TOP_FINISHER_PRIZE_POPUP, _bucksRewarded);
            }
            else
            {
                EventManager.TriggerEvent(TycoonSeasonFinishedPopup.SEASON_END_DISPLAY_COMPLETE);

                if (_coinsRewarded)
                {
                    ShowCoinCollectEffect();
                }

                if (_bucksRewarded)
                {
                    ShowBucksCollectEffect();
                }
            }

            // Runs in both branches, once the next step has already been started.
            DestroyAndCleanup();
        }

        /// <summary>
        /// Creates instances of leaderboard item views and assigns them a rank respectively
        /// then assigns a TycoonModeTopPlayerDataModel to that instance.
        /// </summary>
        private void SetLeaderboardData()
        {
            // Rows take ranks 1 to 3 in the order of topPlayers, so the list's order sets the
            // displayed ranks; fewer than three entries yield fewer rows.
            int rank = 1;

            foreach (TycoonModeTopPlayerDataModel topPlayer in _seasonRewardModel.topPlayers)
            {
                if (rank > 3)
                {
                    break;
                }

                LeaderboardItemView item = Instantiate(_leaderboardItem, _leaderboardContent);

                item.SetPlayer(topPlayer, rank);

                rank++;
            }
        }

        /// <summary>
        /// If the player is not among the top 3, the player's item is set in the designated leaderboard item
        /// position which appears after the top 3 leaderboard items + a period symbol to denote a break faciliitating
        /// the rest of the list.
        /// </summary>
        /// <param name="rank"> The player's rank on the leaderboard. </param>
        private void SetPlayerItemData(int rank)
        {
            _playerItemZone.SetActive(true);

            // This row shows the rank from GetPlayerRank rather than a position counted in this
            // popup.
            LeaderboardItemView item = Instantiate(_leaderboardItem, _playerItemParent);

            item.SetPlayer(_player, rank);
        }

        /// <summary>
        /// Handles setting the leaderboard reward for ranks in the top 3.
        /// </summary>
        private void SetLeaderboardReward()
        {
            // A null reward list leaves the zone hidden and the player not eligible; an empty list
            // still shows the zone and sets eligibility.
            if (_seasonRewardModel.leaderboardRewards != null)
            {
                RewardData reward;

                int rewardCounter = 0;

                foreach (RewardDataModel rewardData in _seasonRewardModel.leaderboardRewards)
                {
                    // Expects _rewards to have at least as many slots as there are leaderboard
                    // rewards.
                    reward = _rewards[rewardCounter];

                    reward.rewardIcon.sprite = _resourceManager.GetSprite(
                        COMMON_SPRITE_BOOK, rewardData.GetIconName(rewardData.internalName)
                    );

                    reward.rewardAmount.SetText(rewardData.quantity);

                    reward.rewardItem.SetActive(true);

                    rewardCounter++;
                }

                _rewardZone.SetActive(true);

                _isEligibleForPrize = true;
            }
        }

        private void ShowCoinCollectEffect()
        {
            // Raised with true before the trail; the effect flies from the trail start to the
            // dashboard destination for its reward type and raises updatecoins when done.
            EventManager.TriggerEvent("dashboardUpdateOnDisable", true);

            UnityEngine.Object fxCoinCollect = _resourceManager.GetAsset("fx_coincollect");

            GameObject coinFX = Instantiate(fxCoinCollect) as GameObject;

            if (coinFX != null)
            {
                CoinCollectEffect coinEffect = coinFX.GetComponent<CoinCollectEffect>();

                coinEffect.UseInputPosition = false;

                coinEffect.StartPosition = _currencyTrailStartPosition.position;

                coinEffect.SetDestinationPosition(
                    Dashboard.BaseDashboardView.Instance.FindEffectDestination(coinEffect.RewardType).position
                );

                coinEffect.OnCompleteEvent = "updatecoins";

                coinEffect.ShowEffect();
            }
        }

        private void ShowBucksCollectEffect()
        {
            EventManager.TriggerEvent("dashboardUpdateOnDisable", true);

            UnityEngine.Object fxBucksCollect = _resourceManager.GetAsset("fx_buckscollect");

            GameObject bucksFx = Instantiate(fxBucksCollect) as GameObject;

            if (bucksFx != null)
            {
                CoinCollectEffect coinEffect = bucksFx.GetComponent<CoinCollectEffect>();

                coinEffect.UseInputPosition = false;

                // Unlike the chips trail, the bucks trail sets no completion event.
                coinEffect.StartPosition = _currencyTrailStartPosition.position;

                coinEffect.SetDestinationPosition(
                    Dashboard.BaseDashboardView.Instance.FindEffectDestination(coinEffect.RewardType).position
                );

                coinEffect.ShowEffect();
            }
        }

        private void DestroyAndCleanup()
        {
            Destroy(gameObject);
        }

        #endregion Private Methods

        #region Structs

        [Serializable]
        private struct RewardData
        {
            public GameObject rewardItem;

            public Image rewardIcon;

            public TmpTextFormatter rewardAmount;
        }

        #endregion Stucts
    }
}
