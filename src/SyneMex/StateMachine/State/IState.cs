using System.Collections.Generic;

namespace SyneMex.StateMachine.State
{
    // An abstract state interface for our FSM. Should be implemented to define different states with points for entering, exit, and an update.
    public interface IState
    {
        string name { get; }

        List<string> from { get; }

        void OnEntered(string fromState, object[] payload);
        void OnExit(string toState, object[] payload);
    }
}
