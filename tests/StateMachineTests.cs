/*
 * Exercises SimpleStateMachine through a minimal IState whose allowed predecessors come from its
 * constructor and which counts how often it was entered.
 */
using System.Collections.Generic;
using SyneMex.StateMachine;
using SyneMex.StateMachine.State;
using Xunit;

namespace Tests
{
	public class StateMachineTests
	{
		private class TestState : IState
		{
			public TestState(string name, params string[] from)
			{
				this.name = name;
				this.from = new List<string>(from);
			}

			public List<string> from { get; }
			public string name { get; }
			public int Entered { get; private set; }

			public void OnEntered(string fromState, object[] payload)
			{
				Entered++;
			}

			public void OnExit(string toState, object[] payload)
			{
			}
		}

		[Fact]
		public void AChangeFromAStateNotInTheFromListIsRefusedAndResetReturnsToTheInitialState()
		{
			SimpleStateMachine machine = new SimpleStateMachine();
			TestState preloader = new TestState("Preloader");
			machine.AddState(preloader);
			machine.AddState(new TestState("Lobby", "Preloader", "Slot"));
			machine.AddState(new TestState("Slot", "Lobby"));
			machine.InitialState("Preloader");

			// Slot accepts entry only from Lobby, so this change from Preloader is refused and the
			// state stays.
			machine.ChangeState("Slot");
			Assert.Equal("Preloader", machine.currentState);

			machine.ChangeState("Lobby");
			machine.ChangeState("Slot");
			Assert.Equal("Slot", machine.currentState);

			machine.Reset();
			Assert.Equal("Preloader", machine.currentState);
			// Two entries: one from InitialState and one from Reset.
			Assert.Equal(2, preloader.Entered);
		}
	}
}
