/*
 * Gate in the lobby world that switches to another world. Its animator's bActive flag shows
 * whether the target world id is within the allowed maximum. Clicking stores the target world and
 * reloads the lobby.
 */
using CYNOVIA.Models;
using CYNOVIA.StateMachine;
using CYNOVIA.ProcessManagement;
using SyneMex.AnimationManagement;
using UnityEngine;

namespace CYNOVIA.UI.Lobby
{
    public class WorldGateView : ManagedMonoBehaviour
    {
        [SerializeField]
        protected int _gotoWorldId;
        [SerializeField]
        protected Animator _animator;

        AnimatorManager _animatorManager;

        public void OnClick()
        {
            // The world id is stored before the state change, so lobby loading reads the new
            // world.
            PlayerModel.Instance.CurrentWorld = _gotoWorldId;
            SceneStateMachine.ChangeState(States.LobbyLoadingState);
        }

        protected override void ManagedAwake()
        {
            _animatorManager = new AnimatorManager(_animator);
        }

        protected override void OnManagedEnable()
        {
            // Re-checked on every enable, e.g. a gate to world 4 is inactive while the maximum is
            // 3.
            _animatorManager.SetParameter("bActive", _gotoWorldId <= Models.GameListModel.Instance.maximumWorld);
        }
    }
}
