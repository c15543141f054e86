/*
 * Persistent singleton that fronts the selected force plate device. Its static accessors resolve
 * the current device from the LorreNix device setting on every call. They forward state,
 * centre-of-pressure, weight and control calls to that device, and return a default when none is
 * selected. Awake initializes the device for the surviving instance only, and OnApplicationQuit
 * sets the shutdown flag before closing it. CoP readings are scaled by sensitivity, and the
 * left/right queries reach only the two-plate device type.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using Solvira.Device.Platform.Internal.Analysis;
using Solvira.Device.Platform.Internal.StaticVR;
using LorreNix;

namespace Solvira.Device.Platform.Internal
{
    public class StaticVR_Manager : PersistentSingleton<StaticVR_Manager>
    {
        /// <summary>
        /// Set only when the application quits, and read through IsShutdownInProgress.
        /// </summary>
        private bool _shutdownInProgress = false;

        #region Attributes
        /// <summary>
        /// When Needed and the setting is NONE, CurrentForcePlateDevice still returns the first
        /// list entry instead of null.
        /// </summary>
        public Usage usage = Usage.Needed;

        /// <summary>
        /// Liste des differents appareils de LorreNix
        /// </summary>
        public System.Collections.Generic.List<ForcePlateDevice_Base> forcePlateDevices = new System.Collections.Generic.List<ForcePlateDevice_Base>();

        [Header("Settings")]
        /// <summary>
        /// La durée du lissage du CoP en Mode flexible
        /// </summary>
        public float flexibleModeSmoothnessDuration = 0.25f;

        /// <summary>
        /// Le poid m,inimal pour pouvoir calculer la position du CoP
        /// </summary>
        public float minimalWeight = 2f;

        /// <summary>
        /// Facteur multiplicateur du CoP
        /// </summary>
        public float sensitivity = 1f;


        [Header("Debug")]
        /// <summary>
        /// Affichage dans la console des évènements relatifs au StaticVR
        /// </summary>
        public bool verbose = true;

        /// <summary>
        /// Returns false when no instance exists, so static log calls still work outside the
        /// singleton's lifetime.
        /// </summary>
        public static bool Verbose
        {
            get
            {
                if (Instance == null)
                {
                    return false;
                }
                return Instance.verbose;
            }
        }
        #endregion

        #region Device
        /// <summary>
        /// Code pour gerer differents appareils
        /// </summary>
        public static ForcePlateDevice_Base CurrentForcePlateDevice
        {
            // The device is looked up again on every access, so a change to the setting takes
            // effect on the next call. The enum's integer value indexes forcePlateDevices, so the
            // list order must match the enum order.
            get
            {
                if (Instance == null)
                {
                    return null;
                }
                else if (Instance.usage == Usage.Needed && LorreNix.GPv3Integration.Settings.DeviceSettings.GetForcePlateDevice() == LorreNix.GPv3Integration.Settings.ForcePlateDevice.NONE)
                {
                    return Instance.forcePlateDevices[0];
                }
                else if (LorreNix.GPv3Integration.Settings.DeviceSettings.GetForcePlateDevice() == LorreNix.GPv3Integration.Settings.ForcePlateDevice.NONE)
                {
                    return null;
                }
                return Instance.forcePlateDevices[(int)(LorreNix.GPv3Integration.Settings.DeviceSettings.GetForcePlateDevice())];
            }
        }
        #endregion

        #region Unity Methods
        protected override void Awake()
        {
            base.Awake();

            // A duplicate instance stops here, so only one instance initializes the device.
            if (DuplicatedSingleton)
            {
                return;
            }

            if (CurrentForcePlateDevice != null)
            {
                CurrentForcePlateDevice.Initialize();
            }
        }

        private void Update()
        {

        }
        #endregion

        #region Static Methodes
        public static State GetState()
        {
            // With no device selected the state is Disabled.
            return CurrentForcePlateDevice?.GetState() ?? State.Disabled;
        }

        public static Vector2 GetCoP()
        {
            // The result is not clamped. For example, a device CoP of (0.5, −0.2) with sensitivity
            // 2 gives (1, −0.4); ClampCoP is separate.
            return (CurrentForcePlateDevice?.GetCoP() ?? Vector2.zero) * Instance.sensitivity;
        }

        public static Vector2 GetRealCoP()
        {
            // Converts the sensitivity-scaled CoP, so sensitivity also affects the real-space
            // result.
            return RealCoP(GetCoP());
        }

        public static float GetWeight()
        {
            return CurrentForcePlateDevice?.GetWeight() ?? 0;
        }

        /// <summary>
        /// Est-ce que le dispositif est trouvé ?
        /// </summary>
        /// <returns></returns>
        public static bool IsFound()
        {
            // Running, or any of the four listed transitional or fault states, counts as found.
            // Any other state, including the Disabled returned with no device, does not.
            return IsReady()
                || GetState() == State.Initialization
                || GetState() == State.ConnectionLost
                || GetState() == State.EmergencyStop
                || GetState() == State.Closing;
        }

        /// <summary>
        /// Est-ce que le dispositif est prêt a fontionner ?
        /// </summary>
        /// <returns></returns>
        public static bool IsReady()
        {
            return GetState() == State.Running;
        }

        /// <summary>
        /// Est-ce que le poids est incohérent
        /// </summary>
        /// <returns></returns>
        public static bool InconsistantWeight()
        {
            // Accepts weights from −10 to 500 inclusive, in the device's units. Each GetWeight
            // call reads the device again.
            return GetWeight() < -10 || GetWeight() > 500;
        }

        public static Vector2? GetRawCoP()
        {
            // These accessors go to the two-plate device's Current rather than
            // CurrentForcePlateDevice, and return null when no such device exists.
            return ForcePlateDevice_KFORCEPlates.Current?.GetRawCoP();
        }

        public static Vector2? GetLeftCoP()
        {
            return ForcePlateDevice_KFORCEPlates.Current?.GetLeftPlatformCoP();
        }

        public static Vector2? GetRawLeftCoP()
        {
            return ForcePlateDevice_KFORCEPlates.Current?.GetLeftPlatform()?.GetRawCoP();
        }

        public static Vector2? GetRightCoP()
        {
            return ForcePlateDevice_KFORCEPlates.Current?.GetRightPlatformCoP();
        }

        public static Vector2? GetRawRightCoP()
        {
            return ForcePlateDevice_KFORCEPlates.Current?.GetRightPlatform()?.GetRawCoP();
        }

        public static float? GetLeftWeight()
        {
            // Unlike the CoP accessors, the weights cast the selected device, so they return null
            // whenever another device type is selected.
            return (CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.GetLeftPlatformWeight(PlatformWeightFlag.Total);
        }

        public static float? GetRightWeight()
        {
            return (CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.GetRightPlatformWeight(PlatformWeightFlag.Total);
        }

        internal static void Activate()
        {
            GameConsole.Log("[StaticVR] Activation", string.Empty, Verbose);
            // Relies on the State enum order: only states declared at or before Connected are
            // activated.
            if (CurrentForcePlateDevice != null && CurrentForcePlateDevice.GetState() <= State.Connected)
            {
                CurrentForcePlateDevice.Activate();
            }
        }

        internal static void RestartResearch()
        {
            GameConsole.Log("[StaticVR] Restart research", string.Empty, Verbose);
            // Restarts only from Disconnected or Uninitialized; Activate then applies its own
            // state check.
            if (GetState() == State.Disconnected || GetState() == State.Uninitialized)
            {
                Activate();
            }
        }

        internal static void Tare()
        {
            if (CurrentForcePlateDevice != null)
            {
                CurrentForcePlateDevice.Tare();
            }
        }

        internal static bool IsShutdownInProgress()
        {
            return Instance._shutdownInProgress;
        }

        internal static Vector2 ClampCoP(Vector2 unclampedCoP)
        {
            // Each axis is clamped independently; for example, (1.3, −0.4) becomes (1, −0.4).
            return new Vector2(Mathf.Clamp(unclampedCoP.x, -1f, 1f), Mathf.Clamp(unclampedCoP.y, -1f, 1f));
        }

        internal static Vector2 RealCoP(Vector2 relativeCoP)
        {
            // Converts from relative to real space using the device's own mapping. RelativeCoP is
            // the reverse, and both give zero with no device.
            return CurrentForcePlateDevice?.RealCoP(relativeCoP) ?? Vector2.zero;
        }

        internal static Vector2 RelativeCoP(Vector2 realCoP)
        {
            return CurrentForcePlateDevice?.RelativeCoP(realCoP) ?? Vector2.zero;
        }

        internal static Vector2 GetFlexibleModeCoP()
        {
            // Scaled by sensitivity like GetCoP, so both modes respond equally.
            return (CurrentForcePlateDevice?.GetFlexibleModeCoP() ?? Vector2.zero) * Instance.sensitivity;
        }

        internal static float GetFlexibleModeSmoothness()
        {
            return Instance.flexibleModeSmoothnessDuration;
        }

        internal static void SetFlexibleModeSmoothness(float value)
        {
            Instance.flexibleModeSmoothnessDuration = value;
        }

        private void OnApplicationQuit()
        {
            // Set before closing, so anything that checks IsShutdownInProgress while the device
            // closes already sees the shutdown.
            _shutdownInProgress = true;

            if (CurrentForcePlateDevice != null)
            {
                CurrentForcePlateDevice.CloseDevice();
            }
        }
        #endregion
    }
}
