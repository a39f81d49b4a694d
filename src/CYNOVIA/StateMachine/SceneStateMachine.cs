/*
 * Wraps one static SimpleStateMachine and maps the States enum to the string names that machine
 * uses. Initialize registers five states through AddState, which fills both lookup maps together,
 * then enters the chosen initial state. The other methods turn enum values into names, or names
 * back into enum values, and forward the call to the machine.
 */
using System.Collections.Generic;
using CYNOVIA.StateMachine;
using SyneMex.StateMachine;
using CYNOVIA.StateMachine.State;
using SyneMex.StateMachine.State;

namespace CYNOVIA.StateMachine
{
	public static class SceneStateMachine
	{
		private static readonly SimpleStateMachine _stateMachine = new SimpleStateMachine();

		/// <summary>
		/// These maps are filled only in AddState, so passing a States value that was never
		/// registered makes the dictionary indexers throw KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<States, string> _statesToNameMap = new Dictionary<States, string>();
		private static readonly Dictionary<string, States> _nameToStatesMap = new Dictionary<string, States>();

		public static string CurrentState { get { return _stateMachine.currentState; } }

		/// <summary>
		/// CALL ONLY ONCE EVER. NEVER CALL AGAIN.
		/// </summary>
		public static void Initialize(States initialState)
		{
			// A second call to Initialize would add the same keys again, and Dictionary.Add throws
			// ArgumentException on a duplicate key.
			AddState(States.LobbyLoadingState, new LobbyLoadingState());
			AddState(States.LobbyState, new LobbyState());
			AddState(States.PreloaderState, new PreloaderState());
			AddState(States.SlotGameState, new SlotGameState());
			AddState(States.SlotLoadingState, new SlotLoadingState());
			

			_stateMachine.InitialState(_statesToNameMap[initialState]);
		}

		public static States GetCurrentState()
		{
			return _nameToStatesMap[_stateMachine.currentState];
		}

		public static void ChangeState(States state, params object[] payload)
		{
			_stateMachine.ChangeState(_statesToNameMap[state], payload);
		}

		public static void Reset()
		{
			_stateMachine.Reset();
		}

		public static List<string> GetFromStates()
		{
			return _stateMachine.GetFromStates();
		}

		private static void AddState(States state, IState stateInstance)
		{
			_stateMachine.AddState(stateInstance);
			_statesToNameMap.Add(state, stateInstance.name);
			_nameToStatesMap.Add(stateInstance.name, state);
		}
	}
}
