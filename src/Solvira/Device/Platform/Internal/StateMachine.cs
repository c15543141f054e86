namespace Solvira.Device.Platform.Internal
{
    /// <summary>
    /// Runs one state at a time: Process asks the current state for the next one (itself to stay),
    /// exits the old state and enters the new. A Stop or a Quit state ends the run and keeps its id.
    /// </summary>
    public class StateMachine
    {
        public abstract class State
        {
            public virtual void Enter() { }
            public virtual State Process() { return this; }
            public virtual void Exit() { }
            public abstract int GetStateID();
        }

        /// <summary>Ends the run; the device can be activated again.</summary>
        public class Stop : State
        {
            private readonly int _id;
            public Stop(int id = (int)Internal.State.Disabled) { _id = id; }
            public override int GetStateID() { return _id; }
        }

        /// <summary>Ends the run for good.</summary>
        public class Quit : State
        {
            private readonly int _id;
            public Quit(int id = (int)Internal.State.Closed) { _id = id; }
            public override int GetStateID() { return _id; }
        }

        private volatile State _current;

        public StateMachine(State firstState)
        {
            ForceState(firstState);
        }

        public bool IsRunning()
        {
            State current = _current;
            return current != null && !(current is Stop) && !(current is Quit);
        }

        public void Process()
        {
            if (!IsRunning())
                return;
            State next = _current.Process();
            if (next != null && next != _current)
                ForceState(next);
        }

        public void ForceState(State state)
        {
            if (IsRunning())
                _current.Exit();
            _current = state;
            if (IsRunning())
                state.Enter();
        }

        /// <summary>The current state's id; Off when no state was ever given.</summary>
        public int GetStateID()
        {
            return _current?.GetStateID() ?? (int)Internal.State.Off;
        }
    }
}
