/*
 * Runs the step that sends the player to income. When the lobby is shown, it raises the
 * go-to-income event with the dashboard's collect-button click as the callback. Dashboard input
 * stays blocked after the step finishes.
 */
using CYNOVIA.UI.Dashboard;
using CYNOVIA.UI;
using SyneMex;
using SyneMex.Events;
using UnityEngine;

namespace CYNOVIA.FTUE
{
    [CreateAssetMenuAttribute(menuName = "FTUE/FTUEGoToIncomeEvent", fileName = "FTUEGoToIncomeEvent")]
    public class FTUEGoToIncomeEvent : FTUEEvent
    {
        #region Methods
            public override void InitializeEvent(FTUEAsset ftueAsset)
            {
                base.InitializeEvent(ftueAsset);

                _simulateButtonPressId = "simulateIncomeButtonPress";
            }

            public override bool TestRequirements()
            {
                // The step has two windows. The first runs before go-to-income is seen. The second
                // runs after it until income is collected, which is the same window
                // FTUECollectIncomeEvent tests.
                if (FTUEManager.HasSeenFlag(FTUEFlag.FTUE_CompleteFirstQuest) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_GoToIncome))
                {
                    return true;
                }
                else if(FTUEManager.HasSeenFlag(FTUEFlag.FTUE_GoToIncome) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_CollectIncome))
                {
                    return true;
                }

                return false;
            }

            public override void OnLobbyShown()
            {
                // This is the same event and callback that FTUECollectIncomeEvent raises.
                EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_GoToIncome), (System.Action)LobbyDashboardView.ClickCollectButton);
            }

            public override void OnEventFinished()
            {
                EventManager.TriggerEvent("dashboardBlockInput", true);
            }
        #endregion
    }
}
