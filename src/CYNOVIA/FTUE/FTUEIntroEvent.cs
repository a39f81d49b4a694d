/*
 * Runs the opening tutorial step. It applies until the intro flag is seen. The step blocks lobby
 * input and hides the token on load, and it turns the letterbox event off when it starts. When it
 * finishes, it raises the token-select event.
 */
using SyneMex.Events;
using UnityEngine;

namespace CYNOVIA.FTUE
{
    [CreateAssetMenuAttribute(menuName = "FTUE/FTUEIntroEvent", fileName = "FTUEIntroEvent")]
    public class FTUEIntroEvent : FTUEEvent
    {
        #region Methods
            public override bool TestRequirements()
            {
                return !FTUEManager.HasSeenFlag(FTUEFlag.FTUE_Intro);
            }

            public override void OnLobbyLoaded()
            {
                base.OnLobbyLoaded();

                // The token is hidden after the base blocks lobby input.
                EventManager.TriggerEvent("hideToken", true);
            }

            public override void OnLobbyShown()
            {
                // The step moves on to token selection only if the intro is already seen.
                // Otherwise nothing happens here, and lobby input stays blocked.
                if (FTUEManager.HasSeenFlag(FTUEFlag.FTUE_Intro))
                {
                    EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_TokenSelect));
                }
            }

            public override void OnEventStarted()
            {
                EventManager.TriggerEvent("ftueLetterBoxEvent", false);
            }

            public override void OnEventFinished()
            {
                EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_TokenSelect));
            }
        #endregion
    }
}
