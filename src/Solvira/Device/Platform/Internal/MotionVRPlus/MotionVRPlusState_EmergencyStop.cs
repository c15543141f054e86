/*
 * Emergency-stop state. Entry starts CloseSCN6(true), and Process only defers to the base
 * behaviour, so this state makes no transition of its own.
 */
using UnityEngine;
using LorreNix;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{
    public class MotionVRPlusState_EmergencyStop : MotionVRPlusState
    {
        public MotionVRPlusState_EmergencyStop() : base()
        {
        }

        public override void Enter()
        {
            GameConsole.Log("[MotionVR+] Enter State_EmergencyStop", "", MotionVRPlus_Manager.Verbose);
            // The returned task is discarded, so entry does not wait for the close to finish.
            MotionVRPlus_Manager.CurrentSurgeDevice.CloseSCN6(true);
        }

        public override StateMachine.State Process()
        {
            return base.Process();
        }

        public override void Exit()
        {
            GameConsole.Log("[MotionVR+] Exit State_EmergencyStop", "", MotionVRPlus_Manager.Verbose);
        }

        public override int GetStateID()
        {
            return (int)State.EmergencyStop;
        }
    }
}
