/*
 * Defines the states the ForceSeatMI device's machine walks through: research, running, closure
 * and emergency stop, each reporting a State through its ID. Research keeps calling Open on the
 * manager's current device until IsReady holds, then moves to Running. Running watches the manager
 * for an emergency stop or a shutdown. Closure closes the device and ends the machine on its next
 * Process. Every state reaches the device by casting MotionVR_Manager.CurrentDynamicPlatformDevice
 * to the ForceSeatMI device type.
 */
using System.Diagnostics;

namespace Solvira.Device.Platform.Internal.MotionVR {
    public abstract class MotionSystemState : StateMachine.State {
        /// <summary>
        /// Casts this state's ID, so each subclass must return a value defined in State.
        /// </summary>
        public virtual State GetState() {
            return (State)GetStateID();
        }
    }

    public class MotionSystemState_Research : MotionSystemState {
        private Stopwatch timer;
        /// <summary>
        /// Seconds allowed before giving up; used only when usage is optional.
        /// </summary>
        private float duration = 15f;

        public override void Enter() {
            LorreNix.GameConsole.Log("[MotionSystem] Enter State_Research", string.Empty, MotionVR_Manager.Verbose);
            timer = new Stopwatch();
            timer.Start();
            (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionSystem).Open();
            base.Enter();
        }

        public override StateMachine.State Process() {
            // Only optional usage times out; with any other usage, research retries with no limit.
            // The Stop carries Disabled as its state ID.
            if (MotionVR_Manager.Instance.usage == Usage.Optionnal) {
                if (timer.Elapsed.TotalSeconds > duration) {
                    LorreNix.GameConsole.LogWarning("[MotionSystem] Timeout", "Can't open the communication with ForceSeatPM.", MotionVR_Manager.Verbose);
                    return new StateMachine.Stop((int)State.Disabled);
                }
            }

            // While the device is not ready, Open is called again on each Process, so the
            // connection is retried every frame.
            if ((MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionSystem).IsReady()) {
                return new MotionSystemState_Running();
            }
            (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionSystem).Open();
            return base.Process();
        }

        public override void Exit() {
            LorreNix.GameConsole.Log("[MotionSystem] Exit State_Research", string.Empty, MotionVR_Manager.Verbose);
            base.Exit();
        }

        public override int GetStateID() {
            return (int)State.Research;
        }

    }

    public class MotionSystemState_Running : MotionSystemState {

        public override void Enter() {
            LorreNix.GameConsole.Log("[MotionSystem] Enter State_Running", string.Empty, MotionVR_Manager.Verbose);

            LorreNix.GPv3Integration.Settings.DeviceSettings.MotionSystemDetected();
            base.Enter();
        }

        public override StateMachine.State Process() {

            // The emergency stop is checked before the shutdown, so it wins when both are set.
            if (MotionVR_Manager.IsEmergencyStop()) {
                return new MotionSystemState_EmergencyStop();
            }

            if (MotionVR_Manager.IsShutdownInProgress()) {
                return new MotionSystemState_Closure();
            }

            return base.Process();
        }

        public override void Exit() {
            LorreNix.GameConsole.Log("[MotionSystem] Exit State_Running", string.Empty, MotionVR_Manager.Verbose);
            base.Exit();
        }

        public override int GetStateID() {
            return (int)State.Running;
        }
    }

    public class MotionSystemState_Closure : MotionSystemState {

        public override void Enter() {
            LorreNix.GameConsole.Log("[MotionSystem] Enter State_Closure", string.Empty, MotionVR_Manager.Verbose);
            (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionSystem).Close();
            base.Enter();
        }

        public override StateMachine.State Process() {
            // Close already ran in Enter, so the next Process only asks the machine to quit.
            return new StateMachine.Quit();
        }

        public override void Exit() {
            LorreNix.GameConsole.Log("[MotionSystem] Exit State_Closure", string.Empty, MotionVR_Manager.Verbose);
            base.Exit();
        }

        public override int GetStateID() {
            return (int)State.Closure;
        }
    }

    public class MotionSystemState_EmergencyStop : MotionSystemState {
        /// <summary>
        /// Has no transition of its own; whatever follows comes from the base Process.
        /// </summary>
        public override StateMachine.State Process() {
            return base.Process();
        }

        public override int GetStateID() {
            return (int)State.EmergencyStop;
        }
    }


}
