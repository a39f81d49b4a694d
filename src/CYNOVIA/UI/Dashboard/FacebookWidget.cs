/*
 * Shows the reward for linking a Facebook account and handles the connect button. A press plays a
 * click sound and marks the login as incentivized. It records a click stat only for players who
 * have no fbid yet, stores Facebook as the login method, clears the cached stats attributes and
 * fires the reset event.
 */
using CYNOVIA.Audio;
using CYNOVIA.Facebook;
using CYNOVIA.Stats;

namespace CYNOVIA.UI.Dashboard
{
    using ProcessManagement;
    using UnityEngine;
    using Utils;
    using SyneMex.ServerComs;
    using SyneMex.Events;
    using SyneMex.ServerComs.Models;
    using SyneMex.Utils;

    public class FacebookWidget : ManagedMonoBehaviour
    {
        [SerializeField] protected CYNOVIA.Utils.TmpCreditsTextFormatter _facebookConnectReward;

        public void DisplayReward(long reward)
        {
            _facebookConnectReward.SetText(reward);
        }

        public void OnConnectButton()
        {
            SoundManager.PlayFromSoundBank("buttonclick");

            FacebookLogin.MarkLoginAsIncentivized();

            // The click stat is sent only for players not yet linked; the location falls back to
            // an empty string when the setting is missing.
            if (string.IsNullOrEmpty(BaseModel<CYNOVIA.Models.PlayerModel>.Instance.facebook.fbid))
            {
                Stat.FacebookConnectClickedConnect(SyneMex.Utils.Settings.GetString("facebookConnectIncentivizedLocation", string.Empty));
            }

            SyneMex.Utils.Settings.SetInt("LoginMethod", (int)CYNOVIA.Utils.LoginMethodUtil.LoginMethod.Facebook);
            StatsManager.ResetCachedAttributes();
            EventManager.TriggerEvent("reset");
        }
    }
}
