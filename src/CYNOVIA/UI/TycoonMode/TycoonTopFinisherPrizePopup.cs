/*
 * Shows the leaderboard prize won by a top finisher and plays the currency trails when it closes.
 * The top finishers popup opens it with one bool that says whether bucks were also rewarded. On
 * load it fills the placement text, the first leaderboard reward's icon and the coin reward
 * amount, records the icon's position, and plays the show animation. Closing plays the hide
 * animation. When that completes, the popup raises the season-end completion event, plays the
 * chips trail and the bucks trail if flagged, and destroys itself.
 */
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.Stats;
using CYNOVIA.Utils;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI.TycoonMode
{
    public class TycoonTopFinisherPrizePopup : Popup
    {
        #region Constants

        /// <summary>
        /// Key that the top finishers popup passes to the popup manager to open this popup.
        /// </summary>
        public const string TYCOON_TOP_FINISHER_PRIZE_POPUP = "TopFinisherPrizePopupData";

        private const string COMMON_SPRITE_BOOK = "CommonSpriteBook";

        private const string TYCOON_MODE_SPRITE_BOOK = "TycoonModeSpriteBook";

        #endregion Constants

        #region Private Variables

        [SerializeField]
        private Animator _topFinisherPrizeAnimator;

        [SerializeField]
        private Image _rewardIcon;

        [SerializeField]
        private TmpTextFormatter _rewardAmount;

        [SerializeField]
        private TMP_Text _placeAchieved;

        private AnimatorManager _topFinsherPrizeAnimManager;

        private TycoonModeSeasonRewardModel _seasonRewardModel;

        private Vector3 _coinRewardPosition;

        private bool _bucksRewarded;

        #endregion Private Variables

        protected override void SetPopupParams(object[] paramList)
        {
            if (paramList.Length > 0)
            {
                // The only parameter is the bucks flag; with no parameters it stays false.
                _bucksRewarded = (bool)paramList[0];
            }
        }

        protected override void PopupAwake()
        {
            _topFinsherPrizeAnimManager = new AnimatorManager(_topFinisherPrizeAnimator);
        }

        /// <summary>
        /// Main method for this popup, handles setting all the data to their appropriate slots.
        /// </summary>
        protected override void OnResourcesLoaded()
        {
            _seasonRewardModel = BaseModel<TycoonModeSeasonRewardModel>.Instance;

            _placeAchieved.SetText(_seasonRewardModel.GetPlayerPlacement());

            // Only the first leaderboard reward is shown, so the list must hold at least one
            // entry.
            var reward = _seasonRewardModel.leaderboardRewards[0];

            _rewardIcon.sprite = _resourceManager.GetSprite(
                COMMON_SPRITE_BOOK, reward.GetIconName(reward.internalName)
            );

            // The amount comes from the model's coin reward value, not from the quantity of the
            // reward whose icon is shown.
            _rewardAmount.SetText(_seasonRewardModel.LeaderboardCoinReward);

            // Both trail effects start from this icon's world position.
            _coinRewardPosition = _rewardIcon.gameObject.transform.position;

            Stat.TycoonModeTopFinisherPrizePopup(_seasonRewardModel.leaderboardPlacement);

            _topFinsherPrizeAnimManager.SetParameter("bShow", true);
        }

        protected override void OnPopupCloseButtonClicked()
        {
            Stat.TycoonModeTopFinisherPrizeClickedCollect(_seasonRewardModel.leaderboardPlacement);

            // Logs the same placement as on open; the close work follows in
            // OnCloseAnimationComplete.
            _topFinsherPrizeAnimManager.SetParameter("bShow", false);
        }

        public void OnCloseAnimationComplete()
        {
            EventManager.TriggerEvent(TycoonSeasonFinishedPopup.SEASON_END_DISPLAY_COMPLETE);

            // The chips trail plays unconditionally; only the bucks trail depends on the passed
            // flag.
            ShowCoinCollectEffect();

            if (_bucksRewarded)
            {
                ShowBucksCollectEffect();
            }

            DestroyAndCleanup();
        }

        /// <summary>
        /// Handles the effect for when the player collects their Chips reward.
        /// </summary>
        private void ShowCoinCollectEffect()
        {
            // Raised with true before the trail; the effect flies from the icon to the dashboard
            // destination for its reward type and raises updatecoins when done.
            EventManager.TriggerEvent("dashboardUpdateOnDisable", true);

            UnityEngine.Object fxCoinCollect = _resourceManager.GetAsset("fx_coincollect");

            GameObject coinFX = Instantiate(fxCoinCollect) as GameObject;

            if (coinFX != null)
            {
                CoinCollectEffect coinEffect = coinFX.GetComponent<CoinCollectEffect>();

                coinEffect.UseInputPosition = false;

                coinEffect.StartPosition = _coinRewardPosition;

                coinEffect.SetDestinationPosition(
                    Dashboard.BaseDashboardView.Instance.FindEffectDestination(coinEffect.RewardType).position
                );

                coinEffect.OnCompleteEvent = "updatecoins";

                coinEffect.ShowEffect();
            }
        }

        /// <summary>
        /// Handles the effect for when the player collects their Monopoly Bucks reward.
        /// </summary>
        private void ShowBucksCollectEffect()
        {
            EventManager.TriggerEvent("dashboardUpdateOnDisable", true);

            UnityEngine.Object fxBucksCollect = _resourceManager.GetAsset("fx_buckscollect");

            GameObject bucksFx = Instantiate(fxBucksCollect) as GameObject;

            if (bucksFx != null)
            {
                CoinCollectEffect coinEffect = bucksFx.GetComponent<CoinCollectEffect>();

                coinEffect.UseInputPosition = false;

                coinEffect.StartPosition = _coinRewardPosition;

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
    }
}
