/*
 * Closing state of the MotionVR platform: on entry it reopens the serial link on port 8 when the
 * port is ready, sends an init value and a fixed value to all four actuators, then starts a timer.
 * Each Process call keeps sending that value for the first third of the 7 s window, sends zeros
 * for the rest, and quits once the window ends or the port is no longer ready; Exit closes the
 * port if it is still ready.
 */
using LorreNix;
using System.Diagnostics;

namespace Solvira.Device.Platform.Internal.MotionVR
{
    public class MotionVRState_Closure : MotionVRState
    {
        // States
        public MotionVRState_Closure() { }

        /// <summary>
        /// Created and started at the end of Enter; Process reads it, so Enter must run before the
        /// first Process call.
        /// </summary>
        Stopwatch timer;
        /// <summary>
        /// Window in seconds: with 7, the fixed value is sent until about 2.33 s (7/3), zeros are
        /// sent until 7 s, then the state quits.
        /// </summary>
        float duration = 7.0f;

        public override void Enter()
        {
            GameConsole.Log("[MotionVR] Enter State_Closure", "Release version", MotionVR_Manager.Verbose);

            // A failure here is only logged, so the timer below still starts and Process still
            // runs its timed sequence.
            try
            {
                // Find emergency position
                if ((MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).IsSerialPortReady())
                {
                    (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).OpenSerialPort(8);
                    (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendInitToMotionVR(0.02f);
                    (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendLogicalValuesToMotionVR(new int[] { 40958, 40958, 40958, 40958 });
                }
            }
            catch (System.Exception e)
            {
                GameConsole.LogException("[MotionVR] Exception catched on platform closure", e);
            }

            //Stop timer
            timer = new Stopwatch();
            timer.Start();
        }

        public override StateMachine.State Process()
        {
            if (timer.Elapsed.TotalSeconds > duration || !(MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).IsSerialPortReady())
                return new StateMachine.Quit();
            else if (timer.Elapsed.TotalSeconds < duration * 1.0f / 3.0f)
                (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendLogicalValuesToMotionVR(new int[] { 40958, 40958, 40958, 40958 });
            else
                (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendLogicalValuesToMotionVR(new int[] { 0, 0, 0, 0 });

            return base.Process();
        }

        public override void Exit()
        {
            GameConsole.Log("[MotionVR] Exit State_Closure", "", MotionVR_Manager.Verbose);
            if ((MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).IsSerialPortReady())
                (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).CloseSerialPort();
        }

        public override int GetStateID()
        {
            return (int)State.Closing;
        }
    }
}
