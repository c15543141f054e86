/*
 * On Start, activates each device manager whose flag is set and whose instance converts to true.
 * The surge manager also receives intialSurgeData as its starting data.
 */
using UnityEngine;

namespace Solvira.Device.Platform.Internal
{
    public class DevicesActivation : MonoBehaviour
    {
        public bool activateStaticVROnStart = true;

        public bool activateMotionVROnStart = true;

        public bool activateMotionVRPlusOnStart = true;

        /// <summary>
        /// Starting surge data passed to MotionVRPlus_Manager.Activate, built from the values 0 and
        /// 0.1.
        /// </summary>
        public SurgeData intialSurgeData = new SurgeData(0, 0.1f);

        void Start()
        {
            if (activateStaticVROnStart & (bool)StaticVR_Manager.Instance)
            {
                StaticVR_Manager.Activate();
            }

            if (activateMotionVROnStart & (bool)MotionVR_Manager.Instance)
            {
                MotionVR_Manager.Activate();
            }

            if (activateMotionVRPlusOnStart & (bool)MotionVRPlus_Manager.Instance)
            {
                MotionVRPlus_Manager.Activate(intialSurgeData);
            }
        }
    }
}
