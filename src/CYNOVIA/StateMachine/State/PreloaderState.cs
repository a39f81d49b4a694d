/*
 * Entry state with an empty from-list; entering it starts an asynchronous load of the "Preloader"
 * scene and does not use the payload.
 */
using UnityEngine.SceneManagement;

namespace CYNOVIA.StateMachine.State
{
	public class PreloaderState : BaseState
	{
		public static readonly string STATE_NAME = "PreloaderState";

		public PreloaderState()
		{
			stateName = STATE_NAME;
			string[] validStates = 
			{
			};
			InitializeStates(validStates);
		}
		
		public override void OnEntered (string fromState, object[] payload)
		{
			SceneManager.LoadSceneAsync("Preloader");
		}
	}
}
