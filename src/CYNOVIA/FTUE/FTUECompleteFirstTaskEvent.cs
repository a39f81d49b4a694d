/*
 * Runs the step that completes the first task. It is active only while the active challenge has
 * reached its goal, and it steers the player to the quest manager and then on to the quest tab.
 */
using CYNOVIA.Models;
using CYNOVIA.UI;
using SyneMex;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using UnityEngine;

namespace CYNOVIA.FTUE
{
    using PopupManagement;

    [CreateAssetMenuAttribute(menuName = "FTUE/FTUECompleteFirstTaskEvent", fileName = "FTUECompleteFirstTaskEvent")]
    public class FTUECompleteFirstTaskEvent : FTUEEvent
    {
        #region Methods
            public override void InitializeEvent(FTUEAsset ftueAsset)
            {
                base.InitializeEvent(ftueAsset);

                _simulateButtonPressId = "simulateTaskManagerButtonPress";
                // The step allows task-selection blocking to be overridden, which callers read
                // through CanOverrideBlockTaskSelection.
                _canOverrideBlockTaskSelection = true;
            }

            public override bool TestRequirements()
            {
                // Both windows also require finished challenge progress. The first is from task
                // selection until task completion. The second is from task completion until the
                // go-to-quest-one flag is seen.
                if(FTUEManager.HasSeenFlag(FTUEFlag.FTUE_SelectFirstTask) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_CompleteFirstTask))
                {
                    return CheckActiveTaskProgress();
                }
                else if(FTUEManager.HasSeenFlag(FTUEFlag.FTUE_CompleteFirstTask) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_GoToQuest_One))
                {
                    return CheckActiveTaskProgress();
                }

                return false;
            }

            public override void OnLobbyShown()
            {
                // The base releases lobby input only when the step does not apply. Otherwise input
                // stays as OnLobbyLoaded left it, which is blocked by default.
                if(!TestRequirements())
                {
                    base.OnLobbyShown();
                }

                // This event is raised in either case, with ActivateQuestManager as the callback
                // and 0 as its only parameter.
                EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_CompleteFirstTask), (System.Action<object[]>)FTUEManager.ActivateQuestManager, 0);
            }

            public override void OnTriggerQuestlogEvent(QuestLogPopup questLog, bool onQuestLogStart, bool taskComplete)
            {
                // This fires only on a quest log call that is neither the start call nor a task
                // completion.
                if(!onQuestLogStart && !taskComplete)
                {
                    EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_GoToQuest_One), new System.Action<object[]>(questLog.ShowTab), 1);
                }
            }

            public override void OnEventFinished()
            {
                // Dashboard input stays blocked after the step ends.
                EventManager.TriggerEvent("dashboardBlockInput", true);
            }
        #endregion
    }
}
