/*
 * Normal operating state of the MotionVR platform: each Process call checks for an emergency stop,
 * then for a shutdown, and returns the matching state; otherwise it reopens the serial link on
 * port 8 whenever the port is not ready.
 */
using LorreNix;

namespace Solvira.Device.Platform.Internal.MotionVR
{
    public class MotionVRState_Running : MotionVRState
    {
        // States
        public MotionVRState_Running() { }

        public override void Enter()
        {
            GameConsole.Log("[MotionVR] Enter State_Running", Verbose: MotionVR_Manager.Verbose);
        }

        public override StateMachine.State Process()
        {
            // Emergency is tested before shutdown, so it wins when both are set. An exception
            // while opening closes the port and logs, leaving the state unchanged so the next call
            // tries again.
            try
            {
                // Emergency stop
                if (MotionVR_Manager.IsEmergencyStop())
                    return new MotionVRState_EmergencyStop();

                // Shutdown
                if (MotionVR_Manager.IsShutdownInProgress())
                    return new MotionVRState_Closure();

                // Actuators control
                if (!(MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).IsSerialPortReady())
                    (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).OpenSerialPort(8);
            }
            catch (System.Exception)
            {
                (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).CloseSerialPort();
                GameConsole.LogError("[MotionVR] Connection lost");
            }
            return base.Process();
        }

        public override void Exit()
        {
            GameConsole.Log("[MotionVR] Exit State_Running", Verbose: MotionVR_Manager.Verbose);
        }

        public override int GetStateID()
        {
            // The same state reports a communication error while the port is down, so the reported
            // ID can change without any transition.
            if (!(MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).IsSerialPortReady())
                return (int)State.CommunicationError;
            else
                return (int)State.Running;
        }
    }
}
