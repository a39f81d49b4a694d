/*
 * Runs the step that appears on reaching the tasks level. It unlocks the quest manager, steers the
 * player there with ActivateQuestManager, and raises the select-first-task event from the quest
 * log. When it finishes, it unlocks the quest manager again, blocks dashboard input, and
 * re-enables the home button when in the slot game.
 */
using CYNOVIA.Models;
using SyneMex;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using UnityEngine;

namespace CYNOVIA.FTUE
{
    using StateMachine;

    [CreateAssetMenuAttribute(menuName = "FTUE/FTUEReachLevelTwoEvent", fileName = "FTUEReachLevelTwoEvent")]
    public class FTUEReachLevelTwoEvent : FTUEEvent
    {
        #region Methods
            public override void InitializeEvent(FTUEAsset ftueAsset)
            {
                base.InitializeEvent(ftueAsset);

                _simulateButtonPressId = "simulateTaskManagerButtonPress";
            }

            public override void OnEventStarted()
            {
                // The quest manager is unlocked before the base hook runs. The base hook is empty.
                EventManager.TriggerEvent("unlockQuestManager");
                base.OnEventStarted();
            }

            public override bool TestRequirements()
            {
                // The first branch needs the player level to equal tasksLevel exactly. For
                // example, level 2 against tasksLevel 2 passes, but level 3 does not. The second
                // branch keeps the step active from reach-level-two until a first task is
                // selected.
                if (BaseModel<PlayerModel>.Instance.level == BaseModel<FtueModel>.Instance.tasksLevel && FTUEManager.HasSeenFlag(FTUEFlag.FTUE_FirstSpin) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_ReachLevelTwo))
                {
                    return true;
                }
                else if(FTUEManager.HasSeenFlag(FTUEFlag.FTUE_ReachLevelTwo) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_SelectFirstTask))
                {
                    return true;
                }

                return false;
            }

            public override void OnLobbyShown()
            {
                // Lobby input is released only when the step does not apply. The event below is
                // raised in every case.
                if(!TestRequirements())
                {
                    base.OnLobbyShown();
                }

                EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_ReachLevelTwo), (System.Action<object[]>)FTUEManager.ActivateQuestManager, 0);
            }

            public override void OnTriggerQuestlogEvent(UI.QuestLogPopup questLog, bool onQuestLogStart, bool taskComplete)
            {
                // This fires on any non-start quest log call, and the event carries no callback or
                // parameters.
                if(!onQuestLogStart)
                {
                    EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_SelectFirstTask));
                }
            }

            public override void OnEventFinished()
            {
                EventManager.TriggerEvent("unlockQuestManager");
                EventManager.TriggerEvent("dashboardBlockInput", true);

                // The home button is re-enabled only while the scene state machine is in the slot
                // game state.
                if (SceneStateMachine.GetCurrentState() == States.SlotGameState) EventManager.TriggerEvent("enableHomeButton", true);
            }
        #endregion
    }
}
