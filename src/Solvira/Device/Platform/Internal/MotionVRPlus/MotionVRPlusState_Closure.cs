/*
 * Closes the SCN6 connection once and then quits the state machine with the Over code. Process
 * starts the close on its first call unless the device already reports a failure, and later calls
 * poll the stored task until it completes. Its state ID is the Shutdown value.
 */
using System.Threading.Tasks;
using UnityEngine;
using LorreNix;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{
    public class MotionVRPlusState_Closure : MotionVRPlusState
    {
        private Task _result;

        public MotionVRPlusState_Closure() : base()
        {
        }

        public override void Enter()
        {
            GameConsole.Log("[MotionVR+] Enter State_Closure", "", MotionVRPlus_Manager.Verbose);
        }

        public override StateMachine.State Process()
        {
            if (_result == null)
            {
                if (MotionVRPlus_Manager.CurrentSurgeDevice.GetSCN6().FailureHappened)
                    return new StateMachine.Quit((int)State.Over);
                // This runs at most once, because _result stays set for the rest of the state's
                // life.
                _result = MotionVRPlus_Manager.CurrentSurgeDevice.CloseSCN6(false);
            }
            else if (_result.IsCompleted)
                return new StateMachine.Quit((int)State.Over);
            return base.Process();
        }

        public override void Exit()
        {
            GameConsole.Log("[MotionVR+] Exit State_Closure", "", MotionVRPlus_Manager.Verbose);
        }

        public override int GetStateID()
        {
            return (int)State.Shutdown;
        }
    }
}
