/*
 * Runs the step where the player selects a first task. It applies after reach-level-two and until
 * the select-first-task flag is seen. The new-task button is disabled when the step starts. When
 * the step finishes, it asks for a slot load.
 */
using CYNOVIA.Models;
using SyneMex;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using UnityEngine;

namespace CYNOVIA.FTUE
{
    [CreateAssetMenuAttribute(menuName = "FTUE/FTUESelectFirstTaskEvent", fileName = "FTUESelectFirstTaskEvent")]
    public class FTUESelectFirstTaskEvent : FTUEEvent
    {
        #region Methods
            public override void InitializeEvent(FTUEAsset ftueAsset)
            {
                // The base is not called, so no arrows are registered. The task-manager tab stays
                // hidden until the current stage finishes.
                _asset = ftueAsset;
                _canShowTaskManagerTab = false;
            }

            public override bool TestRequirements()
            {
                return (FTUEManager.HasSeenFlag(FTUEFlag.FTUE_ReachLevelTwo) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_SelectFirstTask));
            }

            public override void OnLobbyShown()
            {
                if (!FTUEManager.HasSeenFlag(FTUEFlag.FTUE_SelectFirstTask))
                {
                    // This raises the reach-level-two event with ActivateQuestManager and 0, the
                    // same call FTUEReachLevelTwoEvent makes. Lobby input is not released here.
                    EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_ReachLevelTwo), (System.Action<object[]>)FTUEManager.ActivateQuestManager, 0);
                }
            }

            public override void OnEventStarted()
            {
                EventManager.TriggerEvent("enableNewTaskButton", false);
            }

            public override void OnEventFinished()
            {
                // A slot load is requested once a task has been selected.
                EventManager.TriggerEvent("ftueLoadSlot");
            }
        #endregion
    }
}
