/*
 * Sends the MotionVR+ actuator its start-up commands one at a time once the link is open: the
 * initial speed, then the initial surge, then the current target speed, before moving to Running.
 * Each Process call first checks for an emergency stop, a shutdown and a link failure, then issues
 * the next command only when none is pending; Result advances the step once the command completes.
 */
using LorreNix;
using Solvira.Device.Platform.Internal.MotionVR;
using System;
using Exception = System.Exception;
using LorreNix.GPv3Integration.Settings;
using System.Threading.Tasks;
using System.Diagnostics;
using UnityEngine;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{
    public class MotionVRPlusState_Initialization : MotionVRPlusState
    {
        public MotionVRPlusState_Initialization() { }

        /// <summary>
        /// Current step, from 0 to 3; only Result advances it.
        /// </summary>
        int _increment;
        /// <summary>
        /// Pending send; null means the next step may be issued. Result sets it back to null,
        /// possibly from the continuation's thread.
        /// </summary>
        Task<bool> _result;

        public override void Enter()
        {
            GameConsole.Log("[MotionVR+] Enter State_Initialization", Verbose: MotionVRPlus_Manager.Verbose);

            DeviceSettings.MotionVRPlusDetected();

            // Init
            _increment = 0;
            _result = null;
        }

        public override StateMachine.State Process()
        {
            if (MotionVRPlus_Manager.IsEmergencyStop())
                return new MotionVRPlusState_EmergencyStop();
            if (MotionVRPlus_Manager.IsShutdownInProgress())
                return new MotionVRPlusState_Closure();

            DynamicSurgeDevice_MotionVRPlus surgeDevice = MotionVRPlus_Manager.CurrentSurgeDevice;

            // Checked before each step, so a failed link leaves this state even while a command is
            // still pending.
            if (surgeDevice.GetSCN6().FailureHappened)
                return new MotionVRPlusState_ConnectionLost();

            if (_result == null)
            {
                switch (_increment)
                {
                    case 0:
                        _result = surgeDevice.SendSpeedToActuator(MotionVRPlus_Manager.GetInitialData().Speed);
                        break;
                    case 1:
                        _result = surgeDevice.SendSurgeToActuator(MotionVRPlus_Manager.GetInitialData().Surge);
                        break;
                    case 2:
                        _result = surgeDevice.SendSpeedToActuator(MotionVRPlus_Manager.GetDataToSend().Speed);
                        break;
                    case 3:
                        return new MotionVRPlusState_Running();
                }
                // A null task means the speed was unchanged and nothing was sent, which Result
                // treats as success and advances past.
                if (_result != null)
                    _result.ContinueWith(Result);
                else
                    Result(null);
            }

            return base.Process();
        }

        async void Result(Task<bool> res)
        {
            // On failure the step and the finished task are kept, so no further command is issued;
            // the state then waits on the emergency, shutdown and failure checks.
            if (res == null || await res)
            {
                _increment++;
                _result = null;
            }
            else
            {
                switch (_increment)
                {
                    case 0:
                        GameConsole.LogError("[MotionVR+] Communication error", "Can't set initial speed", true);
                        break;
                    case 1:
                        GameConsole.LogError("[MotionVR+] Communication error", "Can't set initial position", true);
                        break;
                    case 2:
                        GameConsole.LogError("[MotionVR+] Communication error", "Can't set final speed", true);
                        break;
                }
            }
        }

        public override void Exit()
        {
            GameConsole.Log("[MotionVR+] Exit State_Initialization", Verbose: MotionVRPlus_Manager.Verbose);
        }

        public override int GetStateID()
        {
            return (int)State.Initializing;
        }
    }
}
