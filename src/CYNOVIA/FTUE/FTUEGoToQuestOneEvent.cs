/*
 * Runs the step that sends the player to the first quest. When the lobby is shown, it opens the
 * quest log. When the log starts, it raises the go-to-quest-one event with ShowTab. When the quest
 * fires without a data refresh, it raises the complete-first-quest event with the quest button
 * action as the callback.
 */
using CYNOVIA.PopupManagement;
using CYNOVIA.UI;
using SyneMex;
using SyneMex.Events;
using UnityEngine;

namespace CYNOVIA.FTUE
{
    [CreateAssetMenuAttribute(menuName = "FTUE/FTUEGoToQuestOneEvent", fileName = "FTUEGoToQuestOneEvent")]
    public class FTUEGoToQuestOneEvent : FTUEEvent
    {
        #region Methods
            public override void InitializeEvent(FTUEAsset ftueAsset)
            {
                // The base is not called, so no arrows are registered. Task-selection blocking can
                // be overridden.
                _asset = ftueAsset;
                _simulateButtonPressId = "simulateQuestTabPress";
                _canOverrideBlockTaskSelection = true;
            }

            public override bool TestRequirements()
            {
                // The step has two windows. The first runs from task completion until
                // go-to-quest-one is seen. The second runs from then until the first quest is
                // completed, which is the same window FTUECompleteFirstQuestEvent tests.
                if(FTUEManager.HasSeenFlag(FTUEFlag.FTUE_CompleteFirstTask) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_GoToQuest_One))
                {
                    return true;
                }
                else if(FTUEManager.HasSeenFlag(FTUEFlag.FTUE_GoToQuest_One) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_CompleteFirstQuest))
                {
                    return true;
                }

                return false;
            }

            public override void OnLobbyShown()
            {
                PopupManager.AddPopup("QuestLogData", new object[]{ -1, 0 });
            }

            public override void OnTriggerQuestlogEvent(QuestLogPopup questLog, bool onQuestLogStart, bool taskComplete)
            {
                if(onQuestLogStart)
                {
                    // ShowTab is stored as CallbackWithParams, and 1 is its only parameter.
                    EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_GoToQuest_One), new System.Action<object[]>(questLog.ShowTab), 1);
                }
            }

            public override void OnTriggerQuestEvent(QuestLogPopup questLog, bool refreshData, bool displayCompletion, System.Action OnQuestButton)
            {
                // The quest button action itself becomes the single-element Callback.
                if(!refreshData)
                {
                    EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_CompleteFirstQuest), OnQuestButton);
                }
            }
        #endregion
    }
}
