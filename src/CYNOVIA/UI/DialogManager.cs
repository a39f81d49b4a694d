/*
 * Runs a quest-completion dialog sequence taken from
 * QuestCompleteModel.Instance.dialogEventSequence, stepping through it by index.
 * ActivateDialogEvents counts building upgrades per asset, resets the index, announces that the
 * sequence is active and by default starts the first step. ActivateDialogEvent acts on the current
 * entry by type: it raises an event or popup, or it advances at once. Control comes back through
 * ActivateNextDialogEvent, ActivateDialogEvent or HandleBuildingStateComplete. Past the end it
 * announces the sequence inactive, then either fires a pending first-time-user step or asks for a
 * quest tab. All state is static and shared, and Reset clears it.
 */
using System.Collections.Generic;
using SyneMex.ServerComs.Models;
using SyneMex.Events;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.StateMachine;
using UnityEngine;
using CYNOVIA.FTUE;
using CYNOVIA.UI.Dashboard;

namespace CYNOVIA.UI
{
	public static class DialogManager
	{
		/// <summary>
		/// True from ActivateDialogEvents until the index runs past the end of the sequence, or
		/// until Reset.
		/// </summary>
		public static bool DialogSequenceActive { get; set; }

		/// <summary>
		/// Index into dialogEventSequence of the step being handled. DialogPopup also increments it
		/// directly while it steps through consecutive npcDialog lines.
		/// </summary>
		public static int ActiveDialogEvent { get; set; }

		private const int QUEST_TAB_INDEX = 1;
		private const int PRESTIGE_TAB_INDEX = 2;


		public const string EVENT_DIALOG_ACTIVE = "dialogActiveEvent";
		public const string EVENT_DIALOG_SHOW_QUEST = "dialogShowQuest";
		public const string EVENT_DIALOG_BUILDING_ANIMATION = "dialogBuildingAnimationEvent";
		public const string EVENT_DIALOG_BUILDING_GOTO = "dialogBuildingGoToEvent";
		public const string EVENT_DIALOG_BUILDING_CUT = "dialogBuildingCutToEvent";
		public const string EVENT_DIALOG_BUILDING_REPLACE = "dialogBuildingReplaceEvent";
	    public const string EVENT_DIALOG_BUILDING_REPLACE_COMPLETE = "dialogBuildingReplaceCompleteEvent";

		/// <summary>
		/// Maps each building asset name to the number of buildingUpgrade entries that name it in
		/// the current sequence. It is rebuilt by ActivateDialogEvents and cleared by Reset.
		/// </summary>
		private static Dictionary<string, int> _activeBuildingUpgrades = new Dictionary<string, int>();

		public static bool EventsContainAsset(string assetName)
		{
			return _activeBuildingUpgrades.ContainsKey(assetName);
		}

		/// <summary>
		/// Returns 0 for assets that are not in the sequence instead of throwing.
		/// </summary>
		public static int UpgradeCount(string assetName)
		{
			if (EventsContainAsset(assetName) == true)
			{
				return _activeBuildingUpgrades[assetName];
			}

			return 0;
		}

		/// <summary>
		/// Returns a new list, so changing it does not touch the dictionary.
		/// </summary>
		public static List<string> GetAllUpgrades()
		{
			return new List<string>(_activeBuildingUpgrades.Keys);
		}

		/// <summary>
		/// Expects the sequence to be non-null, unlike ActivateDialogEvents, which checks for that.
		/// </summary>
		public static bool SequenceContainsUpgrade()
		{
		    for (int i = 0; i < QuestCompleteModel.Instance.dialogEventSequence.Length; i++)
			{
				if (QuestCompleteModel.Instance.dialogEventSequence[i].type == "buildingUpgrade")
			    {
			        return true;
			    }
			}

			return false;
		}

