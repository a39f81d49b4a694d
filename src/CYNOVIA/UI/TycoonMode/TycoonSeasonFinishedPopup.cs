/*
 * Shows the player's results for a finished tycoon season and hands off to the next step of the
 * season-end sequence. Once resources load, it hides every reward slot, formats the subtitle, and
 * fills one slot per tier reward. While filling, it notes whether chips or bucks were among the
 * rewards and where their slots sit, then plays the show animation. The claim button plays the
 * hide animation. When that completes, the popup either opens the top finishers popup and passes
 * the chips and bucks flags on, or raises the completion event and plays the currency trail
 * effects itself, and then it destroys itself.
 */
using CYNOVIA.DataModels;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.Stats;
using CYNOVIA.Utils;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI.TycoonMode
{
    /// <summary>
    /// A popup that presents the results of the user's performance in the tycoon season just ended.
    /// </summary>
    public class TycoonSeasonFinishedPopup : Popup
    {
        #region Constants

        public const string SEASON_FINISH_POPUP = "SeasonFinishPopupData";

        /// <summary>
        /// Event raised once the season-end popups are done: here when the player is not on the
        /// leaderboard, otherwise by one of the later popups.
        /// </summary>
        public const string SEASON_END_DISPLAY_COMPLETE = "seasonEndDisplayComplete";

        /// <summary>
        /// Values of a reward's type field that GetRewardSprite uses to choose where the icon is
        /// loaded from.
        /// </summary>
        private const string REWARD_STANDARD = "standard";

        private const string REWARD_NONSTANDARD = "nonStandard";

        private const string REWARD_DISPLAYONLY = "displayOnly";

        private const string TYCOON_MODE_SPRITEBOOK = "tycoonModeSpriteBook";

        private const string COMMON_SPRITEBOOK = "CommonSpriteBook";

        /// <summary>
        /// Bundle names compared against a non-standard reward's bundle field to pick a sprite book
        /// instead of loading from that bundle directly.
        /// </summary>
        private const string COMMON_BUNDLE = "Common";

        private const string TYCOON_MODE_BUNDLE = "TycoonMode";

        #endregion Constants

        #region Private Variables

        /// <summary>
        /// Its text at load time is the format template for the subtitle; SetupData overwrites it
        /// with the formatted result.
        /// </summary>
        [SerializeField]
        private TMP_Text _subtitle;

        [SerializeField]
        private Animator _seasonFinishedPopupAnimator;

        /// <summary>
        /// Reward slots filled in order by SetRewards, so slot i shows tier reward i.
        /// </summary>
        [SerializeField]
        private Reward[] _rewards;

        /// <summary>
        /// Created on enable; it must exist before OnResourcesLoaded and the claim button drive its
        /// bShow parameter.
        /// </summary>
        private AnimatorManager _seasonFinishedAnimManager;

        /// <summary>
        /// World positions of the slots that hold the chips and bucks rewards, used as start points
        /// of the currency trail effects.
        /// </summary>
        private Vector3 _coinRewardPosition;

        private Vector3 _bucksRewardPosition;

        /// <summary>
        /// Set by SetRewards when a chips or bucks reward is present; they decide which trail
        /// effects play here or are forwarded to the top finishers popup.
        /// </summary>
        private bool _coinsRewarded;

        private bool _bucksRewarded;

        #endregion Private Variables

        #region Private Methods

        protected override void OnPopupEnable()
        {
            _seasonFinishedAnimManager = new AnimatorManager(_seasonFinishedPopupAnimator);
        }

        protected override void OnResourcesLoaded()
        {
            // Hides every slot first so that only the slots filled by SetRewards end up visible.
            ResetRewardsObjects();

            SetupData();

            Stat.TycoonModeSeasonEndPopup(
                BaseModel<TycoonModeSeasonRewardModel>.Instance.currentTier.GetStatFriendlyTierName()
            );

            // The show animation starts only after all data is set, so the popup appears already
            // filled.
            _seasonFinishedAnimManager.SetParameter("bShow", true);
        }

        public void OnClaimButtonClicked()
        {
            PlayButtonClickSound();

            Stat.TycoonModesSeasonClickedCollect(
                BaseModel<TycoonModeSeasonRewardModel>.Instance.currentTier.GetStatFriendlyTierName()
            );

            // Only the hide animation starts here; the follow-up work lives in
            // OnCloseAnimationComplete.
            _seasonFinishedAnimManager.SetParameter("bShow", false);

            PopupManager.FadeModal();
        }

        public void OnCloseAnimationComplete()
        {
            // if the player is on the leaderboard show their position.
            if (
                BaseModel<TycoonModeSeasonRewardModel>.Instance.GetPlayerOnLeaderboard() != null
            )
            {
                // No effects play in this branch; the flags travel with the next popup, which
                // plays the effects or passes the flags on again.
                PopupManager.AddPopup(TycoonTopFinishersPopup.TOP_FINISHERS_POPUP, _coinsRewarded, _bucksRewarded);
            }
            else
            {
                // alert the game scene that the rewards dialog is complete
                EventManager.TriggerEvent(SEASON_END_DISPLAY_COMPLETE);

                if (_coinsRewarded)
                {
                    ShowCoinCollectEffect();
                }

                if (_bucksRewarded)
                {
                    ShowBucksCollectEffect();
                }
            }

            // Runs in both branches, after the next step has already been started.
            DestroyAndCleanup();
        }

        /// <summary>
        /// Handles assigning data to objects in this popup.
        /// </summary>
        private void SetupData()
        {
            StringBuilder sb = new StringBuilder();

            var seasonRewardModel = BaseModel<TycoonModeSeasonRewardModel>.Instance;

            // The subtitle's current text is the template: {0} gets the tier name and {1} the
            // trophy count. For example, "{0}: {1} trophies" with tier Gold and 120 trophies gives
            // "Gold: 120 trophies". The template is overwritten, so a second call would format the
            // already formatted text.
            sb.AppendFormat(_subtitle.text, seasonRewardModel.currentTier.name, seasonRewardModel.trophyCount);

            _subtitle.SetText(sb.ToString());

            SetRewards();
        }

        /// <summary>
        /// Handles assigning reward data to the used reward objects.
        /// </summary>
        private void SetRewards()
        {
            var seasonRewardModel = BaseModel<TycoonModeSeasonRewardModel>.Instance;

            // Expects _rewards to have at least as many slots as there are tier rewards; slots
            // past the reward count stay hidden from ResetRewardsObjects.
            int rewardAmounts = seasonRewardModel.tierERewards.Length;

            for (int i = 0; i < rewardAmounts; i++)
            {
                Reward reward = _rewards[i];

                RewardDataModel tierRewardData = seasonRewardModel.tierERewards[i];

                if (!string.IsNullOrEmpty(tierRewardData.internalName))
                {
                    // Rewards are matched by internal name against the enum member names; if
                    // several chips rewards appear, the last one's slot position is kept.
                    if (tierRewardData.internalName == RewardDataModel.RewardType.CHIPS.ToString())
                    {
                        _coinsRewarded = true;

                        _coinRewardPosition = reward.rewardObj.transform.position;
                    }
                    else if (tierRewardData.internalName == RewardDataModel.RewardType.MONOPOLY_BUCKS.ToString())
                    {
                        _bucksRewarded = true;

                        _bucksRewardPosition = reward.rewardObj.transform.position;
                    }
                }

                reward.rewardIcon.sprite = GetRewardSprite(tierRewardData);

                // With a zero or negative quantity, the amount text is left as it was.
                if (tierRewardData.quantity > 0)
                {
                    reward.rewardAmount.SetText(tierRewardData.quantity);
                }

                reward.rewardObj.SetActive(true);
            }
        }

        /// <summary>
        /// This determines in which bundle the reward icon/sprite is located.
        /// </summary>
        private Sprite GetRewardSprite(RewardDataModel rewardData)
        {
            // Stays null when the type is none of the three known values, so the slot icon gets no
            // sprite.
            Sprite sprite = null;

            // standard type is located in the Common Sprite Book.
            if (rewardData.type == REWARD_STANDARD)
            {
                // Standard rewards look up an icon name derived from the internal name; the other
                // two types use the asset field directly.
                sprite = _resourceManager.GetSprite(
                    COMMON_SPRITEBOOK, rewardData.GetIconName(rewardData.internalName)
                );
            }
            // display only type is located within the Tycoon Mode Sprite Book.
            else if (rewardData.type == REWARD_DISPLAYONLY)
            {
                sprite = _resourceManager.GetSprite(
                       TYCOON_MODE_SPRITEBOOK, rewardData.asset
                    );
            }
            // non-standard type is located in either the Common Sprite Book for pack rewards
            // or the Tycoon Mode Sprite Book for Tycoon level rewards.
            else if (rewardData.type == REWARD_NONSTANDARD)
            {
                if (rewardData.bundle == COMMON_BUNDLE)
                {
                    sprite = _resourceManager.GetSprite(
                        COMMON_SPRITEBOOK, rewardData.asset
                    );
                }
                else if (rewardData.bundle == TYCOON_MODE_BUNDLE)
                {
                    sprite = _resourceManager.GetSprite(
                        TYCOON_MODE_SPRITEBOOK, rewardData.asset
                    );
                }
                else
                {
                    // Any other bundle name is loaded straight from that bundle by LoadSprite
                    // rather than taken from a sprite book.
                    sprite = _resourceManager.LoadSprite(
                        rewardData.bundle, rewardData.asset
                    );
                }
            }

            return sprite;
        }

        private void ShowCoinCollectEffect()
        {
            // Raised with true before the trail starts; the effect then flies from the chips slot
            // to the dashboard destination for its reward type.
            EventManager.TriggerEvent("dashboardUpdateOnDisable", true);

            UnityEngine.Object fxCoinCollect = _resourceManager.GetAsset("fx_coincollect");

            GameObject coinFX = Instantiate(fxCoinCollect) as GameObject;

            // If the loaded asset is not a GameObject, the cast yields null and no effect plays.
            if (coinFX != null)
            {
                CoinCollectEffect coinEffect = coinFX.GetComponent<CoinCollectEffect>();

                coinEffect.UseInputPosition = false;

                coinEffect.StartPosition = _coinRewardPosition;

                coinEffect.SetDestinationPosition(
                    Dashboard.BaseDashboardView.Instance.FindEffectDestination(coinEffect.RewardType).position
                );

                // Only the chips effect names a completion event; the bucks effect sets none.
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

                coinEffect.StartPosition = _bucksRewardPosition;

                coinEffect.SetDestinationPosition(
                    Dashboard.BaseDashboardView.Instance.FindEffectDestination(coinEffect.RewardType).position
                );

                coinEffect.ShowEffect();
            }
        }

        private void ResetRewardsObjects()
        {
            foreach (Reward rewardObj in _rewards)
            {
                rewardObj.rewardObj.SetActive(false);
            }
        }

        /// <summary>
        /// Handles Destroying the current view and cleaning up current game objects in use.
        /// </summary>
        private void DestroyAndCleanup()
        {
            Destroy(gameObject);
        }

        #endregion Private Methods

        #region Structs

        // Used for reward objects in this popup.
        [Serializable]
        private struct Reward
        {
            public GameObject rewardObj;

            public Image rewardIcon;

            public TmpTextFormatter rewardAmount;
        }

        #endregion structs
    }
}
