/*
 * Runs the token-selection step. It applies after the intro and until the token-select flag is
 * seen. The token is hidden on lobby load. When the lobby is shown, the step raises either the
 * token-select event or, if tokens are already picked, the enter-slot event. When it finishes, it
 * raises the enter-slot event with LoadFirstSlot.
 */
using SyneMex;
using SyneMex.Events;
using UnityEngine;

namespace CYNOVIA.FTUE
{
    [CreateAssetMenuAttribute(menuName = "FTUE/FTUETokenSelectEvent", fileName = "FTUETokenSelectEvent")]
    public class FTUETokenSelectEvent : FTUEEvent
    {
        #region Methods
            public override bool TestRequirements()
            {
                return (FTUEManager.HasSeenFlag(FTUEFlag.FTUE_Intro) && !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_TokenSelect));
            }

            public override void OnLobbyLoaded()
            {
                base.OnLobbyLoaded();

                // The token is hidden after the base blocks lobby input.
                EventManager.TriggerEvent("hideToken", true);
            }

            public override void OnLobbyShown()
            {
                // If token selection is already seen, the step skips ahead to enter-slot with
                // LoadFirstSlot, the same call OnEventFinished makes. Lobby input is not released
                // in either branch.
                if (!FTUEManager.HasSeenFlag(FTUEFlag.FTUE_TokenSelect))
                {
                    EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_TokenSelect));
                }
                else
                {
                    EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_EnterSlot), (System.Action)FTUEManager.LoadFirstSlot);
                }
            }

            public override void OnEventFinished()
            {
                EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_EnterSlot), (System.Action)FTUEManager.LoadFirstSlot);
            }
        #endregion
    }
}
