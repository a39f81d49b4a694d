/*
 * Runs the step that leads the player into the first slot. It applies after token selection and
 * until the enter-slot flag is seen. When the lobby is shown, it raises the enter-slot event with
 * LoadFirstSlot as the callback. When the step finishes, it releases lobby input.
 */
using SyneMex.Events;
using UnityEngine;

namespace CYNOVIA.FTUE
{
    [CreateAssetMenuAttribute(menuName = "FTUE/FTUEEnterSlotEvent", fileName = "FTUEEnterSlotEvent")]
    public class FTUEEnterSlotEvent : FTUEEvent
    {
        #region Methods
            public override bool TestRequirements()
            {
                return (FTUEManager.HasSeenFlag(FTUEFlag.FTUE_TokenSelect) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_EnterSlot));
            }

            public override void OnLobbyShown()
            {
                EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_EnterSlot), (System.Action)FTUEManager.LoadFirstSlot);
            }

            public override void OnEventFinished()
            {
                ToggleLobbyControl(true);
            }
        #endregion
    }
}
