/*
 * Runs the step that completes the first quest. It applies after the go-to-quest-one flag is seen
 * and until the complete-first-quest flag is seen. When the lobby is shown, it opens the quest log
 * popup instead of releasing lobby input.
 */
using CYNOVIA.PopupManagement;
using CYNOVIA.UI;
using SyneMex;
using SyneMex.Events;
using UnityEngine;

namespace CYNOVIA.FTUE
{
    [CreateAssetMenu(menuName = "FTUE/FTUECompleteFirstQuestEvent", fileName = "FTUECompleteFirstQuestEvent")]
    public class FTUECompleteFirstQuestEvent : FTUEEvent
    {
        #region Methods
            public override void InitializeEvent(FTUEAsset ftueAsset)
            {
                base.InitializeEvent(ftueAsset);

                _simulateButtonPressId = "simulateQuestButtonPress";
            }

            public override bool TestRequirements()
            {
                return (FTUEManager.HasSeenFlag(FTUEFlag.FTUE_GoToQuest_One) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_CompleteFirstQuest));
            }
            
            public override void OnLobbyShown()
            {
                // The payload -1, 0 is handed unchanged to the QuestLogData popup.
                PopupManager.AddPopup("QuestLogData", new object[]{ -1, 0 });
            }

            public override void OnTriggerQuestlogEvent(QuestLogPopup questLog, bool onQuestLogStart, bool taskComplete)
            {
                if(onQuestLogStart)
                {
                    // This fires only on the quest log's start call. The trailing 1 follows the
                    // callback, so FTUEEventHandler stores ShowTab as CallbackWithParams and {1}
                    // as ParamList.
                    EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_GoToQuest_One), new System.Action<object[]>(questLog.ShowTab), 1);
                }
            }
        #endregion
    }
}
