using CYNOVIA.StateMachine;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Changes the scene state (e.g. from the preloader to the lobby) when its stage starts; done at once.
	/// The new state adds its own loads to the running tracker.
	/// </summary>
	public class ChangeStateTrackable : LoadingTrackable
	{
		private readonly States _state;
		private readonly object[] _payload;

		public ChangeStateTrackable(States state, params object[] payload)
		{
			_state = state;
			_payload = payload;
		}

		public override void StartLoad()
		{
			SceneStateMachine.ChangeState(_state, _payload);
			Done();
		}
	}
}
