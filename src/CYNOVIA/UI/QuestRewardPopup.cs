/*
 * Shows the quest-complete popup and records the rewards and stats for the quest just finished.
 * The static setters must run before the popup opens. OnPopupEnable reads the stored name, and
 * OnResourcesLoaded and OnCloseButton read the stored set id to choose between prestige stats and
 * regular stats. When resources are loaded, the popup reads the reward list for the active dialog
 * event, builds one row per reward, sums their quantities and plays the show animation. Animation
 * events then enable the close button and, after the hide animation, destroy the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using SyneMex.AnimationManagement;
using SyneMex.ServerComs.Models;
using SyneMex.Utils;
using CYNOVIA.DataModels;
using CYNOVIA.Models;
using CYNOVIA.Stats;
using SyneMex.Events;
using CYNOVIA.UI.Dashboard;
using CYNOVIA.PopupManagement;
using CYNOVIA.Audio;
using CYNOVIA.FTUE;

namespace CYNOVIA.UI
{
	public class QuestRewardPopup : Popup
	{
		[SerializeField] protected Animator _questRewardAnimator;
        protected AnimatorManager _questRewardAnimatorManager;

		private const string REWARD_STANDARD = "standard";
		private const string REWARD_NONSTANDARD = "nonStandard";
		private const string REWARD_DISPLAYONLY = "displayOnly";

		private const string COMMON_BUNDLE = "Common";
		private const string QUEST_LOG_BUNDLE = "QuestLog";
		private const string COMMON_SPRITEBOOK = "CommonSpriteBook";
        private const string QUEST_LOG_SPRITEBOOK = "QuestLogSpriteBook";

        /// <summary>
        /// These are static, so the values outlive any one popup instance; each new completion
        /// overwrites them.
        /// </summary>
        static int _completedQuestSetId;
        static string _completedQuestName;
        static string _completedQuestId;

		[SerializeField] protected Transform _rewardItemList;
		[SerializeField] protected TextMeshProUGUI _questNameText;
		[SerializeField] protected QuestRewardItemView _rewardItemPrefab;

		protected RewardDataModel[] _rewardData;
		protected List<QuestRewardItemView> _activeRewarditems = new List<QuestRewardItemView>();
		protected int _statRewardTotal;
        protected bool _canClose;

        /// <summary>
        /// Write-only setters, and each one also copies its value into a StatsManager field so
        /// later stat calls carry it.
        /// </summary>
        public static int CompletedQuestSetId
        {
            set
            {
                _completedQuestSetId = value;
                StatsManager.SetField("special_type", QuestModel.Instance.GetQuestSetType(_completedQuestSetId));
            }
        }

        public static string CompletedQuestName
        {
            set
            {
                _completedQuestName = value;
                StatsManager.SetField("quest_name", _completedQuestName);
            }
        }

        public static string CompletedQuestId
        {
            set
            {
                _completedQuestId = value;
                StatsManager.SetField("quest_id", _completedQuestId);
            }
        }

		protected override void PopupAwake()
		{
            _questRewardAnimatorManager = new AnimatorManager(_questRewardAnimator);
		}

		/// <summary>
		/// The quest name must be set through CompletedQuestName before the popup is enabled, or
		/// the previous quest's name is shown.
		/// </summary>
		protected override void OnPopupEnable()
		{
			_questNameText.SetText(_completedQuestName);
		}

		protected override void OnResourcesLoaded()
		{
            // If the active event index is past the end of the sequence (for example, length 2
            // with index 2), the method returns early. No rows are built and bShow is never set,
            // so the popup stays hidden and can't be closed by its button.
            if (QuestCompleteModel.Instance.dialogEventSequence.Length > DialogManager.ActiveDialogEvent)
            {
                _rewardData = QuestCompleteModel.Instance.dialogEventSequence[DialogManager.ActiveDialogEvent].eRewards;
            }
            else
            {
                return;
            }
			_statRewardTotal = 0;

			if(_rewardData == null)
			{
				Debug.LogError("Quest Reward Data was null.");
				return;
			}

			// Every reward's quantity is added, whatever its type. For example, rewards of 500 and
			// 0 give 500, and that total is reported as the coin reward on close.
			for (int i = 0; i < _rewardData.Length; ++i)
			{
				_statRewardTotal += _rewardData[i].quantity;

				CreateRewardItem(_rewardData[i]);
			}

			if(FTUEManager.IsActive && FTUEManager.IsCurrentStage(FTUEFlag.FTUE_CompleteFirstQuest))
			{
				Stat.FTUEStage(FTUEStat.FTUE_Stat_QuestCompleteImpression);
			}

            if (QuestModel.Instance.GetQuestSetType(_completedQuestSetId) == "prestige")
			{
                Stat.SpecialQuestCompletePopup();
			}
			else
			{
                Stat.QuestCompletePopup();
			}

			_questRewardAnimatorManager.SetParameter("bShow", true);
			SoundManager.PlayFromSoundBank("questcomplete");
		}

		protected void CreateRewardItem(RewardDataModel rewardData)
		{
			QuestRewardItemView itemView = Instantiate(_rewardItemPrefab, _rewardItemList);

			Sprite currentSprite = null;

			// Chooses the sprite source by reward type. Standard rewards use an icon name derived
			// from the internal name in the common book. Display-only rewards use the asset name
			// in the quest log book. Non-standard rewards use their bundle, loading from that
			// bundle directly when it is neither of the two known books. Any other type leaves the
			// sprite null.
			if(rewardData.type == REWARD_STANDARD)
			{
                currentSprite = _resourceManager.GetSprite(COMMON_SPRITEBOOK, rewardData.GetIconName(rewardData.internalName));
			}
			else if(rewardData.type == REWARD_DISPLAYONLY)
			{
                currentSprite = _resourceManager.GetSprite(QUEST_LOG_SPRITEBOOK, rewardData.asset);
			}
			else if(rewardData.type == REWARD_NONSTANDARD)
			{
				if(rewardData.bundle == COMMON_BUNDLE)
				{
					currentSprite = _resourceManager.GetSprite(COMMON_SPRITEBOOK, rewardData.asset);
				}
				else if(rewardData.bundle == QUEST_LOG_BUNDLE)
				{
					currentSprite = _resourceManager.GetSprite(QUEST_LOG_SPRITEBOOK, rewardData.asset);
				}
				else
				{
                    currentSprite = _resourceManager.LoadSprite(rewardData.bundle, rewardData.asset);
				}
			}

            // Sets only the local z to 0 after parenting, keeping x and y where they were
            // instantiated.
            itemView.transform.localPosition = new Vector3(itemView.transform.localPosition.x, itemView.transform.localPosition.y, 0f);

			itemView.DisplayData(rewardData, currentSprite);
			_activeRewarditems.Add(itemView);
		}

		public void OnCloseButton()
		{
			// _canClose becomes true only in OnShowAnimationComplete and goes back to false below.
			// Presses during the show or hide animation therefore don't repeat the stats or the
			// coin effect.
			if(!_canClose) return;

			if(FTUEManager.IsActive && FTUEManager.IsCurrentStage(FTUEFlag.FTUE_CompleteFirstQuest))
			{
				Stat.FTUEStage(FTUEStat.FTUE_Stat_QuestCompleteCollectReward);
			}          

            if (QuestModel.Instance.GetQuestSetType(_completedQuestSetId) == "prestige")
			{
                Stat.SpecialQuestCompleteCollectClicked();
                Stat.SpecialQuestCompleteCoinReward(_statRewardTotal);
			}
			else
			{
                Stat.QuestCompleteCollectClicked();
                Stat.QuestCompleteCoinReward(_statRewardTotal);
			}

			// Tells the dashboard to update on disable before the coin effect starts.
			EventManager.TriggerEvent("dashboardUpdateOnDisable", true);

			Object coinEffect = _resourceManager.GetAsset("fx_coincollect");
			// If the loaded asset isn't a GameObject, the as-cast gives null and the effect is
			// skipped.
			GameObject coinEffectObj = Instantiate(coinEffect) as GameObject;

			if(coinEffectObj != null)
			{
				CoinCollectEffect collectionEffect = coinEffectObj.GetComponent<CoinCollectEffect>();
				collectionEffect.UseInputPosition = true;
                collectionEffect.SetDestinationPosition(BaseDashboardView.Instance.FindEffectDestination(collectionEffect.RewardType).position);
				// When the flight ends, the effect raises "updatecoins" so the coin display
				// refreshes.
				collectionEffect.OnCompleteEvent = "updatecoins";
				collectionEffect.CurvePointIndex = 0;
				collectionEffect.ShowEffect();
			}
			_canClose = false;

			// Starts the hide animation; its end event calls OnCloseAnimationComplete, which
			// destroys the popup.
			_questRewardAnimatorManager.SetParameter("bShow", false);
		}

		public void OnShowAnimationComplete()
		{
            _canClose = true;
		}

		public void OnCloseAnimationComplete()
		{
            Destroy(gameObject);
		}
	}
}
