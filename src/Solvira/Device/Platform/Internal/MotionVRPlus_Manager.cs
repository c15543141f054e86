/*
 * Relays surge commands to a single surge device and keeps the surge values wanted by callers,
 * read from input, last sent and used for activation. Callers send positions or speeds, either as
 * raw values or as real-world units converted by the device, and these land in the wanted data
 * unless MotionVR_Manager reports an emergency stop. Each frame the keyboard or joystick surge
 * input is polled, and GetDataToSend picks the input data or the wanted data depending on
 * MotionVR_Manager's manual control mode. Device state, activation and shutdown go through
 * CurrentSurgeDevice.
 */
using UnityEngine;
using LorreNix;
using Solvira.Device.Platform.Internal.MotionVRPlus;

namespace Solvira.Device.Platform.Internal
{
    public class MotionVRPlus_Manager : PersistentSingleton<MotionVRPlus_Manager>
    {


        #region Public Properties
        /// <summary>
        /// Inspector-assigned device that every static call reaches through CurrentSurgeDevice.
        /// </summary>
        public DynamicSurgeDevice_MotionVRPlus surgeDevice;
        public Usage usage = Usage.Needed;

        [Header("Debug")]
        public bool verbose = true;

        /// <summary>
        /// Target written by the Send methods; GetDataToSend returns it when manual control is off.
        /// </summary>
        private SurgeData _wantedData;
        private SurgeData _dataFromInputs;
        /// <summary>
        /// Stays null until SetSentData is called, so GetSentData falls back to surge 0, speed 1.
        /// </summary>
        private SurgeData _sentData;
        private SurgeData _initialData;
        public static DynamicSurgeDevice_MotionVRPlus CurrentSurgeDevice
        {
            get
            {
                if (Instance == null)
                    return null;
                return Instance.surgeDevice;
            }
        }
        private bool _shutdownInProgress = false;
        #endregion
        private bool _forceStop = false;


        #region Get Set Properties
        public static bool Verbose
        {
            get
            {
                if (Instance == null)
                    return false;
                return Instance.verbose;
            }
        }
        #endregion


        /// <summary>
        /// Reads and writes the _forceStop flag, which StopMoving sets and SendSurgeData(float)
        /// clears.
        /// </summary>
        public static bool MovementCanceled
        {
            get => Instance._forceStop; internal set
            {
                Instance._forceStop = value;
            }

        }

        #region Unity Methods
        protected override void Awake()
        {
            base.Awake();
            // A duplicate instance stops here, so only the kept singleton builds its data and
            // initializes the device.
            if (DuplicatedSingleton) return;
            _dataFromInputs = new(0, 1);
            _initialData = new(0, 0.1f);
            _wantedData = new(0, 1);
            CurrentSurgeDevice.Initialize();
        }

        void Update()
        {
            // Refreshed every frame so GetDataToSend has current input when manual control is
            // enabled.
            _dataFromInputs = GetDataFromInputs();
        }
        #endregion

        #region Static

        #region Exposed Methods
        /// <summary>
        /// Returns surge 0, speed 1 when there is no instance or nothing has been sent yet.
        /// </summary>
        public static SurgeData GetSentData() => Instance ? Instance._sentData ?? new SurgeData(0f, 1f) : new SurgeData(0f, 1f);

        public static void SendRealSurgePosition(float position)
        {
            // The device converts the real-world position into the value space stored in
            // _wantedData.
            SendSurgeData(CurrentSurgeDevice.ConvertFromRealPosition(position));
        }

        public static void SendRealSurgePositionAndSpeed(float position, float speed)
        {
            SendSurgeData(new SurgeData(CurrentSurgeDevice.ConvertFromRealPosition(position), CurrentSurgeDevice.ConvertFromRealSpeed(speed)));
        }

        public static void SendRealSurgeSpeed(float speed)
        {
            SendSurgeSpeed(CurrentSurgeDevice.ConvertFromRealSpeed(speed));
        }


