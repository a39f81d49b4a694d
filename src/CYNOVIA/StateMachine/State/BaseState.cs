/*
 * Base class for game states that holds a state's name and the names in its from-list, and gives
 * empty enter and exit hooks for subclasses to override.
 */
using System.Collections.Generic;
using SyneMex.StateMachine.State;

namespace CYNOVIA.StateMachine.State
{
	public class BaseState : IState
	{
		/// <summary>
		/// Stays null until a subclass constructor calls InitializeStates.
		/// </summary>
		List<string> fromStates;

		public string stateName = "InvalidStateName";

		#region IState.

		public List<string> from { get { return fromStates; } }
		public string name { get { return stateName; } }
		#endregion

		#region Protected.
		protected void InitializeStates(string[] fromInfo)
		{
			fromStates = new List<string>(fromInfo);
		}
		#endregion Protected.
		
		public virtual void OnEntered(string fromState, object[] payload)
		{
		}
		
		public virtual void OnExit(string toState, object[] payload)
		{
		}
	}
}
