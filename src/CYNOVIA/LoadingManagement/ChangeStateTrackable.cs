using CYNOVIA.StateMachine;
using SyneMex.LoadingManagement;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Changes the scene state (e.g. from the preloader to the lobby) when its stage starts; done at once.
	/// The new state adds its own loads to the running tracker.
	/// </summary>
	public class ChangeStateTrackable : ILoadingTrackable
	{
		private readonly States _state;
		private readonly object[] _payload;
		private bool _isDone;

		public ChangeStateTrackable(States state, params object[] payload)
		{
			_state = state;
			_payload = payload;
		}

		public bool isDone
		{
			get { return _isDone; }
		}

		public float progress
		{
			get { return _isDone ? 1f : 0f; }
		}

		public uint weight { get; set; }

		public void StartLoad()
		{
			SceneStateMachine.ChangeState(_state, _payload);
			_isDone = true;
		}
	}
}
