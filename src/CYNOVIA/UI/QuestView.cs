/*
 * Drives one quest card in the quest log. It has two modes: DisplayData for a claimable quest and
 * DisplayCompleteData for a completed one. The mode flag decides whether RefreshData plays the
 * completion trigger. Pressing the card records stats and then claims through the parent popup if
 * the player has enough currency. Otherwise it opens an out-of-cash popup, or a notice plus a
 * cash-out when the slot state has blocked completion. While the FTUE is active, the current stage
 * receives each refresh and spawn together with a callback that presses the button.
 */
using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using CYNOVIA.Models;
using CYNOVIA.Audio;
using CYNOVIA.UI.Utils;
using CYNOVIA.Utils;
using CYNOVIA.Stats;
using CYNOVIA.UI.Dashboard;
using CYNOVIA.PopupManagement;
using CYNOVIA.ProcessManagement;
using CYNOVIA.StateMachine;
using SyneMex.Utils;
using CYNOVIA.FTUE;

namespace CYNOVIA.UI
{
	public class QuestView : ManagedMonoBehaviour
	{
		public QuestLogPopup _parentPopup;

		public const string SIMULATE_QUEST_BUTTON_PRESS = "simulateQuestButtonPress";
		#region Variables
        [SerializeField] private Animator _questAnimator;
        protected AnimatorManager _questAnimatorManager;
        [SerializeField] private Animator _questCompleteButtonAnimator;
        protected AnimatorManager _questCompleteButtonAnimatorManager;

		[SerializeField] private TextMeshProUGUI _questTitle;
		[SerializeField] private TextMeshProUGUI _questInfo;
		[SerializeField] private TmpCreditsTextFormatter _questCost;
		[SerializeField] private Image _portrait;
		[SerializeField] private Button _completeButton;

		/// <summary>
		/// The quest-log set id, sent to QuestLogPopup as a string on claim; DisplayCompleteData
		/// sets it to -1.
		/// </summary>
		private int _questSetId;
		private QuestDataModel _questData;

		private bool _displayCompletion;
		private bool _questCompletionBlocked; // Used to prevent spin button counting towards someone elses quest
		#endregion

		protected override void OnResourcesLoaded()
		{
			_parentPopup.OnResourceLoadCompleted();
		}

        protected override void ManagedStart()
        {
			// Animator managers may already exist, because DisplayCompleteData or RefreshData can
			// run before Start and create them.
			if (_questAnimatorManager == null) // Will initialized from DisplayCompleteData if needed
				InitializeAnimatorManagers();
			
            // We update this animator on its first frame because the "appear" value
            // will not be set properly in the positioning of the children the first time they appear
			if (_questAnimator != null)
            	_questAnimator.Update(0f);
        }

        protected void InitializeAnimatorManagers()
        {
            _questAnimatorManager = new AnimatorManager(_questAnimator);
            _questCompleteButtonAnimatorManager = new AnimatorManager(_questCompleteButtonAnimator);
        }

		protected override void OnManagedEnable()
		{
            EventManager.StartListening(SIMULATE_QUEST_BUTTON_PRESS, OnSimulateQuestButtonPress);
		}

		protected override void OnManagedDisable()
		{
            EventManager.StopListening(SIMULATE_QUEST_BUTTON_PRESS, OnSimulateQuestButtonPress);
		}

		public void OnQuestButton()
		{
			// The parent can lock all cards, for example while it is busy, and then presses do
			// nothing.
			if(_parentPopup.BlockTaskSelection) return;

			// Set from the "checkSpecialAward" reply in DisplayData; the notice tells the player
			// to finish the slot first.
			if(_questCompletionBlocked)
			{
                GenericPopupUtil.AddGenericOneButtonPopup(
                    "UpdatePopupData", 
                    "Before You Go…", 
                    "You’ve made progress in this slot. Please check it before you go.", 
                    "OK", null);
				// Move the player straight to the casion when this happens, its the cleanest
				EventManager.TriggerEvent("requestCashOut");
				// Closes the whole quest log after requesting the cash-out.
				_parentPopup.OnCloseButton();
			}
			else
			{				
				// The quest's stat fields are set before the click stats so those events carry
				// this quest's id, name and set type.
				StatsManager.SetField("quest_id", _questData.name);
				StatsManager.SetField("quest_name", _questData.questName);
				StatsManager.SetField("special_type", QuestModel.Instance.GetQuestSetType(_questSetId));

                if(QuestModel.Instance.GetQuestSetType(_questSetId) == "prestige"){
					Stat.SpecialQuestClicked();
				}else{
					Stat.QuestClicked();
				}

				// The click sound plays only outside the FTUE or once its current stage has
				// finished.
				if(FTUEManager.IsCurrentStageFinished || !FTUEManager.IsActive)
				{
					SoundManager.PlayFromSoundBank("buttonclick");
				}

				// Equal amounts pass; for example, 100 bucks against a cost of 100 claims the
				// quest.
				if(PlayerModel.Instance.MonopolyBucks >= _questData.cost)
				{
					if(QuestModel.Instance.GetQuestSetType(_questSetId) == "prestige"){
                        Stat.SpecialQuestSpentMonopolyBucks(_questData.cost);
					}else{
                        Stat.QuestSpentMonopolyBucks(_questData.cost);
					}
					_parentPopup.OnQuestClaim(_questSetId.ToString());
				}
				else
				{
					// Do not have enough funds
					if(QuestModel.Instance.GetQuestSetType(_questSetId) == "prestige"){
                        Stat.SpecialQuestInsufficientBucksPopup();
					}else{
						Stat.QuestInsufficientBucksPopup();
					}
                    PopupManager.AddPopup("QuestLogOutOfCashData");
				}
			}
		}
		
