/*
 * LobbyLoadingState lists SlotGameState and LobbyState in its from-list. On entry it instantiates
 * the slots loading screen prefab from Resources, switches straight to LobbyState with the same
 * payload, and then fires the "loadingLobby" event.
 */
using UnityEngine;
using SyneMex.Events;

namespace CYNOVIA.StateMachine.State
{
	public class LobbyLoadingState : BaseState
	{
		public static readonly string STATE_NAME = "LobbyLoadingState";

		public LobbyLoadingState()
		{
			stateName = STATE_NAME;
			string[] validStates = 
			{
				SlotGameState.STATE_NAME,
				LobbyState.STATE_NAME,
			};
			InitializeStates(validStates);
		}

		public override void OnEntered (string fromState, object[] payload)
		{
			Object loading = Resources.Load("SlotsLoadingScreen/Prefabs/SlotsLoading");
			Object.Instantiate(loading);
			SceneStateMachine.ChangeState(States.LobbyState, payload);

			EventManager.TriggerEvent("loadingLobby");
		}
	}
}
