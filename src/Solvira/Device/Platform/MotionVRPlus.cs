using UnityEngine;
using Solvira.Device.Platform.Internal;

using Solvira.Device.Platform.Internal.StaticVR;

namespace Solvira.Device.Platform
{
    /// <summary>
    /// This static object allow a call to MotionVRPlus device manager and represent the active modifiers
    /// </summary>
    public static class MotionVRPlus
    {
        /// <summary>
        /// Get Surge Data handled by the MotionVRPlus
        /// </summary>
        /// <returns>Last surge data</returns>
        public static SurgeData GetData() => MotionVRPlus_Manager.GetSentData();
        /// <summary>
        /// Get Surge Data in REAL DATA and REAL ORIENTATION handled by the MotionVRPlus
        /// </summary>
        /// <returns>Last surge sent in REAL DATA and REAL ORIENTATION</returns>
        public static RealSurgeData GetRealData()
        {
            // The raw surge and speed are read once, so both conversions use the same sample.
            SurgeData data = GetData();
            // Converts using CurrentSurgeDevice without a null check, so calling this while no
            // surge device is present throws.
            return new RealSurgeData()
            {
                Surge = MotionVRPlus_Manager.CurrentSurgeDevice.ConvertToRealPosition(data.Surge),
                Speed = MotionVRPlus_Manager.CurrentSurgeDevice.ConvertToRealSpeed(data.Speed),

            };
        }

        /// <summary>
        /// Send Surge Data in the virtual system
        /// </summary>
        /// <param name="position">Surge Data given in REAL DATA ORIENTATION</param>
        public static void SendRealSurgePosition(float position) => MotionVRPlus_Manager.SendRealSurgePosition(position);
        /// <summary>
        /// Send Surge and Speed Data in the virtual system
        /// </summary>
        /// <param name="position">Surge Data given in REAL DATA ORIENTATION</param>
        public static void SendRealSurgePositionAndSpeed(float position, float speed) => MotionVRPlus_Manager.SendRealSurgePositionAndSpeed(position, speed);
        /// <summary>
        /// Send Speed Data in the virtual system
        /// </summary>
        /// <param name="speed">Surge Data given in REAL DATA ORIENTATION</param>
        public static void SendRealSurgeSpeed(float speed) => MotionVRPlus_Manager.SendRealSurgeSpeed(speed);

        /// <summary>
        /// Send Surge Data in the virtual system
        /// </summary>
        /// <param name="surge">Surge Data</param>
        public static void SendSurge(float surge) => MotionVRPlus_Manager.SendSurgeData(surge);
        /// <summary>
        /// Send Speed Data in the virtual system
        /// </summary>
        /// <param name="speed">Speed Data</param>
        public static void SendSpeed(float speed) => MotionVRPlus_Manager.SendSurgeSpeed(speed);
        /// <summary>
        /// Send Surge and Speed Data in the virtual system
        /// </summary>
        /// <param name="data">Surge Data</param>
        public static void SendData(SurgeData data) => MotionVRPlus_Manager.SendSurgeData(data);

        /// <summary>
        /// Stop surge movement, it is equivalent to SendData(SurgeData.Zero)
        /// </summary>
        public static void StopMoving() => MotionVRPlus_Manager.StopMoving();

        /// <summary>
        /// Indicate whether MotionVRPlus device is found.
        /// </summary>
        /// <returns>True if target device is found</returns>
        public static bool IsFound() => MotionVRPlus_Manager.IsFound();

        /// <summary>
        /// Indicate whether MotionVRPlus device is ready to be used.
        /// </summary>
        /// <returns>True if target device is ready</returns>
        public static bool IsReady() => MotionVRPlus_Manager.IsReady();

        /// <summary>
        /// Holds surge position and speed already converted to real units by the current surge
        /// device.
        /// </summary>
        public struct RealSurgeData
        {
            public float Surge;
            public float Speed;
        }

    }
}
