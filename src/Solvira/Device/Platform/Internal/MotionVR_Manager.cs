/*
 * Selects the active dynamic platform device from the device settings and drives it with logical
 * modifiers in one of three modes. In flexible mode the target comes from StaticVR_Manager's
 * centre of pressure, in manual control it comes from keyboard or joystick axes, and otherwise
 * callers push targets through SendModifiers. Flexible mode and manual control are continuous:
 * Update recomputes and sends a target every frame. Per-axis factors held on the device scale
 * every target. An emergency stop, reported by the device or latched by SetEmergencyStop, makes
 * every send repeat the last sent modifier; MotionVRPlus_Manager reads this stop state and the
 * manual control switch too.
 */
using System.Collections.Generic;
using UnityEngine;
using LorreNix;
using GPv3Integration = LorreNix.GPv3Integration;
using Solvira.Device.Platform.Internal.MotionVR;

namespace Solvira.Device.Platform.Internal
{
    public class MotionVR_Manager : PersistentSingleton<MotionVR_Manager>
    {
        #region Protected Properties
        /// <summary>
        /// Target after factors for the current frame or call; used when neither continuous mode is
        /// on.
        /// </summary>
        protected LogicalModifiers _wantedModifier;
        /// <summary>
        /// Last modifier recorded through SetSentLogicalModifiers; repeated while an emergency stop
        /// is active.
        /// </summary>
        protected LogicalModifiers _sentModifier;
        protected LogicalModifiers _logicalModifiersFromInputs;

        protected bool _flexibleModeEnabled = false;
        protected bool _manualControlEnabled = false;
        #endregion

        #region Public Properties
        public Usage usage = Usage.Needed;
        public List<DynamicPlatformDevice_Base> dynamicPlatformDevices = new();
        public bool allowManualControl = true;

        [Header("Debug")]
        public bool verbose = true;
        #endregion

        private bool _shutdownInProgress = false;
        private bool _isEmergencyStopEnabled = false;
        /// <summary>
        /// Height override for an emergency; set by ForceHeightInEmergency and cleared by
        /// SetEmergencyStop.
        /// </summary>
        private float? _emergencyOverrideHeight = null;

        #region Get Set Properties
        public static bool FlexibleModeEnabled
        {
            get => Instance ? Instance._flexibleModeEnabled : false;
            set 
            { 
                Instance._flexibleModeEnabled = value;
                // Flexible mode and manual control exclude each other, so turning one on turns the
                // other off.
                if (value)
                {
                    Instance._manualControlEnabled = false;
                }
            }
        }

        public static bool ManualControlEnabled
        {
            get => Instance ? Instance._manualControlEnabled : false;
            set
            {
                // When allowManualControl is false, any assignment, even true, leaves manual
                // control off.
                if (!Instance.allowManualControl)
                {
                    Instance._manualControlEnabled = false;
                    return;
                }
                Instance._manualControlEnabled = value;
                if (value)
                {
                    Instance._flexibleModeEnabled = false;
                }
            }
        }
        public static bool Verbose
        {
            get
            {
                if (Instance == null)
                    return false;
                return Instance.verbose;
            }
        }