		/// <summary>
		/// Example: the entries buildingUpgrade A, goToBlock A, buildingUpgrade A, buildingUpgrade
		/// B give {A: 2, B: 1}. On a null or empty sequence only the counts are cleared: the active
		/// flag and index stay as they were and no event is raised. With autoStart false, the
		/// caller starts the first step later through ActivateDialogEvent.
		/// </summary>
		public static void ActivateDialogEvents(bool autoStart = true)
		{
			_activeBuildingUpgrades.Clear();

			if (QuestCompleteModel.Instance.dialogEventSequence == null
				|| QuestCompleteModel.Instance.dialogEventSequence.Length == 0)
			{
				return;
			}

			for (int i = 0; i < QuestCompleteModel.Instance.dialogEventSequence.Length; i++)
			{
				if (QuestCompleteModel.Instance.dialogEventSequence[i].type == "buildingUpgrade")
				{
					if (_activeBuildingUpgrades.ContainsKey(QuestCompleteModel.Instance.dialogEventSequence[i].asset) == true)
					{
						int value = _activeBuildingUpgrades[QuestCompleteModel.Instance.dialogEventSequence[i].asset];
						value++;
						_activeBuildingUpgrades[QuestCompleteModel.Instance.dialogEventSequence[i].asset] = value;
					}
					else
					{
						_activeBuildingUpgrades.Add(QuestCompleteModel.Instance.dialogEventSequence[i].asset, 1);
					}
				}
			}

			DialogSequenceActive = true;
			ActiveDialogEvent = 0;
		    // WidgetManager listens for this and holds back its queue while the flag is true.
		    EventManager.TriggerEvent(EVENT_DIALOG_ACTIVE, true);
            
			if (autoStart == true)
			{
				ActivateDialogEvent();
			}
		}

		public static void Reset()
		{
			DialogSequenceActive = false;
			ActiveDialogEvent = 0;
			_activeBuildingUpgrades.Clear();
		}

		public static void ActivateNextDialogEvent()
		{
			ActiveDialogEvent++;
			ActivateDialogEvent();
		}
		
        /// <summary>
        /// goToLobby and offscreenBuildingUpgrade advance to the next step. buildingUpgrade raises
        /// the animation event with false, an empty asset and no skip, and does not advance by
        /// itself. Other types do nothing. An index past the end only logs a warning.
        /// </summary>
        public static void HandleBuildingStateComplete()
	    {
	        if (ActiveDialogEvent < QuestCompleteModel.Instance.dialogEventSequence.Length)
	        {
	            switch (QuestCompleteModel.Instance.dialogEventSequence[ActiveDialogEvent].type)
	            {
	                case "goToLobby":
	                    ActivateNextDialogEvent();
	                    break;
	                case "buildingUpgrade":
	                    EventManager.TriggerEvent(EVENT_DIALOG_BUILDING_ANIMATION, false, string.Empty, false);
	                    break;
                    case "offscreenBuildingUpgrade":
                        ActivateNextDialogEvent();
	                    break;
	                default:
	                    break;
	            }
	        }
	        else
	        {
	            Debug.LogWarning("QuestCompleteModel missing dialog sequence " + ActiveDialogEvent);
	        }
	    }
		
