/*
 * Drives the MotionVR+ surge axis, an SCN6 actuator reached over a serial port, from a background
 * thread. Activate starts that thread once; it runs a state machine that begins in the Research
 * state at about ten ticks per second, and those states call back into this class to open the
 * link, push speed and surge commands and close it. Positions and speeds are handled as ratios on
 * [0 1] and turned into actuator strings here. QuitAllowed decides whether the application may
 * close, forcing an emergency closure or blocking the quit while the device is found and the loop
 * runs.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using LorreNix;
using LorreNix.GPv3Integration.Settings;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{
    public class DynamicSurgeDevice_MotionVRPlus : MonoBehaviour
    {
        protected ThreadController _threadController;
        protected StateMachine _threadStateMachine;

        protected SCN6_SocketCommunication _scn6;

        private const int ACTUATOR_POSITION_LOGIC_MIN = 0;
        /// <summary>
        /// Position commands run from 0 down to -7000, so full surge is sent as a negative number;
        /// speed commands span 100..7500.
        /// </summary>
        private const int ACTUATOR_POSITION_LOGIC_MAX = -7000;
        private const int ACTUATOR_SPEED_LOGIC_MIN = 100;
        private const int ACTUATOR_SPEED_LOGIC_MAX = 7500;

        public float MaxSurgeAmplitude = 0.07f; // 7 centimeters
        public float MaxSpeedValue = 0.2f;      // 20 percent

        /// <summary>
        /// Last speed sent; starting at -1 makes the first SendSpeedToActuator call send.
        /// </summary>
        protected float previousSpeedSent = -1f;

        public static DynamicSurgeDevice_MotionVRPlus Current
        {
            get
            {
                return MotionVRPlus_Manager.CurrentSurgeDevice;
            }
        }

        public virtual void Initialize()
        {
            // Empty machine, so GetState and QuitAllowed can be called before the thread has run.
            _threadStateMachine = new StateMachine(null);
            _threadController = null;
        }

        protected virtual void Thread()
        {
            // With usage Disabled the thread ends at once and no state is ever entered.
            if (MotionVRPlus_Manager.Instance.usage == Usage.Disabled)
                return;

            GameConsole.Log("[MotionVR+] Thread started !", "", MotionVRPlus_Manager.Verbose);
            _threadStateMachine = new StateMachine(new MotionVRPlusState_Research());

            Stopwatch watch = new Stopwatch();
            watch.Start();

            // GAME LOOP
            while (_threadStateMachine.IsRunning())
            {
                _threadStateMachine.Process();

                // Paces the loop to 100 ms: a 30 ms tick sleeps 70 ms, while a tick over 100 ms
                // runs the next one at once.
                if (watch.ElapsedMilliseconds < 100)
                    System.Threading.Thread.Sleep(Mathf.RoundToInt(100 - watch.ElapsedMilliseconds));

                watch.Restart();
            }
        }

        public virtual void Activate()
        {
            GameConsole.Log("[MotionVR+] Activate device", "SCN6 actuators", MotionVRPlus_Manager.Verbose);

            // Run logical axis thread
            if (_threadController == null)
                _threadController = ThreadController.Instantiate(transform, "MotionVRPlus_ThreadController");

            // Calling Activate again while the thread is running does not start a second loop.
            // Not aborted on quit: the loop closes the link and QuitAllowed stops it.
            if (!_threadController.IsRunning())
                _threadController.StartThread(this.Thread, null, false);
        }

        public virtual State GetState()
        {
            if (_threadStateMachine == null || !_threadStateMachine.IsRunning())
                return State.Disabled;

            return (State)_threadStateMachine.GetStateID();
        }

        /// <summary>
        /// Converts a speed value to a ratio on [0 1], for internal use.
        /// </summary>
        public float ConvertFromRealSpeed(float realSpeed)
        {
            // With MaxSpeedValue 0.2, a speed of 0.1 gives 0.5 and 0.3 is clamped to 1.
            return Mathf.Clamp01(realSpeed / MaxSpeedValue);
        }

        /// <summary>
        /// Converts a surge value (in meter), to a position ratio on [0 1], for internal use.
        /// </summary>   
        public float ConvertFromRealPosition(float realPosition)
        {
            // With the 0.07 m amplitude, 0.035 m gives 0.5 and a negative surge gives 0.
            return Mathf.Clamp01(realPosition / MaxSurgeAmplitude);
        }

        /// <summary>
        /// Converts a speed ratio on [0 1] to a real speed value.
        /// </summary>
        public float ConvertToRealSpeed(float relativeSpeed)
        {
            return Mathf.Clamp(relativeSpeed * MaxSpeedValue, 0.0f, MaxSpeedValue);
        }

        /// <summary>
        /// Converts a position ratio on [0 1] to a surge value (in meter).
        /// </summary>
        public float ConvertToRealPosition(float relativePosition)
        {
            return Mathf.Clamp(relativePosition * MaxSurgeAmplitude, 0.0f, MaxSurgeAmplitude);
        }



        internal bool IsSCN6Ready()
        {
            // Ready means a link exists, has reported no failure and is in the Running state.
            return _scn6 != null && !_scn6.FailureHappened && _scn6.State == State.Running;
        }

        internal SCN6_SocketCommunication GetSCN6()
        {
            return _scn6;
        }

        /// <summary>
        /// Returns null when no port name contains "COM"+index. Note that "COM1" also matches
        /// "COM10". Any open link is closed first, and its close awaited.
        /// </summary>
        internal Task<string> OpenSCN6(UInt16 portIndex)
        {
            var availablePorts = SerialPort.GetPortNames().ToList();
            if (availablePorts.Find(x => x.Contains("COM" + portIndex)) == null)
            {
                return null;
            }

            // CloseSCN6 only closes a ready link; a link that is not ready is simply replaced.
            if (_scn6 != null)
                CloseSCN6(true).Wait();

            _scn6 = new SCN6_SocketCommunication();

            if (_scn6 != null && !_scn6.FailureHappened)
            {
                return _scn6.Initialize(portIndex);
            }

            return null;
        }

        internal async Task<bool> SendCurrentSettings()
        {
            Task<bool> result = null;

            // A canceled movement sends only a stop command and skips the speed and surge updates.
            if (MotionVRPlus_Manager.MovementCanceled)
            {
                return await SendStopToActuator();
            }

            var surgeData = MotionVRPlus_Manager.GetDataToSend();

            // Null when the speed is unchanged, so a speed send is awaited only when it differs
            // before the move.
            result = SendSpeedToActuator(surgeData.Speed);
            if (result != null)
                await result;

            result = SendSurgeToActuator(surgeData.Surge);
            // The bools from the sends are awaited but not checked; the data is recorded as sent
            // and true is returned once both finish.
            await result;
            MotionVRPlus_Manager.SetSentData(surgeData);
            return true;
        }

        internal Task<bool> SendSpeedToActuator(float speed)
        {
            // Exact float comparison: any change, however small, is resent and then remembered.
            if (previousSpeedSent != speed)
            {
                previousSpeedSent = speed;
                return _scn6.SendData(SCN6_SocketCommunication.MessageType.SetSpeedSCN6, ActuatorSpeed(speed));
            }
            return null;
        }

        internal Task<bool> SendSurgeToActuator(float surge)
        {
            return _scn6.SendData(SCN6_SocketCommunication.MessageType.MoveSCN6, ActuatorDelta(surge));
        }
        internal Task<bool> SendStopToActuator()
        {
            return _scn6.SendData(SCN6_SocketCommunication.MessageType.StopMoveSCN6, string.Empty);
        }

        internal async Task CloseSCN6(bool emergency = false)
        {
            if (IsSCN6Ready())
            {
                // The link is dropped only after its close completes; a link that is not ready is
                // left as it is.
                string response = await _scn6.Close(emergency);
                _scn6 = null;
                GameConsole.Log("[MotionVR+] SCN6 closed", response, MotionVRPlus_Manager.Verbose);
            }
        }

        /// <summary>
        /// Get speed string to send to SCN6
        /// </summary>
        internal static string ActuatorSpeed(float speed)
        {
            // Scales the 0..1 speed to 7500 and floors it: 0.5 gives "3750", while 0.01 gives 75,
            // which is raised to "100".
            return Mathf.FloorToInt(Mathf.Clamp(ACTUATOR_SPEED_LOGIC_MAX * speed, ACTUATOR_SPEED_LOGIC_MIN, ACTUATOR_SPEED_LOGIC_MAX)).ToString();
        }
        /// <summary>
        /// Get surge string to send to SCN6
        /// </summary>
        internal static string ActuatorDelta(float delta)
        {
            // Maps the surge ratio onto 0..-7000 with no decimals: 0.5 gives "-3500", and 1.2 is
            // clamped to 1 and gives "-7000".
            return Mathf.Clamp(Mathf.Clamp01(delta) * ACTUATOR_POSITION_LOGIC_MAX,
                                ACTUATOR_POSITION_LOGIC_MAX,
                                ACTUATOR_POSITION_LOGIC_MIN)
                                .ToString("F0");
        }

        public bool WantsToQuit()
        {
            // Non-silent check, so the reason for allowing or blocking closure is logged.
            return QuitAllowed(false);
        }

        public virtual void ForcedClosure()
        {
            // Stop thread
            if (_threadController != null && _threadController.IsRunning())
                _threadController.StopThread();

            _threadStateMachine.ForceState(null);
            // The close is started with emergency set and not awaited, so this method returns
            // before the link is closed.
            CloseSCN6(true);
        }

        /// <summary>
        /// Return true if the homing ended.
        /// </summary>
        public virtual bool QuitAllowed(bool silentMode = true)
        {
            // Order matters: an emergency stop always permits quitting after a forced closure;
            // otherwise a running machine with a found device blocks quitting until the homing
            // sequence ends the loop.
            if (MotionVRPlus_Manager.IsEmergencyStop())
            {
                if (!silentMode)
                    GameConsole.Log("[MotionVR+] Authorized closure", "emergency stop", MotionVRPlus_Manager.Verbose);
                ForcedClosure();
                return true;
            }
            else if (_threadStateMachine.IsRunning() && MotionVRPlus_Manager.IsFound())
            {
                if (!silentMode)
                    GameConsole.Log("[MotionVR+] Blocked closure", "Homing needed", MotionVRPlus_Manager.Verbose);

                return false;
            }

            // Stop thread
            if (_threadController != null && _threadController.IsRunning()) _threadController.StopThread();

            if (!silentMode)
                GameConsole.Log("[MotionVR+] Authorized closure", "Homing ended", MotionVRPlus_Manager.Verbose);

            return true;
        }

        public void CloseDevice()
        {
            if (!QuitAllowed())
            {
                // Cancels the application quit while the device is not yet allowed to close.
                Application.CancelQuit();
            }
        }
    }

}
