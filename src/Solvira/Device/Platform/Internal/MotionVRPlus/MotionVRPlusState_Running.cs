/*
 * Streams motion settings to the SCN6 device while watching for exit conditions. Each Process call
 * checks emergency stop, then shutdown, then device failure, and switches to EmergencyStop,
 * Closure or ConnectionLost for the first one that holds. Otherwise, when no send is pending, it
 * builds the current SurgeData, which is null if movement is canceled. It sends only when that
 * value differs from the last successful one, and a continuation clears the pending task and
 * records the value on success.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Newtonsoft.Json;
using LorreNix;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{
    public class MotionVRPlusState_Running : MotionVRPlusState
    {
        /// <summary>
        /// Holds the send in flight. Only a successful send clears it, so after a failure it stays
        /// non-null and this state starts no new send.
        /// </summary>
        private Task<bool> _result;
        private SurgeData _lastSentSurge;

        public MotionVRPlusState_Running() : base()
        {
        }

        public override void Enter()
        {
            GameConsole.Log("[MotionVR+] Enter State_Running", "", MotionVRPlus_Manager.Verbose);
            _result = null;
        }

        public override StateMachine.State Process()
        {
            if (MotionVRPlus_Manager.IsEmergencyStop())
                return new MotionVRPlusState_EmergencyStop();
            if (MotionVRPlus_Manager.IsShutdownInProgress())
                return new MotionVRPlusState_Closure();
            if (MotionVRPlus_Manager.CurrentSurgeDevice.GetSCN6().FailureHappened)
                return new MotionVRPlusState_ConnectionLost();

            if (_result == null)
            {
                SurgeData surge = MotionVRPlus_Manager.MovementCanceled ? null : new SurgeData(MotionVRPlus_Manager.GetDataToSend());
                // SurgeData's != compares values, so only a changed value (or a cancel) is sent.
                if (surge != _lastSentSurge)
                {
                    _result = MotionVRPlus_Manager.CurrentSurgeDevice.SendCurrentSettings();
                    _result.ContinueWith(async res =>
                    {
                        bool sent = await res;
                        if (sent)
                        {
                            _result = null;
                            // The value is recorded only after the device accepted it, so a failed
                            // send does not count as sent.
                            _lastSentSurge = surge;
                        }
                        else
                            GameConsole.LogError("[MotionVR+] Communication Error", "Can't send position");
                    });
                }
            }

            return base.Process();
        }

        public override void Exit()
        {
            GameConsole.Log("[MotionVR+] Exit State_Running", "", MotionVRPlus_Manager.Verbose);
        }

        public override int GetStateID()
        {
            return (int)State.Running;
        }
    }
}
