/*
 * Runs the final tutorial step. It applies after the go-to-task-manager flag is seen and until the
 * end-FTUE flag is seen. When the lobby is shown, it blocks dashboard input and opens the quest
 * log. A later quest log call schedules a short delayed trigger of the end-FTUE event. When the
 * step finishes, it asks for a slot load and then raises the FTUE kill event.
 */
using CYNOVIA.UI;
using SyneMex;
using SyneMex.Events;
using SyneMex.ProcessManagement;
using UnityEngine;

namespace CYNOVIA.FTUE
{
    [CreateAssetMenuAttribute(menuName = "FTUE/FTUEEndEvent", fileName = "FTUEEndEvent")]
    public class FTUEEndEvent : FTUEEvent
    {
        #region Variables
            /// <summary>
            /// This holds the delayed quest-log call. It is created in InitializeEvent, so
            /// InitializeEvent must run before OnTriggerQuestlogEvent.
            /// </summary>
            private ProcessHandler _processHandler = null;
        #endregion

        #region Methods
            public override void InitializeEvent(FTUEAsset ftueAsset)
            {
                // The base is not called, so no bobbing arrows are registered even if the asset
                // enables them. The task-manager tab stays hidden until the current stage
                // finishes.
                _asset = ftueAsset;
                _canShowTaskManagerTab = false;

                _processHandler = new ProcessHandler();
            }

            public override bool TestRequirements()
            {
                return (FTUEManager.HasSeenFlag(FTUEFlag.FTUE_GoToTaskManager) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_EndFTUE));
            }

            public override void OnEventStarted()
            {
                EventManager.TriggerEvent("enableNewTaskButton", false);
            }

            public override void OnLobbyShown()
            {
                // All of this happens only while the step applies: override music is enabled,
                // dashboard input is blocked, and the quest log popup is opened.
                if (TestRequirements())
                {
                    _canPlayOverrideMusic = true;

                    EventManager.TriggerEvent("dashboardBlockInput", true);
                    PopupManagement.PopupManager.AddPopup("QuestLogData", new object[] { -1, 0 });
                }
            }

            public override void OnTriggerQuestlogEvent(QuestLogPopup questLog, bool onQuestLogStart, bool taskComplete)
            {
                if(!onQuestLogStart && !taskComplete)
                {
                    // The callback is scheduled with the delay QUEST_LOG_DELAY_TIME (0.25) under
                    // the key DELAYED_QUEST_LOG_EVENT.
                    _processHandler.AddDelayCall(DELAYED_QUEST_LOG_EVENT, QUEST_LOG_DELAY_TIME, OnDelayedTriggerQuestLogEvent);
                }
            }

            public override void OnEventFinished()
            {
                EventManager.TriggerEvent("ftueLoadSlot");
                EventManager.TriggerEvent(FTUEManager.FTUE_KILL);
            }

            private void OnDelayedTriggerQuestLogEvent()
            {
                EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_EndFTUE));
                // The end-FTUE event is raised first, and then the scheduled process is removed by
                // the same key.
                _processHandler.RemoveProcess(DELAYED_QUEST_LOG_EVENT);
            }
        #endregion
    }
}