        public static float FactorGlobal
        {
            // Factors live on the current device, so switching devices changes the values read
            // here; with no device each getter returns 0.
            get => CurrentDynamicPlatformDevice?._factorGlobal ?? 0.0f;

            set
            {
                if (CurrentDynamicPlatformDevice != null)
                {
                    // Setting the global factor overwrites all six axis factors, so earlier
                    // per-axis settings are lost.
                    CurrentDynamicPlatformDevice._factorGlobal = value;
                    
                    // Also update individual axis factors for consistency
                    CurrentDynamicPlatformDevice._factorFront = value;
                    CurrentDynamicPlatformDevice._factorRear = value;
                    CurrentDynamicPlatformDevice._factorLeft = value;
                    CurrentDynamicPlatformDevice._factorRight = value;
                    CurrentDynamicPlatformDevice._factorBottom = value;
                    CurrentDynamicPlatformDevice._factorTop = value;
                }
            }
        }
        public static float FactorFront
        {
            get => CurrentDynamicPlatformDevice?._factorFront ?? 0.0f;
            set { if (CurrentDynamicPlatformDevice != null) CurrentDynamicPlatformDevice._factorFront = value; }
        }
        public static float FactorRear
        {
            get => CurrentDynamicPlatformDevice?._factorRear ?? 0.0f;
            set { if (CurrentDynamicPlatformDevice != null) CurrentDynamicPlatformDevice._factorRear = value; }
        }
        public static float FactorLeft
        {
            get => CurrentDynamicPlatformDevice?._factorLeft ?? 0.0f;
            set { if (CurrentDynamicPlatformDevice != null) CurrentDynamicPlatformDevice._factorLeft = value; }
        }
        public static float FactorRight
        {
            get => CurrentDynamicPlatformDevice?._factorRight ?? 0.0f;
            set { if (CurrentDynamicPlatformDevice != null) CurrentDynamicPlatformDevice._factorRight = value; }
        }
        public static float FactorTop
        {
            // Only the value read is capped at 1; the setter stores anything, so a stored 1.5
            // reads back as 1.
            get => Mathf.Min(CurrentDynamicPlatformDevice?._factorTop ?? 0.0f, 1.0f);
            set { if (CurrentDynamicPlatformDevice != null) CurrentDynamicPlatformDevice._factorTop = value; }
        }
        public static float FactorBottom
        {
            get => Mathf.Min(CurrentDynamicPlatformDevice?._factorBottom ?? 0.0f, 1.0f);
            set { if (CurrentDynamicPlatformDevice != null) CurrentDynamicPlatformDevice._factorBottom = value; }
        }

        public static DynamicPlatformDevice_Base CurrentDynamicPlatformDevice
        {
            get
            {
                if (Instance == null)
                    return null;

                // In Needed usage a NONE setting falls back to the first list entry with a
                // warning; otherwise NONE means no device and null is returned.
                if (Instance.usage == Usage.Needed)
                {
                    if (LorreNix.GPv3Integration.Settings.DeviceSettings.GetDynamicPlatformDevice() == LorreNix.GPv3Integration.Settings.DynamicPlatformDevice.NONE)
                    {
                        Debug.LogWarning("DynamicPlatformDevice.NONE detected");
                        return Instance.dynamicPlatformDevices[0];
                    }
                    // The enum value is used as the list index, so dynamicPlatformDevices must be
                    // ordered to match the enum values.
                    return Instance.dynamicPlatformDevices[(int)LorreNix.GPv3Integration.Settings.DeviceSettings.GetDynamicPlatformDevice()];
                }

                if (LorreNix.GPv3Integration.Settings.DeviceSettings.GetDynamicPlatformDevice() == LorreNix.GPv3Integration.Settings.DynamicPlatformDevice.NONE)
                    return null;

                return Instance.dynamicPlatformDevices[(int)LorreNix.GPv3Integration.Settings.DeviceSettings.GetDynamicPlatformDevice()];
            }
        }
        #endregion

        #region Unity Methods
        protected override void Awake()
        {
            base.Awake();
            // A duplicate instance stops here, so only the kept singleton initializes the device.
            if (DuplicatedSingleton) return;
            _logicalModifiersFromInputs = new(0, 0, 0);
            if (CurrentDynamicPlatformDevice != null)
                CurrentDynamicPlatformDevice.Initialize();
        }

        void Update()
        {
            // Inputs are polled even when there is no device, so manual input is current once a
            // device appears.
            _logicalModifiersFromInputs = GetModifiersFromInputs();
            // Without a device nothing is sent, so the mode logic below always has a device.
            if (CurrentDynamicPlatformDevice)
                CurrentDynamicPlatformDevice.Update();
            else
                return;

            if (FlexibleModeEnabled)
            {
                // Both continuous modes drive the device checked above.
                Instance._wantedModifier = CurrentDynamicPlatformDevice.ApplyFactors(GetModifiersFromStaticVR());
                // GetLogicalModifierToSend recomputes the same source, and during an emergency
                // stop returns _sentModifier instead of the target just stored.
                LogicalModifiers toSend = GetLogicalModifierToSend();
                CurrentDynamicPlatformDevice.Send(toSend);
            }
            else if (ManualControlEnabled)
            {
                Instance._wantedModifier = CurrentDynamicPlatformDevice.ApplyFactors(_logicalModifiersFromInputs);
                LogicalModifiers toSend = GetLogicalModifierToSend();
                CurrentDynamicPlatformDevice.Send(toSend);
            }

        }
        #endregion