		public static void ActivateDialogEvent()
		{
			// Once the index passes the last entry, the sequence ends. If FtueEventPending fires
			// its event, the quest tab is not opened.
			if (ActiveDialogEvent >= QuestCompleteModel.Instance.dialogEventSequence.Length)
			{
				DialogSequenceActive = false;
                EventManager.TriggerEvent(EVENT_DIALOG_ACTIVE, false);
			    if (!FtueEventPending())
			    {
                    string questSet = QuestModel.Instance.GetQuestSetType(QuestLogPopup.CompletedQuestSet);
                    // Prestige quest sets open tab 2; every other set opens tab 1.
                    if (questSet == "prestige")
                    {
                        EventManager.TriggerEvent(EVENT_DIALOG_SHOW_QUEST, PRESTIGE_TAB_INDEX);
                    }
                    else
                    {
                        EventManager.TriggerEvent(EVENT_DIALOG_SHOW_QUEST, QUEST_TAB_INDEX);
                    }
                }
			}
			else
			{
				switch (QuestCompleteModel.Instance.dialogEventSequence[ActiveDialogEvent].type)
				{
					case "goToLobby":
						// Outside the lobby, this requests a cash-out. Inside the lobby but in a
						// world other than the completed quest's, it takes the world from the
						// entry and reloads the lobby. Otherwise the step is already met and the
						// sequence advances.
						if (SceneStateMachine.GetCurrentState() != States.LobbyState)
						{
							EventManager.TriggerEvent("requestCashOut");
						}
                        else if (PlayerModel.Instance.CurrentWorld != QuestLogPopup.CompletedQuestWorldId)
                        {       
                            PlayerModel.Instance.CurrentWorld = QuestCompleteModel.Instance.dialogEventSequence[ActiveDialogEvent].worldId;
						    SceneStateMachine.ChangeState(States.LobbyLoadingState);
                        }
                        else
                        {
                            ActivateNextDialogEvent();
                        }
						break;	
					// goToBlock, cutToBlock, buildingUpgrade, questReward and npcDialog do not
					// advance here. The index stays put until something calls back in. Listeners
					// unpack by position, and the goto event puts its flag first while the cut
					// event puts the asset first.
					case "goToBlock":
						EventManager.TriggerEvent(EVENT_DIALOG_BUILDING_GOTO, true, QuestCompleteModel.Instance.dialogEventSequence[ActiveDialogEvent].asset);
						break;
					case "cutToBlock":
					    EventManager.TriggerEvent(EVENT_DIALOG_BUILDING_CUT, QuestCompleteModel.Instance.dialogEventSequence[ActiveDialogEvent].asset, true);
						break;
					case "buildingUpgrade":
						EventManager.TriggerEvent(EVENT_DIALOG_BUILDING_ANIMATION, true, QuestCompleteModel.Instance.dialogEventSequence[ActiveDialogEvent].asset, QuestCompleteModel.Instance.dialogEventSequence[ActiveDialogEvent].skipPan);
						break;
					case "periodicBonus":
						ActivateNextDialogEvent();
						break;
					case "questReward":
					    EventManager.TriggerEvent("delayedLetterbox", false);
					    EventManager.TriggerEvent("dashboardBlockInput", true);
						ShowQuestReward();
						break;
					case "npcDialog":
					    EventManager.TriggerEvent("dashboardBlockInput", true);
						PopupManager.AddPopup("DialogPopupData");
						break;
                    case "setQuestFlag":
						ActivateNextDialogEvent();
						break;
					// Unknown types are logged and skipped, so the sequence cannot stall on them.
					default:
						Debug.LogError("Unhandled event type: " + QuestCompleteModel.Instance.dialogEventSequence[ActiveDialogEvent].type);
						ActivateNextDialogEvent();
						break;
				}
			}
		}

        /// <summary>
        /// Uses the modal popup only when no entry anywhere in the sequence is goToLobby, whether
        /// it comes before or after this step.
        /// </summary>
        private static void ShowQuestReward()
	    {
	        bool modal = true;

            for (int i = 0; i < QuestCompleteModel.Instance.dialogEventSequence.Length; i++)
            {
                if (QuestCompleteModel.Instance.dialogEventSequence[i].type == "goToLobby")
                {
                    modal = false;
                    break;
                }
            }

            string popupName = modal ? "QuestRewardModalData" : "QuestRewardData";
	        PopupManager.AddPopup(popupName);
        }

        /// <summary>
        /// Fires only when the first-quest FTUE stage is current and the sequence is finished. It
        /// then raises the go-to-income flag event, with the dashboard's collect click as the
        /// action. Returning true stops the quest tab from opening.
        /// </summary>
        private static bool FtueEventPending()
        {
            if (FTUEManager.IsCurrentStage(FTUEFlag.FTUE_CompleteFirstQuest) && ActiveDialogEvent >= QuestCompleteModel.Instance.dialogEventSequence.Length)
            {
                EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_GoToIncome), new System.Action(LobbyDashboardView.ClickCollectButton));
                return true;
            }

            return false;
        }
	}
}
