/*
 * Serializable pair of surge position and speed, each kept in 0..1 by clamping on both write and
 * read. It can be built directly, copied, interpolated, or derived from the z offset between two
 * transforms divided by the device's maximum surge amplitude. Equality compares the clamped
 * values, the hash combines the same two values, and the operators handle null on either side.
 */
using UnityEngine;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal.MotionVRPlus;

namespace Solvira.Device.Platform
{
    [System.Serializable]
    public class SurgeData
    {
        /// <summary>
        /// Inspector edits write these fields without the setters; Range limits the inspector, and
        /// the getters clamp again.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float _surge;
        [SerializeField, Range(0f, 1f)] private float _speed;

        public SurgeData(float surge, float speed)
        {
            Surge = surge;
            Speed = speed;
        }

        public SurgeData(SurgeData other)
        {
            Surge = other.Surge;
            Speed = other.Speed;
        }

        public float Surge
        {
            get
            {
                return Mathf.Clamp01(this._surge);
            }
            set
            {
                this._surge = Mathf.Clamp01(value);
            }
        }

        public float Speed
        {
            get
            {
                return Mathf.Clamp01(this._speed);
            }
            set
            {
                this._speed = Mathf.Clamp01(value);
            }
        }

        public static SurgeData Lerp(SurgeData a, SurgeData b, float t)
        {
            // Inputs are already in 0..1 and Mathf.Lerp clamps t, so the result stays in range.
            return new SurgeData(Mathf.Lerp(a.Surge, b.Surge, t), Mathf.Lerp(a.Speed, b.Speed, t));
        }

        public static SurgeData FromTransforms(Transform localObject, Transform baseTransform, DynamicSurgeDevice_MotionVRPlus device, float speed = 1)
        {
            SurgeData surgeModifier = new SurgeData(0, 0);

            // For example, a z offset of 0.1 with MaxSurgeAmplitude 0.2 gives 0.5. An object
            // behind the base clamps to 0, and one beyond the maximum clamps to 1.
            surgeModifier.Surge = (localObject.position.z - baseTransform.position.z) / device.MaxSurgeAmplitude;
            surgeModifier.Speed = speed;

            Debug.Log("SurgeFromTransform : " + surgeModifier.Surge + "(" + localObject.position + " " + baseTransform.position + ")");

            return surgeModifier;
        }

        public override string ToString()
        {
            // Prints the backing fields, which the setters keep clamped.
            return "MotionVRPlusData { Surge : " + this._surge + ", Speed : " + this._speed + " }";
        }

        /// <summary>
        /// The hash follows the values that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return Surge.GetHashCode() ^ Speed.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            SurgeData motionVrPlusData = obj as SurgeData;
            // For a null or non-SurgeData obj, the lifted comparison with null is false, so Equals
            // returns false.
            return Surge == motionVrPlusData?.Surge && Speed == motionVrPlusData?.Speed;
        }

        public static bool operator ==(SurgeData data1, SurgeData data2)
        {
            // The cast to object prevents recursion into this operator when testing for null.
            if ((object)data1 == null)
            {
                return (object)data2 == null;
            }
            return data1?.Equals(data2) ?? false;
        }

        public static bool operator !=(SurgeData data1, SurgeData data2)
        {
            return !(data1 == data2);
        }
    }
}