		public void OnCheckMarkAppear() 
		{
			SoundManager.PlayFromSoundBank("movetoken");
		}

		public void OnQuestCompleteAnimComplete()
		{
			_questAnimatorManager.SetParameter("bShow", false);
		}

		public void OnHideQuestAnimComplete()
		{
			_parentPopup.OnQuestCompleteShown();
		}
		
		public void DisplayData(int questSetId, QuestDataModel questData, QuestLogPopup parentView)
		{
			// Resets to the claimable mode, so a card reused after DisplayCompleteData no longer
			// plays the completion trigger.
			_displayCompletion = false;
			_questSetId = questSetId;
			_questData = questData;
			_parentPopup = parentView;

			// Display out quest data
			_questTitle.SetText(questData.questName);
			_questInfo.SetText(questData.questDescription);
            _questCost.SetText((long)questData.cost);

            _portrait.sprite = _resourceManager.LoadSprite("commondialog", questData.image);

			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0f);
			
			// Quest is not completable because there was a special award pushing you to the slots
			if(StateMachine.SceneStateMachine.GetCurrentState() == States.SlotGameState)
			{
				// Get count of tasks completed since we started FTUE
				var results = EventManager.TriggerEventWithResult("checkSpecialAward");

				// The first value of the first reply is taken as the block flag. Outside the slot
				// state, or when nothing replies, the flag keeps its previous value.
				if(results.Count > 0)
				{
					_questCompletionBlocked = (bool)results[0][0];
				}
			}
		}

		public void DisplayCompleteData(QuestDataModel questData, QuestLogPopup parentView)
		{
			if(_questAnimatorManager == null) // If OnEnable is called before Start -- which happens
				InitializeAnimatorManagers();

			_displayCompletion = true;
			// No quest set remains once the set is complete, so -1 is stored.
			_questSetId = -1; // Doesn't exist since you have completed set
			_questData = questData;
			_parentPopup = parentView;

			// Display out quest data
			_questTitle.SetText(questData.questName);
			_questInfo.SetText(questData.questDescription);
            _questCost.SetText((long)questData.cost);

            _portrait.sprite = _resourceManager.LoadSprite("commondialog", questData.image);

			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0f);
		}

		public void RefreshData()
		{
			if(_questAnimatorManager == null) // If OnEnable is called before Start -- which happens
				InitializeAnimatorManagers();
			
			// Completion cards play "tComplete" as well as bShow; OnQuestCompleteAnimComplete then
			// hides the card and OnHideQuestAnimComplete notifies the parent.
			if(_displayCompletion)
			{
				_questAnimatorManager.SetTrigger("tComplete");
			}
			_questAnimatorManager.SetParameter("bShow", true);

			TriggerFtueEvent(true);
		}

		public void OnSpawnComplete()
		{
			TriggerFtueEvent(false);
		}

		private void TriggerFtueEvent(bool refreshData)
		{
			if(FTUEManager.IsActive)
			{
				// Passes OnQuestButton so the FTUE stage can press the card itself; refreshData is
				// true from RefreshData and false from OnSpawnComplete.
				FTUEManager.CurrentStage.ftueEvent.OnTriggerQuestEvent(_parentPopup, refreshData, _displayCompletion, OnQuestButton);
			}
		}
		
		private void OnSimulateQuestButtonPress(object[] paramList)
		{
			// The first parameter must be a bool; it only changes the button's visual state and
			// claims nothing.
			bool skip = (bool)paramList[0];
			if(skip)
			{
				_questCompleteButtonAnimatorManager.SetTrigger("Pressed");
			}
			else
			{
				_questCompleteButtonAnimatorManager.SetTrigger("Normal");
			}
		}

	}
}
