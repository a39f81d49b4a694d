/*
 * Runs a set of IState objects named by string, where a move is allowed only if the target's from
 * list names the current state. All states must be added before InitialState, which enters the
 * first one. After that, ChangeState calls OnExit on the old state with the new name, then
 * OnEntered on the new one with the old name. Problems are logged to Unity's console instead of
 * thrown.
 */
using System;
using System.Collections.Generic;
using SyneMex.StateMachine.State;

namespace SyneMex.StateMachine
{
	public class SimpleStateMachine
	{
		private string _initialState;
		private string _currentState;
		private readonly Dictionary<string, IState> _states;

		public SimpleStateMachine()
		{
			_states = new Dictionary<string, IState>();
		}

		public string currentState
		{
			get { return _currentState; }
		}

		/// <summary>
		/// A state whose name is already in use replaces the earlier one.
		/// </summary>
		public void AddState(IState state)
		{
			if (_currentState == null)
				_states[state.name] = state;
			else
				UnityEngine.Debug.LogError("The state machine is already initialized");
		}

		public void InitialState(string state, params object[] payload)
		{
			if (_currentState == null)
			{
				if (_states.ContainsKey(state))
				{
					_initialState = state;
					_currentState = state;
					_states[_currentState].OnEntered(null, payload);
				}
				else
					UnityEngine.Debug.LogErrorFormat("State {0} does not exist", state);
			}
			else
				UnityEngine.Debug.LogError("The state machine is already initialized");
		}

		public bool CanChangeStateTo(string state)
		{
			if (_currentState == null)
				UnityEngine.Debug.LogError("The state machine is not initialized");
			// Indexing throws for an unknown state name, which is why ChangeState checks
			// ContainsKey first.
			return _states[state].from.Contains(_currentState);
		}

		public List<string> GetFromStates()
		{
			if (_currentState == null)
				UnityEngine.Debug.LogError("The state machine is not initialized");
            return _states[CYNOVIA.StateMachine.States.LobbyState.ToString()].from;
		}

		public void ChangeState(string state, params object[] payload)
		{
			if (_currentState == null)
				UnityEngine.Debug.LogError("The state machine is not initialized");

			if (_states.ContainsKey(state))
			{
				if (CanChangeStateTo(state))
				{
					_states[_currentState].OnExit(state, payload);
					var previousState = _currentState;
					_currentState = state;
					_states[_currentState].OnEntered(previousState, payload);
				}
				else
					UnityEngine.Debug.LogErrorFormat("Can not transition from {0} to {1}", _currentState, state);
			}
			else
				UnityEngine.Debug.LogErrorFormat("State {0} does not exist", state);
		}

		/// <summary>
		/// Assumes InitialState has run. Both hooks receive null, and the exit and re-entry happen
		/// even when the machine is already in the initial state.
		/// </summary>
		public void Reset()
		{
			UnityEngine.Debug.LogFormat("Resetting to {0} state", _initialState);
			_states[_currentState].OnExit(null, null);
			_currentState = _initialState;
			_states[_currentState].OnEntered(null, null);
		}
	}
}