        #region Static

        #region Exposed Methods
        public static LogicalModifiers GetSentModifiers() => Instance && Instance._sentModifier != null ? Instance._sentModifier : new(0, 0, 0);

        public static void SendModifiers(LogicalModifiers wantedModifier)
        {
            // Ignored while a continuous mode is active, so frame-by-frame targets are not mixed
            // with pushed ones.
            if (FlexibleModeEnabled || ManualControlEnabled || wantedModifier == null || CurrentDynamicPlatformDevice == null)
                return;

            Instance._wantedModifier = CurrentDynamicPlatformDevice.ApplyFactors(wantedModifier);
            LogicalModifiers toSend = GetLogicalModifierToSend();
            CurrentDynamicPlatformDevice.Send(toSend);
        }

        /// <summary>
        /// Skips the factors and all mode and null checks, storing the modifier exactly as given.
        /// </summary>
        public static void SendRawModifiers(LogicalModifiers wantedModifier)
        {
            Instance._wantedModifier = wantedModifier;
            LogicalModifiers toSend = GetLogicalModifierToSend();
            CurrentDynamicPlatformDevice.Send(toSend);
        }

        public static bool IsFound() => IsReady() || GetState() == State.Initialization || GetState() == State.ConnectionLost || GetState() == State.EmergencyStop || GetState() == State.Closing;

        public static bool IsReady() => GetState() == State.Running;


        #endregion

        #region Internal Methods
        internal static void Activate()
        {
            GameConsole.Log("[MotionVR] Activation", string.Empty, Verbose);
            // Relies on State ordering: only states up to Disconnected trigger activation, so an
            // active device is not restarted.
            if (CurrentDynamicPlatformDevice != null && CurrentDynamicPlatformDevice.GetState() <= State.Disconnected)
            {
                CurrentDynamicPlatformDevice.Activate();
            }
        }

        internal static void RestartResearch()
        {
            GameConsole.Log("[MotionVR] Restart research", string.Empty, Verbose);

            if (GetState() == State.Disconnected || GetState() == State.NotInitialized)
            {
                Activate();
            }
        }

        internal static State GetState() => CurrentDynamicPlatformDevice?.GetState() ?? State.Disabled;

        internal static void SetFactorPreset(float percentage)
        {
            if (CurrentDynamicPlatformDevice != null)
                CurrentDynamicPlatformDevice.SetFactorPreset(percentage);
        }

        internal static bool IsPresetCoroutineRunning() => CurrentDynamicPlatformDevice?.IsPresetCoroutineRunning() ?? false;
        /// <summary>
        /// Latches the stop independently of device state and drops any forced height from an
        /// earlier emergency.
        /// </summary>
        internal static void SetEmergencyStop()
        {
            GameConsole.Log("[MotionVR] Emergency stop", string.Empty, Verbose);
            Instance._emergencyOverrideHeight = null;
            Instance._isEmergencyStopEnabled = true;
        }

        internal static bool IsClosing()
        {
            return GetState() == State.Closing;
        }

        /// <summary>
        /// True if the device reports EmergencyStop or the latched flag is set.
        /// </summary>
        internal static bool IsEmergencyStop() => GetState() == State.EmergencyStop || Instance._isEmergencyStopEnabled;
        
        internal static bool IsShutdownInProgress() => Instance._shutdownInProgress;
        internal static bool IsInitializationInProgress() => GetState() == State.Initialization;

        internal static LogicalModifiers GetLogicalModifierToSend()
        {
            if (!Instance)
                return new(0, 0, 0);

            // Returns the last sent modifier, which may be null if nothing has been recorded yet.
            if (IsEmergencyStop())
                return Instance._sentModifier;

            // Manual control is checked first, then flexible mode; with neither, the stored target
            // or a zero modifier is used.
            return ManualControlEnabled ? CurrentDynamicPlatformDevice.ApplyFactors(Instance._logicalModifiersFromInputs) :
                   FlexibleModeEnabled ? CurrentDynamicPlatformDevice.ApplyFactors(GetModifiersFromStaticVR()) :
                                         Instance._wantedModifier ?? new(0, 0, 0);
        }

