using CYNOVIA.Audio;
using CYNOVIA.ProcessManagement;
using CYNOVIA.Utils;
using UnityEngine;

namespace CYNOVIA.UI.Lobby
{
    ///<summary>
    /// A MonoBehaviour attached to the building upgrade entity.
    /// Upgrade state is directly mapped to the animator's state variable.
    /// Upgrades play animation based on current state and then updates state variable
    ///</summary>
    public class UpgradeTrigger : ManagedMonoBehaviour
    {
        [SerializeField]
        private AnimatorParameter _upgradeTrigger;
        [SerializeField]
        private AnimatorParameter _animationState;
        [SerializeField]
        private WorldBuildingsView _parentView;

        [SerializeField]
        protected string sndBundleName;
        [SerializeField]
        protected AudioClip[] sndClips;

        private int _currentState;

        ///<summary>
        ///Sets transform of parent in scene
        ///</summary>
        public void SetParent(WorldBuildingsView parent)
        {
            _parentView = parent;
        }

        ///<summary>
        ///Plays animation of upgrade from current state
        ///</summary>
        public void PlayUpgradeAnimation()
        {
            _upgradeTrigger.Trigger = true;

            int index = _currentState;
            AudioClip currentClip = null;
            if (index < sndClips.Length)
            {
                currentClip = sndClips[index];
            }

            if (currentClip != null)
            {
                SoundManager.PlaySound(currentClip);
            }

            _currentState++;
        }


        ///<summary>
        ///Returns the set of sound clips used for playing sounds upon upgrade animations
        ///</summary>
        public AudioClip[] GetSoundClips()
        {
            return sndClips;
        }

        ///<summary>
        ///Sets state of upgrades to input state
        ///</summary>
        public void SetAnimationState(int state)
        {
            _animationState.Int = state;
            _currentState = state;
        }

        ///<summary>
        ///Gets state of upgrades
        ///</summary>
        public int GetAnimationState()
        {
            return _animationState.Int;
        }

        ///<summary>
        ///Notifies parent of upgrade state. 
        ///</summary>
        public void OnSetStateComplete()
        {
            _parentView.OnBuildingStateSet();
        }

        ///<summary>
        ///Notifies parent of upgrade animation complete. 
        ///</summary>
        public void OnAnimationComplete()
        {
            if (DialogManager.DialogSequenceActive)
            {
                UnityEngine.Debug.Log(string.Format("Upgrade for {0} Complete - Activating Next Dialog Event", this.name));
                DialogManager.HandleBuildingStateComplete();
            }
        }

        /// <summary>
        /// Trigger the event specified by name (using event manager)
        /// </summary>
        public void TriggerEvent(string eventName)
        {
            SyneMex.Events.EventManager.TriggerEvent(eventName, new object[] { });
        }
    }
}
