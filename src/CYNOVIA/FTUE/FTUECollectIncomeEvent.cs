/*
 * Runs the income-collection step of the tutorial. The step applies once the go-to-income flag is
 * seen and only until the collect-income flag is seen. When the lobby is shown, it raises the
 * go-to-income event with the dashboard's collect-button click as its callback. When the step
 * finishes, it resumes a dialog sequence if one is active.
 */
using CYNOVIA.UI.Dashboard;
using CYNOVIA.UI;
using SyneMex;
using SyneMex.Events;
using UnityEngine;

namespace CYNOVIA.FTUE
{
    [CreateAssetMenu(menuName = "FTUE/FTUECollectIncomeEvent", fileName = "FTUECollectIncomeEvent")]
    public class FTUECollectIncomeEvent : FTUEEvent
    {
        #region Methods
            public override void InitializeEvent(FTUEAsset ftueAsset)
            {
                base.InitializeEvent(ftueAsset);

                _simulateButtonPressId = "simulateIncomeClaimButtonPress";
            }

            public override bool TestRequirements()
            {
                return (FTUEManager.HasSeenFlag(FTUEFlag.FTUE_GoToIncome) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_CollectIncome));
            }

            public override void OnLobbyShown()
            {
                // Only a parameterless System.Action is passed here, which is the single-element
                // form that FTUEEventHandler stores as the asset's Callback.
                EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_GoToIncome), (System.Action)LobbyDashboardView.ClickCollectButton);
            }

            public override void OnEventFinished()
            {
                if(DialogManager.DialogSequenceActive) DialogManager.ActivateDialogEvent();
            }
        #endregion
    }
}
