/*
 * Drives a motion platform through the ForceSeatMI library. Motion control opens only while a
 * process named ForceSeatPM is running and the library is loaded; the research state calls Open
 * repeatedly until IsReady holds. Update advances the state machine each frame. Outgoing modifiers
 * in -1..1 are mapped onto the signed 16-bit range and written into one reused position struct.
 * QuitAllowed and ForcedClosure end motion control, dispose the library object and stop a worker
 * thread if one is running.
 */
using MotionSystems;
using System.Diagnostics;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Solvira.Device.Platform.Internal.MotionVR {
    public class DynamicPlatformDevice_MotionSystem : DynamicPlatformDevice_Base {

        protected ForceSeatMI m_fsmi;
        protected bool _isMotionControlStarted = false;
        /// <summary>
        /// One struct is reused for every send. Initialize fills its size and mask, and each send
        /// overwrites only pitch, roll and heave.
        /// </summary>
        protected FSMI_TopTablePositionLogical m_platformPosition = new FSMI_TopTablePositionLogical();
        protected ThreadController _threadController = null;

        /// <summary>
        /// The range is symmetric, so a modifier of 0 maps to 0 and ±1 maps to ±32767.
        /// </summary>
        private const int PLATFORM_POSITION_LOGIC_MIN = -32767;
        private const int PLATFORM_POSITION_LOGIC_MAX = 32767;

        /// <summary>
        /// Null when the manager's current device is of another type.
        /// </summary>
        public static DynamicPlatformDevice_MotionSystem Current {
            get {
                return MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionSystem;
            }
        }


        public override void Initialize() {
            base.Initialize();
            m_fsmi = new ForceSeatMI();
            if (m_fsmi.IsLoaded()) {
                m_platformPosition = new FSMI_TopTablePositionLogical();
                m_platformPosition.mask = 0;
                // The struct size comes from its marshalled layout and is set before anything is
                // sent.
                m_platformPosition.structSize = (byte)Marshal.SizeOf(m_platformPosition);
                m_platformPosition.state = 0;
                m_platformPosition.mask = 0x6;
            }
            _threadController = null;
        }

        public override void Update() {
            base.Update();

            // Skipped when usage is Disabled or when Initialize has not created a machine.
            if (MotionVR_Manager.Instance.usage == Usage.Disabled || _stateMachine == null) {
                return;
            }

            _stateMachine.Process();
        }

        public override void Activate() {
            LorreNix.GameConsole.Log("[MotionSystem] Activate device", "Motion system", MotionVR_Manager.Verbose);

            // A new research state machine is created only when there is none or it is Off.
            // Calling this again while it runs keeps the current machine.
            if (_stateMachine == null || _stateMachine.GetStateID() == (int)State.Off) {
                _stateMachine = new StateMachine(new MotionSystemState_Research());
            }
        }

        public override State GetState() {
            return base.GetState();
        }

        internal void Open() {
            // The research state calls this again on each Process until it succeeds. The result of
            // BeginMotionControl is the flag that IsReady checks later.
            if (IsForceSeatPMStarted() && m_fsmi.IsLoaded()) {
                _isMotionControlStarted = m_fsmi.BeginMotionControl();
                if (MotionVR_Manager.Verbose) {
                    if (_isMotionControlStarted) {
                        LorreNix.GameConsole.Log("[MotionSystem] System connected!", string.Empty, true);
                    } else {
                        LorreNix.GameConsole.LogError("[MotionSystem] Can't connect the system!", string.Empty, true);
                    }
                }
            }
        }

        internal void Close() {
            // EndMotionControl runs before Dispose; a library that never loaded is left alone.
            if (m_fsmi != null && m_fsmi.IsLoaded()) {
                m_fsmi.EndMotionControl();
                m_fsmi.Dispose();
            }
        }

        internal bool IsReady() {
            return IsForceSeatPMStarted() && m_fsmi.IsLoaded() && _isMotionControlStarted;
        }


        internal bool IsForceSeatPMStarted() {
            return ProcessExists("ForceSeatPM");
        }


        /// <summary>
        /// Matches by process name without extension, and any running instance counts.
        /// </summary>
        internal bool ProcessExists(string processName) {
            return Process.GetProcessesByName(processName).Length > 0;
        }

        internal void SendCurrentDataToMotionSystem() {
            // Unlike Send, this path does not check the emergency stop before sending.
            SendDataToMotionSystem(MotionVR_Manager.GetLogicalModifierToSend());
        }

        internal float ApplyMotionSystemFactors(float modifier, float min, float max) {
            // Maps -1..1 linearly onto min..max: -1 gives min and 0 gives the midpoint. With
            // ±32767, a modifier of 0.5 gives 16383.5, which RoundToInt turns into 16384. Only
            // inputs within -1..1 stay inside the short range before the cast.
            return (((modifier + 1f) / 2f) * (max - min)) + min;
        }

        internal override void Send(LogicalModifiers logicalModifiers) {
            if (MotionVR_Manager.IsEmergencyStop() == false) {
                SendDataToMotionSystem(logicalModifiers);
            }
        }

        internal void SendDataToMotionSystem(LogicalModifiers logicalModifiers) {
            m_platformPosition.pitch = (short)(Mathf.RoundToInt(ApplyMotionSystemFactors(logicalModifiers.Pitch, PLATFORM_POSITION_LOGIC_MIN, PLATFORM_POSITION_LOGIC_MAX)));
            m_platformPosition.roll = (short)(Mathf.RoundToInt(ApplyMotionSystemFactors(logicalModifiers.Roll, PLATFORM_POSITION_LOGIC_MIN, PLATFORM_POSITION_LOGIC_MAX)));
            m_platformPosition.heave = (short)(Mathf.RoundToInt(ApplyMotionSystemFactors(logicalModifiers.Heave, PLATFORM_POSITION_LOGIC_MIN, PLATFORM_POSITION_LOGIC_MAX)));

            // The modifiers are recorded only after the library accepts the position. A failed
            // send logs an error and leaves the last recorded value in place.
            if (m_fsmi.IsLoaded() && m_fsmi.SendTopTablePosLog(ref m_platformPosition)) {
                MotionVR_Manager.SetSentLogicalModifiers(logicalModifiers);
            } else {
                UnityEngine.Debug.LogError("[MotionSystem] Can't send modifiers!");
            }
        }

        public override void ForcedClosure() {
            (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionSystem).Close();
            if (_threadController != null && _threadController.IsRunning()) {
                _threadController.StopThread();
            }
        }

        /// <summary>
        /// The emergency stop is checked first, so it allows quitting even when homing would
        /// otherwise block it. After that, a found device with a state machine blocks the quit;
        /// otherwise any running thread is stopped before the quit is allowed.
        /// </summary>
        public override bool QuitAllowed(bool silentMode = false) {
            if (MotionVR_Manager.IsEmergencyStop()) {
                if (silentMode == false) {
                    LorreNix.GameConsole.Log("[MotionSystem] Authorized closure", "Emergency stop", MotionVR_Manager.Verbose);
                }
                ForcedClosure();
                return true;
            }

            if (_stateMachine != null && MotionVR_Manager.IsFound()) {
                if (silentMode == false) {
                    LorreNix.GameConsole.Log("[MotionSystem] Blocked closure", "Homing needed", MotionVR_Manager.Verbose);
                }
                return false;
            }

            if (_threadController != null && _threadController.IsRunning()) {
                _threadController.StopThread();
            }

            if (silentMode == false) {
                LorreNix.GameConsole.Log("[MotionSystem] Authorized closure", "Homing ended", MotionVR_Manager.Verbose);
            }
            return true;
        }
    }
}
