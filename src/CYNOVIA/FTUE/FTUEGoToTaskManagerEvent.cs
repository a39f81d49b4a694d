/*
 * Runs the step that sends the player to the task manager. It applies after income is collected
 * and until the go-to-task-manager flag is seen. When the lobby is shown, it raises its event with
 * ActivateQuestManager and 0. Later quest-log and quest calls raise the end-FTUE event with
 * ShowTab and 0. Dashboard input stays blocked after the step finishes.
 */
namespace CYNOVIA.FTUE
{
    using CYNOVIA.UI;
    using SyneMex;
    using SyneMex.Events;
    using UnityEngine;

    [CreateAssetMenuAttribute(menuName = "FTUE/FTUEGoToTaskManagerEvent", fileName = "FTUEGoToTaskManagerEvent")]
    public class FTUEGoToTaskManagerEvent : FTUEEvent
    {
        #region Methods
            public override void InitializeEvent(FTUEAsset ftueAsset)
            {
                base.InitializeEvent(ftueAsset);

                _simulateButtonPressId = "simulateTaskManagerButtonPress";
            }

            public override bool TestRequirements()
            {
                return (FTUEManager.HasSeenFlag(FTUEFlag.FTUE_CollectIncome) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_GoToTaskManager));
            }

            public override void OnLobbyShown()
            {
                EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_GoToTaskManager), (System.Action<object[]>)FTUEManager.ActivateQuestManager, 0);
            }

            public override void OnTriggerQuestlogEvent(QuestLogPopup questLog, bool onQuestLogStart, bool taskComplete)
            {
                // This fires on any quest log call other than the start call, whether or not a
                // task completed.
                if(!onQuestLogStart)
                {
                    EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_EndFTUE), new System.Action<object[]>(questLog.ShowTab), 0);
                }
            }

            public override void OnTriggerQuestEvent(QuestLogPopup questLog, bool refreshData, bool displayCompletion, System.Action OnQuestButton)
            {
                // This fires only on a data refresh that does not show a completion.
                if(refreshData && !displayCompletion)
                {
                    EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_EndFTUE), new System.Action<object[]>(questLog.ShowTab), 0);
                }
            }

            public override void OnEventFinished()
            {
                EventManager.TriggerEvent("dashboardBlockInput", true);
            }
        #endregion
    }
}
