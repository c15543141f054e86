/*
 * Holds a platform pose as pitch, roll and heave, each kept within -1..+1 by clamping on both set
 * and get. It can build a pose from a transform's tilt and height relative to a base transform,
 * scaled by the device's maximum amplitudes, and can blend two poses.
 */
using System;
using System.IO.Ports;
using UnityEngine;
using Solvira.Device.Platform.Internal.MotionVR;
using LorreNix;
using LorreNix.GPv3Integration.Settings;

namespace Solvira.Device.Platform {
    [Serializable]
    public class LogicalModifiers {
        /// <summary>
        /// Serialized fields can be changed without the setters, which is why the getters clamp
        /// again.
        /// </summary>
        [SerializeField, Range(-1.0f, +1.0f)] private float _pitch;
        [SerializeField, Range(-1.0f, +1.0f)] private float _roll;
        [SerializeField, Range(-1.0f, +1.0f)] private float _heave;

        public LogicalModifiers(Single pitch, Single roll, Single heave) {
            Pitch = pitch;
            Roll = roll;
            Heave = heave;
        }

        public LogicalModifiers(LogicalModifiers other) {
            Pitch = other.Pitch;
            Roll = other.Roll;
            Heave = other.Heave;
        }

        public Single Pitch {
            get { return Mathf.Clamp(_pitch, -1.0f, +1.0f); }
            set { _pitch = Mathf.Clamp(value, -1.0f, +1.0f); }
        }

        public Single Roll {
            get { return Mathf.Clamp(_roll, -1.0f, +1.0f); }
            set { _roll = Mathf.Clamp(value, -1.0f, +1.0f); }
        }

        public Single Heave {
            get { return Mathf.Clamp(_heave, -1.0f, +1.0f); }
            set { _heave = Mathf.Clamp(value, -1.0f, +1.0f); }
        }

        /// <summary>
        /// Both vectors are projected onto the plane normal to the axis before the unsigned angle
        /// is measured; parallel or zero projections give 0.
        /// </summary>
        private static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis) {
            Vector3 unsigned1 = ProjectPointOnPlane(Vector3.zero, axis, from);
            Vector3 unsigned2 = ProjectPointOnPlane(Vector3.zero, axis, to);
            Vector3 cross = Vector3.Cross(unsigned1, unsigned2);
            if (cross == Vector3.zero)
                return 0;

            float angle = Vector3.Angle(unsigned1, unsigned2);
            // The angle is positive when the cross product points within 90 degrees of the axis,
            // and negative otherwise.
            return Vector3.Angle(cross, axis) <= 90f ? angle : -angle;
        }

        /// <summary>
        /// Subtracts the point's component along the normalized plane normal.
        /// </summary>
        private static Vector3 ProjectPointOnPlane(Vector3 plane_origin, Vector3 plane_normal, Vector3 point) {
            Vector3 normalized = plane_normal.normalized;
            Vector3 offset = point - plane_origin;
            return point - Vector3.Dot(offset, normalized) * normalized;
        }

        /// <summary>
        /// Mathf.Lerp clamps t to 0..1, and the setters clamp each result.
        /// </summary>
        public static LogicalModifiers Lerp(LogicalModifiers a, LogicalModifiers b, float t) {
            return new LogicalModifiers(
                Mathf.Lerp(a.Pitch, b.Pitch, t),
                Mathf.Lerp(a.Roll, b.Roll, t),
                Mathf.Lerp(a.Heave, b.Heave, t));
        }

        /// <summary>
        /// Both vector methods read the fields directly, so the values are not clamped again.
        /// </summary>
        public Vector2 ToVector2() {
            return new Vector2(_pitch, _roll);
        }

        public Vector3 ToVector3() {
            return new Vector3(_pitch, _roll, _heave);
        }

        public static LogicalModifiers FromTransfroms(Transform localObject, Transform baseTransform, DynamicPlatformDevice_Base device) {
            LogicalModifiers logicalModifiers = new LogicalModifiers(0f, 0f, 0f);

            var localObjectForward = new Vector3(localObject.forward.x, 0, localObject.forward.z).normalized;
            var localObjectRight = new Vector3(localObject.right.x, 0, localObject.right.z).normalized;

            // The angle in degrees between the object's forward and its horizontal projection,
            // taken about its right axis, is negated and divided by half the maximum pitch
            // amplitude; for example, a 20 amplitude and a 5 degree tilt give magnitude 0.5. Roll
            // works the same way about the forward axis.
            logicalModifiers.Pitch = -SignedAngle(localObject.forward, localObjectForward, localObject.right) / (device.MaxPitchAmplitude / 2);
            logicalModifiers.Roll = SignedAngle(localObject.right, localObjectRight, localObject.forward) / (device.MaxRollAmplitude / 2);
            // Example: a maximum heave of 0.2 and a height 0.05 above the base give 0.05 / 0.1 =
            // 0.5; anything beyond the range is clamped to ±1.
            logicalModifiers.Heave = (localObject.position.y - baseTransform.position.y) / (device.MaxHeaveAmplitude / 2);

            return logicalModifiers;
        }

        public override string ToString() {
            return "MotionVR_LogicalModifiers { Pitch : " + _pitch + ", Roll : " + _roll + ", Heave : " + _heave  + " }";
        }
    }
}
