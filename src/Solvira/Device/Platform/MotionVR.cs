using UnityEngine;
using Solvira.Device.Platform.Internal;

using Solvira.Device.Platform.Internal.StaticVR;

namespace Solvira.Device.Platform
{
    /// <summary>
    /// This static object allow a call to MotionVR device manager and represent the active modifiers
    /// </summary>
    public static class MotionVR
    {
        /// <summary>
        /// Get logical modifiers sent to the MotionVR
        /// </summary>
        public static LogicalModifiers GetModifiers() => MotionVR_Manager.GetSentModifiers();

        /// <summary>
        /// Send Logical Modifiers through the MotionVR manager
        /// </summary>
        /// <param name="modifiers">Logical Modifiers to send</param>
        public static void SendModifiers(LogicalModifiers modifiers) => MotionVR_Manager.SendModifiers(modifiers);

        /// <summary>
        /// Send Raw Modifiers, without any post processing, through the MotionVR manager
        /// </summary>
        /// <param name="rawModifiers">Raw Modifiers to send</param>
        public static void SendRawModifiers(LogicalModifiers rawModifiers) => MotionVR_Manager.SendRawModifiers(rawModifiers);

        /// <summary>
        /// Indicate whether MotionVR device is found.
        /// </summary>
        /// <returns>True if target device is found</returns>
        public static bool IsFound() => MotionVR_Manager.IsFound();

        /// <summary>
        /// Indicate whether MotionVR device is ready to be used.
        /// </summary>
        /// <returns>True if target device is ready</returns>
        public static bool IsReady() => MotionVR_Manager.IsReady();
    }
}
