/*
 * Runs the first-spin step. It applies after the enter-slot flag is seen and until the first-spin
 * flag is seen. It only sets the simulated spin-button press id and keeps the base lobby input
 * handling.
 */
using UnityEngine;

namespace CYNOVIA.FTUE
{
    [CreateAssetMenuAttribute(menuName = "FTUE/FTUEFirstSpinEvent", fileName = "FTUEFirstSpinEvent")]
    public class FTUEFirstSpinEvent : FTUEEvent
    {
        #region Methods
            public override void InitializeEvent(FTUEAsset ftueAsset)
            {
                base.InitializeEvent(ftueAsset);

                _simulateButtonPressId = "simulateSpinButtonPress";
            }

            public override bool TestRequirements()
            {
                return (FTUEManager.HasSeenFlag(FTUEFlag.FTUE_EnterSlot) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_FirstSpin));
            }
        #endregion
    }
}