        /// <summary>
        /// Vertical and horizontal axes fill the first two components; the third is -1 with
        /// KeypadMinus or button 4, +1 with KeypadPlus or button 5, otherwise 0.
        /// </summary>
        internal static LogicalModifiers GetModifiersFromInputs() => new
        (
            Input.GetAxisRaw("Vertical"),
            Input.GetAxisRaw("Horizontal"),
            GetAxisRaw(
                Input.GetKey(KeyCode.KeypadMinus) || Input.GetKey(KeyCode.JoystickButton4),   //minTrigger
                Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.JoystickButton5),   //maxTrigger
                -1f, 1f, 0f)
        );

        internal static float GetAxisRaw(bool minTrigger, bool maxTrigger, float min, float max, float defaultValue)
        {
            // The min trigger wins when both are held: with min -1 and max 1, pressing both
            // returns -1.
            if (minTrigger)
                return min;
            if (maxTrigger)
                return max;
            return defaultValue;
        }

        internal static LogicalModifiers GetModifiersFromStaticVR()
        {
            var cop = StaticVR_Manager.ClampCoP(StaticVR_Manager.GetFlexibleModeCoP());

            // The CoP's y and x fill the same first two slots as the Vertical and Horizontal axes
            // in GetModifiersFromInputs; the third component stays 0.
            return new LogicalModifiers(cop.y, cop.x, 0f);
        }

        /// <summary>
        /// Stored as a copy through the LogicalModifiers copy constructor.
        /// </summary>
        internal static void SetSentLogicalModifiers(LogicalModifiers logicalModifiers) => Instance._sentModifier = new(logicalModifiers);

        internal static float GetMaximalHeaveFactor()
        {
            // The MOTIONSYSTEM device or a ceiling below 1.8 m returns the full factor of 1
            // without a ceiling check.
            if (GPv3Integration.Settings.DeviceSettings.GetDynamicPlatformDevice() == GPv3Integration.Settings.DynamicPlatformDevice.MOTIONSYSTEM ||
                GPv3Integration.Settings.DeviceSettings.Singleton.room.ceilingHeight < 1.8f)
                return 1.0f;

            float heaveDistanceFrom0to100Per = 0.20f + 0.05f + (CurrentDynamicPlatformDevice?.MaxHeaveAmplitude ?? 0f);
            float patientHeight = 1.8f;
            Debug.LogWarning("Patient height is not defined and set to 1m80 by default. Please get it from the GPv3 inputs.");

            // Gives how far the head would rise above the allowed height at full heave; zero or
            // less means no limit.
            float minimalLevelHeight = heaveDistanceFrom0to100Per + patientHeight - (GPv3Integration.Settings.DeviceSettings.Singleton.room.ceilingHeight - 0.05f); // 50mm security margin

            // InverseLerp clamps to 0..1 over half the heave amplitude. With amplitude 0.1 and
            // ceiling 2.0: 0.35 + 1.8 - 1.95 = 0.2, above 0.05, so the result is 0. With ceiling
            // 2.3 the value is -0.1, so the result is 1.
            float result = 1.0f - Mathf.InverseLerp(0, (CurrentDynamicPlatformDevice?.MaxHeaveAmplitude ?? 0f) / 2f, minimalLevelHeight);

            if (minimalLevelHeight > 0.0f)
                Debug.Log($"Low ceiling height detected : {GPv3Integration.Settings.DeviceSettings.Singleton.room.ceilingHeight}. Max factor set to {result}");

            return result;
        }

        internal static void ForceHeightInEmergency(float heightValue)
        {
            if (Instance != null)
            {
                // Without an instance the height is dropped silently.
                Instance._emergencyOverrideHeight = heightValue;
            }
        }

        internal static float? GetEmergencyOverridedHeight()
        {
            return Instance?._emergencyOverrideHeight;
        }

        /// <summary>
        /// With no current device the modifiers come back unscaled.
        /// </summary>
        internal static LogicalModifiers ApplyFactors(LogicalModifiers modifiers)
            => CurrentDynamicPlatformDevice?.ApplyFactors(modifiers) ?? modifiers;

        #endregion

        #endregion

        #region Events Methods
        void OnApplicationQuit()
        {
            // Set before CloseDevice so IsShutdownInProgress already reports true while the device
            // closes.
            _shutdownInProgress = true;

            if (CurrentDynamicPlatformDevice != null)
            {
                CurrentDynamicPlatformDevice.CloseDevice();
            }
        }
        #endregion
    }
}
