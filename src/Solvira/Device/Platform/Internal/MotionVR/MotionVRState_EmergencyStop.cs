/*
 * While an emergency stop is active, each Process call reads the overriding height and, when one
 * is set, sends it to all four MotionVR actuators, lowering the speed once through the init call
 * before the first such command.
 */
using UnityEngine;
using LorreNix.GPv3Integration.Settings;

namespace Solvira.Device.Platform.Internal.MotionVR
{
    /// <summary>
    /// Emergency stop (home) state. It moves to the emergency height, if any, and reduces the displacement speed to minimum.
    /// </summary>
    public class MotionVRState_EmergencyStop : MotionVRState
    {
        public MotionVRState_EmergencyStop() { }

        /// <summary>
        /// Kept per instance, so the init call is sent once for each entry; Running creates a new
        /// instance every time it switches here.
        /// </summary>
        private bool _slowModeEnabled = false;
        public override StateMachine.State Process()
        {
            float? emergencyHeight = MotionVR_Manager.GetEmergencyOverridedHeight();
            if (emergencyHeight.HasValue)
            {
                if (!_slowModeEnabled)
                {
                    (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR)
                    .SendInitToMotionVR(0.02f);
                    _slowModeEnabled = true;
                    LorreNix.GameConsole.Log("[MotionVR] Emergency movement required, set speed to 0.02%", "", MotionVR_Manager.Verbose);
                }

                // Maps the clamped height onto 0..65535: 0.25 gives 16383.75, rounded to 16384;
                // any height above 1 sends 65535.
                int command = Mathf.RoundToInt(Mathf.Clamp01(emergencyHeight.Value) * 65535);
                (MotionVR_Manager.CurrentDynamicPlatformDevice as DynamicPlatformDevice_MotionVR)
                    .SendLogicalValuesToMotionVR(new int[] { command, command, command, command });
            }

            return base.Process();
        }

        public override int GetStateID()
        {
            return (int)State.Blocked;
        }
    }
}
