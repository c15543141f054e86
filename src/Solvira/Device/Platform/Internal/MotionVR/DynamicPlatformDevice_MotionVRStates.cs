/*
 * Holds the states that bring the serial platform up. Research polls for COM8 and opens it.
 * Initialization sends an init frame at slow speed, holds the neutral pose for five seconds, then
 * hands over to Running after an init frame at full speed. Each state reaches the device by
 * casting the manager's current device to the serial device type, and reports its State through
 * GetStateID.
 */
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using LorreNix;

namespace Solvira.Device.Platform.Internal.MotionVR {
    public abstract class MotionVRState : StateMachine.State {
        public virtual State GetState() {
            return (State)GetStateID();
        }
    }

    public class MotionVRState_Research : MotionVRState {
        private Stopwatch timer;
        private float lastResearchTime;
        /// <summary>
        /// Seconds of searching allowed; used only when usage is optional.
        /// </summary>
        private float duration = 15f;

        public override void Enter() {
            LorreNix.GameConsole.Log("[MotionVR] Enter State_Research", string.Empty, MotionVR_Manager.Verbose);
            timer = new Stopwatch();
            timer.Start();
            lastResearchTime = 0;
            // Only a warning: Enter continues whether or not COM8 is listed.
            if (System.IO.Ports.SerialPort.GetPortNames().ToList().Find(x => x.Contains("COM" + 8)) == null) {
                LorreNix.GameConsole.LogWarning("[MotionVR] Can't find any device connected to the serial port COM" + 8, "Waiting for connection...", MotionVR_Manager.Verbose);
            }
        }

        public override StateMachine.State Process() {
            // Shutdown is checked before the timeout, so a shutdown during research goes to
            // Closure instead of stopping as Disabled.
            if (MotionVR_Manager.IsShutdownInProgress()) {
                return new MotionVRState_Closure();
            }

            if (MotionVR_Manager.Instance.usage == Usage.Optionnal) {
                if (timer.Elapsed.TotalSeconds > duration) {
                    LorreNix.GameConsole.LogWarning("[MotionVR] Timeout", "Can't open the serial port COM8.", MotionVR_Manager.Verbose);
                    return new StateMachine.Stop((int)State.Disabled);
                }
            }

            // Waiting a little before each research (use of threads would be better)
            if (lastResearchTime <= 0 || Mathf.Abs(lastResearchTime - (float)timer.Elapsed.TotalSeconds) >= .5f) {
                // Because lastResearchTime starts at 0, the first Process tries at once. Later
                // tries come at least 0.5 s apart on the stopwatch, around 0, 0.5 and 1.0 s.
                lastResearchTime = (float)timer.Elapsed.TotalSeconds;
                (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).OpenSerialPort(8);
                if ((MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).IsSerialPortReady()) {
                    return new MotionVRState_Initialization();
                }
            }
            return base.Process();
        }

        public override void Exit() {
            LorreNix.GameConsole.Log("[MotionVR] Exit State_Research", string.Empty, MotionVR_Manager.Verbose);
        }

        public override int GetStateID() {
            return (int)State.Research;
        }
    }

    public class MotionVRState_Initialization : MotionVRState {
        private Stopwatch timer;
        private float duration = 5f;

        /// <summary>
        /// Errors from the two sends are logged, not rethrown, so the state is still entered and
        /// its timer runs.
        /// </summary>
        public override void Enter() {
            LorreNix.GameConsole.Log("[MotionVR] Enter State_Initialization", string.Empty, MotionVR_Manager.Verbose);
            LorreNix.GPv3Integration.Settings.DeviceSettings.MotionVRDetected();
            timer = new Stopwatch();
            timer.Start();
            // Sends init speed 0.02 (bytes 05 1F), then a neutral pose frame in which every
            // cylinder goes out as 9FFF.
            try {
                (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendInitToMotionVR(0.02f);
                (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendLogicialModifiersToMotionVR(new LogicalModifiers(0, 0, 0));
            } catch (System.Exception e) {
                LorreNix.GameConsole.LogException("[MotionVR] Exception catched on platfrom intialization", e, true);
            }
        }

        public override StateMachine.State Process() {
            // The five-second check comes first, so once it passes the state moves to Running even
            // when an emergency stop or shutdown is set.
            if (timer.Elapsed.TotalSeconds > duration) {
                return new MotionVRState_Running();
            }

            (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendLogicialModifiersToMotionVR(new LogicalModifiers(0, 0, 0));

            // The neutral frame above is sent directly rather than through Send. It therefore goes
            // out even on the frame where an emergency stop or shutdown is detected, and a
            // CommunicationException from it leaves Process.
            if (MotionVR_Manager.IsEmergencyStop()) {
                return new MotionVRState_EmergencyStop();
            }

            if (MotionVR_Manager.IsShutdownInProgress()) {
                return new MotionVRState_Closure();
            }

            return base.Process();
        }

        /// <summary>
        /// Leaving this state sends init at speed 1 (bytes FF FF), whichever state comes next.
        /// </summary>
        public override void Exit() {
            (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR).SendInitToMotionVR(1);
            LorreNix.GameConsole.Log("[MotionVR] Exit State_Initialization", string.Empty, MotionVR_Manager.Verbose);
        }

        public override int GetStateID() {
            return (int)State.Initialization;
        }
    }
}
