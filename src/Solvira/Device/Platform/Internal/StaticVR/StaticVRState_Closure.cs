/*
 * Shuts down the force plates in two steps. Enter stops the left and right data flows and starts a
 * timer. Process quits the machine with the Closed ID once more than 0.1 seconds have passed. Exit
 * then closes both platforms.
 */
using static LorreNix.GameConsole;

using Stopwatch = System.Diagnostics.Stopwatch;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class StaticVRState_Closure : StaticVRState
    {
        private Stopwatch timer;
        /// <summary>
        /// Seconds to wait between stopping the data flows and closing the platforms.
        /// </summary>
        private float duration = 0.1f;

        public StaticVRState_Closure() { }

        public override void Enter()
        {
            Log("[StaticVR] Enter State_Closure", string.Empty, StaticVR_Manager.Verbose);

            (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.GetLeftPlatform()?.StopDataFlow();
            (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.GetRightPlatform()?.StopDataFlow();

            // Start the timer.
            timer = new Stopwatch();
            timer.Start();
            base.Enter();
        }

        public override StateMachine.State Process()
        {
            if (timer.Elapsed.TotalSeconds > duration)
            {
                // Returning Quit with the Closed ID ends this state's waiting; the platforms
                // themselves are closed in Exit.
                return new StateMachine.Quit(State.Closed.GetValue());
            }

            return base.Process();
        }

        public override void Exit()
        {
            Log("[StaticVR] Exit State_Closure", string.Empty, StaticVR_Manager.Verbose);

            (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates).CloseLeftPlatform();
            (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates).CloseRightPlatform();

            base.Exit();
        }

        public override int GetStateID() { return State.Closure.GetValue(); }
    }
}
