/*
 * Each frame, turns this object's offset from an origin transform into platform pitch, roll and
 * heave modifiers and sends them to MotionVR. When surge is enabled it also sends surge data
 * through the MotionVRPlus manager. Start supplies an origin if none is assigned, so Update always
 * has a reference to compare against. Axes that are switched off are still computed, then zeroed
 * before sending.
 */
using UnityEngine;
using Solvira.Device.Platform;
using Solvira.Device.Platform.Internal.MotionVR;
using static Solvira.Device.Platform.Internal.MotionVRPlus.DynamicSurgeDevice_MotionVRPlus;

namespace Solvira.Device.Platform.Internal.MotionVR
{
    public class TransformToMotionMovements : MonoBehaviour
    {
        public Transform origin;

        public bool followPitch = true;
        public bool followRoll = true;
        public bool followHeave = true;
        public bool followSurge = false;

        private void Start()
        {
            if (origin == null)
            {
                GameObject newOrigin = new GameObject(gameObject.name + "_Origin");
                // Passing false keeps the new object at its parent's local origin, so it shares
                // this object's parent space.
                newOrigin.transform.SetParent(transform.parent, false);
                origin = newOrigin.transform;
            }
        }

        private void Update()
        {
            LogicalModifiers logical = LogicalModifiers.FromTransfroms(transform, origin, MotionVR_Manager.CurrentDynamicPlatformDevice);

            // Zeroing rather than skipping still sends a neutral value for a disabled axis every
            // frame.
            logical.Pitch = (followPitch) ? logical.Pitch : 0;
            logical.Roll = (followRoll) ? logical.Roll : 0;
            logical.Heave = (followHeave) ? logical.Heave : 0;

            Solvira.Device.Platform.MotionVR.SendModifiers(logical);

            // Surge is not covered by the three zeroing lines above; it is only ever computed
            // here, with speed fixed at 1.
            if (followSurge)
            {
                SurgeData surge = SurgeData.FromTransforms(transform, origin, MotionVRPlus_Manager.CurrentSurgeDevice, 1);
                MotionVRPlus_Manager.SendSurgeData(surge);
            }
        }
    }
}
