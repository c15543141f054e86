using UnityEngine;
using Solvira.Device.Platform.Internal;
using Solvira.Device.Platform.Internal.StaticVR;

namespace Solvira.Device.Platform
{
    /// <summary>
    /// This static object allow a call to StaticVR device manager and Force Plate device data
    /// </summary>
    public static class StaticVR
    {
        /// <summary>
        /// Get Center of Pressure in local plate coordinate
        /// </summary>
        /// <returns>Center of Pressure or Vector2 Zero if plates are note found</returns>
        public static Vector2 GetCoP() => StaticVR_Manager.GetCoP();

        /// <summary>
        /// Unlike GetCoP, this value is used as a real position for the centre of gravity.
        /// </summary>
        public static Vector2 GetRealCoP() => StaticVR_Manager.GetRealCoP();

        public static Vector3 GetRealCoG(float patientHeight)
        {
            Vector2 cop = GetRealCoP();

            // A pendulum model: the CoG sits 0.5527 × height from the ankle. For height 1.8 that
            // is about 0.995, and with |CoP| 0.1 the y value is about 0.990. If |CoP| exceeds that
            // length, the root is negative and Sqrt returns NaN.
            return new Vector3(cop.x, Mathf.Sqrt(Mathf.Pow(patientHeight * 0.5527f, 2) - Mathf.Pow(cop.magnitude, 2)), cop.y);
        }

        /// <summary>
        /// Get weight in Newton
        /// </summary>
        /// <returns>Weight or 0 if not found</returns>
        public static float GetWeight() => StaticVR_Manager.GetWeight();
        /// <summary>
        /// Indicate whether the right and left measurments have a weight consistentcy.
        /// </summary>
        /// <returns>Whether the right and left measurments have a weight consistentcy</returns>
        public static bool HasConsistentWeight() => !StaticVR_Manager.InconsistantWeight();
        /// <summary>
        /// Indicate whether at least one force plate is connected
        /// </summary>
        /// <returns>True if any Force plate is found</returns>
        public static bool IsFound() => StaticVR_Manager.IsFound();

        /// <summary>
        /// Indicate whether both force plates are connected and initialised
        /// </summary>
        /// <returns>True if the force plates are found and ready to be used</returns>
        public static bool IsReady() => StaticVR_Manager.IsReady();

        /// <summary>
        /// Get the envelopp of the force plate
        /// </summary>
        public static Vector2 GetSize() => StaticVR_Manager.CurrentForcePlateDevice?.GetSize() ?? Vector2.zero;
    }
}
