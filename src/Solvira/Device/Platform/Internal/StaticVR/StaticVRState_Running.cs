/*
 * Reads data from the two force plates while they are connected. Enter marks the device as
 * detected, then starts both data flows and a stopwatch. Each Process restarts the flows every ten
 * seconds and leaves for Closure on shutdown. It drops to ConnectionLost if the flow has stopped
 * or any call throws, and otherwise calls GetCoPFromKFORCEPlates.
 */
using static LorreNix.GameConsole;

using Stopwatch = System.Diagnostics.Stopwatch;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class StaticVRState_Running : StaticVRState
    {
        private bool detectedError = false;
        /// <summary>
        /// Seconds between forced StartDataFlow calls on both plates.
        /// </summary>
        private float restartInterval = 10;
        private Stopwatch stopwatch = new Stopwatch();

        public StaticVRState_Running() { }

        public override void Enter()
        {
            Log("[StaticVR] Enter State_Running", string.Empty, StaticVR_Manager.Verbose);
            LorreNix.GPv3Integration.Settings.DeviceSettings.StaticVRDetected();
            detectedError = false;
            stopwatch.Start();

            ForcePlateDevice_KFORCEPlates forcePlates = StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates;
            forcePlates.GetLeftPlatform().StartDataFlow();
            forcePlates.GetRightPlatform().StartDataFlow();

            base.Enter();
        }

        public override StateMachine.State Process()
        {
            try
            {
                // Past 10 seconds, for example at 10.2 s elapsed, the stopwatch restarts from zero
                // and both flows are started again.
                if (stopwatch.Elapsed.TotalSeconds > restartInterval)
                {
                    stopwatch.Restart();
                    ForcePlateDevice_KFORCEPlates forcePlates = StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates;
                    forcePlates.GetLeftPlatform().StartDataFlow();
                    forcePlates.GetRightPlatform().StartDataFlow();
                }

                if (StaticVR_Manager.IsShutdownInProgress())
                {
                    return new StaticVRState_Closure();
                }
                if (detectedError)
                {
                    LogError("[StaticVR] Connection Lost", "Error detected on enter state", true);
                    return new StaticVRState_ConnectionLost();
                }
                // IsDataFlow returning false is treated as a lost connection.
                if (!(StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates).IsDataFlow())
                {
                    LogError("[StaticVR] Connection Lost", "Data flow was stopped", true);
                    return new StaticVRState_ConnectionLost();
                }

                (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates).GetCoPFromKFORCEPlates();
            }
            catch (System.Exception e)
            {
                // Any exception from the plates, including one from the periodic restart, sends
                // the machine to ConnectionLost to search again.
                LogException("Exception catched during communication process", e, true);
                return new StaticVRState_ConnectionLost();
            }

            return base.Process();
        }

        public override void Exit()
        {
            Log("[StaticVR] Exit State_Running", string.Empty, StaticVR_Manager.Verbose);
            base.Exit();
        }

        public override int GetStateID()
        {
            return State.Running.GetValue();
        }
    }
}