        public static void SendSurgeSpeed(float speed)
        {
            // During an emergency stop the request is dropped, not queued, so it has no effect
            // once the stop ends.
            if (!IsEmergencyStop())
                Instance._wantedData.Speed = speed;
        }

        public static void SendSurgeData(float surge)
        {
            if (!IsEmergencyStop())
            {
                // A new surge target cancels any earlier StopMoving request.
                Instance._forceStop = false;
                Instance._wantedData.Surge = surge;
            }
        }

        public static void SendSurgeData(SurgeData data)
        {
            // Speed is stored before surge; under an emergency stop both calls are ignored.
            SendSurgeSpeed(data.Speed);
            SendSurgeData(data.Surge);
        }

        public static void StopMoving()
        {
            Instance._forceStop = true;
        }
        /// <summary>
        /// Counts as found any state in which a device is initializing, running, stopped,
        /// disconnected mid-session or closing; Disabled, Disconnected and NotInitialized do not
        /// count.
        /// </summary>
        public static bool IsFound() => IsReady() || GetState() == State.Initialization || GetState() == State.ConnectionLost || GetState() == State.EmergencyStop || GetState() == State.Closing;

        public static bool IsReady() => GetState() == State.Running;
        #endregion

        #region Internal Methods
        internal static void Activate(SurgeData initialData)
        {
            if (Instance == null)
                return;
            GameConsole.Log("[MotionVR+] Activation", string.Empty, Verbose);
            // Stored before activation so RestartResearch can activate again with the same data.
            Instance._initialData = initialData;
            if (CurrentSurgeDevice != null)
                CurrentSurgeDevice.Activate();
        }

        internal static void RestartResearch()
        {
            GameConsole.Log("[MotionVR+] Restart research", string.Empty, Verbose);

            if (Instance)
            {
                // Activation is retried only from Disconnected or NotInitialized, so a running or
                // initializing device is left alone.
                if (GetState() == State.Disconnected || GetState() == State.NotInitialized)
                {
                    Activate(Instance._initialData);
                }
            }
        }

        internal static State GetState() => CurrentSurgeDevice?.GetState() ?? State.Disabled;

        internal static bool IsClosing()
        {
            return GetState() == State.Closing;
        }

        internal static bool IsEmergencyStop() => MotionVR_Manager.IsEmergencyStop();

        internal static bool IsShutdownInProgress() => Instance._shutdownInProgress;
        internal static bool IsInitializationInProgress() => GetState() == State.Initialization;

        public static SurgeData GetDataToSend()
        {
            SurgeData data = new(0, 1);
            if (!Instance) return data;
            // Manual control is owned by MotionVR_Manager, so one switch picks input-driven data
            // for both managers; a null source falls back to surge 0, speed 1.
            return MotionVR_Manager.ManualControlEnabled ? Instance._dataFromInputs ?? data : Instance._wantedData ?? data;
        }



        /// <summary>
        /// The min trigger is always false, so surge is 1 while KeypadDivide or joystick button 3
        /// is held and 0 otherwise; speed is always 1.
        /// </summary>
        internal static SurgeData GetDataFromInputs() => new
        (
            MotionVR_Manager.GetAxisRaw(false,  //minTrigger
           Input.GetKey(KeyCode.KeypadDivide) || Input.GetKey(KeyCode.JoystickButton3),   //maxTrigger
           0, 1, 0),
            1f
        );

        internal static SurgeData GetInitialData() => Instance?._initialData ?? new SurgeData(0f, 1f);

        /// <summary>
        /// Stored through the SurgeData copy constructor, not as the caller's reference.
        /// </summary>
        internal static void SetSentData(SurgeData data) => Instance._sentData = new(data);
        #endregion

        #endregion

        #region Events Methods
        void OnApplicationQuit()
        {
            // Set before CloseDevice so IsShutdownInProgress already reports true while the device
            // closes.
            _shutdownInProgress = true;

            if (CurrentSurgeDevice != null)
            {
                CurrentSurgeDevice.CloseDevice();
            }
        }
        #endregion
    }
}
