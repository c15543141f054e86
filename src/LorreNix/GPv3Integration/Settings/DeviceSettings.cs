/*
 * Holds one lazily loaded device configuration. The first read of Singleton either imports the
 * settings through FileLoader, or builds defaults and saves them. It then overlays the force-plate
 * baselines from a separate tare file, or creates that file. Device choices are stored as
 * lowercase strings and turned into enums by the Devices getters, which the static getters wrap
 * with fallbacks. The baseline setters save after a change, and the Detected methods upgrade
 * device choices and save each time they run. Any static member here that reads Singleton can
 * trigger the first load.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using Solvira.Device.Platform.Internal.StaticVR;
using UnityEngine;

namespace LorreNix.GPv3Integration.Settings
{
    /// <summary>
    /// Settings to save, and load, in the player's data folder and containing device inforamtions
    /// </summary>
    [Serializable]
    public class DeviceSettings
    {
        /// < summary >
        /// Singleton. Only access public object from the unique object instance of the class.
        /// </ summary >
        [NonSerialized]
        private static DeviceSettings _singleton;

        /// < summary >
        /// Get or set the unique object instance of the class. Import settings from file, or create a new settings from setting value and from default otherwise.
        /// </ summary >
        public static DeviceSettings Singleton
        {
            get
            {
                // After a true return from ImportDeviceSettings, _singleton is dereferenced
                // directly, so a successful import has to leave it assigned. On false, defaults
                // are built and saved at once so a settings file exists for the next run.
                if (_singleton == null)
                {
                    if (FileLoader.ImportDeviceSettings(true))
                    {
                        GameConsole.Log("[DeviceSettings] Settings imported !", _singleton.ToString(), true);
                    }
                    else
                    {
                        _singleton = new DeviceSettings();
                        Debug.LogWarning("[DeviceSettings] Settings created from default !\n" + _singleton.ToString());
                        FileLoader.SaveDeviceSettings();
                    }

                    // A tare file that exists replaces the KFORCE from the main settings;
                    // otherwise one is written from the current KFORCE. Exceptions are only
                    // logged, and the instance is returned with whatever KFORCE it already had.
                    try
                    {
                        if (File.Exists(tareFilePath))
                        {
                            _singleton.KFORCE = JsonUtility.FromJson<KFORCESettings>(File.ReadAllText(tareFilePath));
                        }
                        else
                        {

                            File.WriteAllText(tareFilePath, JsonUtility.ToJson(_singleton.KFORCE));
                        }
                    }
                    catch (Exception e)
                    {

                        Debug.LogException(e);
                    }

                }
                return _singleton;
            }
            // The setter neither loads nor saves; assigning null makes the next get load again.
            set { _singleton = value; }
        }

        private static string tareFilePath = "C:/Solvira/Settings/tare.config";

        /// <summary>
        /// The fallbacks here apply only when Singleton or devices is null. Parsing of the stored
        /// strings, with its own second arguments, happens in Devices.
        /// </summary>
        public static SteeringWheelDevice GetSteeringWheelDevice() => Singleton?.devices?.GetSteeringWheelDevice() ?? SteeringWheelDevice.THRUSTMASTER_T150;
        public static ForcePlateDevice GetForcePlateDevice() => Singleton?.devices?.GetForcePlateDevice() ?? ForcePlateDevice.NONE;
        public static DynamicPlatformDevice GetDynamicPlatformDevice() => Singleton?.devices?.GetDynamicPlatformDevice() ?? DynamicPlatformDevice.NONE;

        /// <summary>
        /// Choices are lowercase enum names:
        /// ForcePlateDevice.KFORCE_PLATES.ToString().ToLowerInvariant() gives the default
        /// "kforce_plates". JsonRequired makes Json.NET reject a devices object that lacks any of
        /// the three keys.
        /// </summary>
        [Serializable]
        public class Devices
        {
            [SerializeField]
            [JsonProperty]
            [JsonRequired]
            public string steeringWheel = "thrustmaster_t150";
            [SerializeField]
            [JsonProperty]
            [JsonRequired]
            public string forcePlate = "kforce_plates";
            [SerializeField]
            [JsonProperty]
            [JsonRequired]
            public string dynamicPlatform = "motionvr";

            public SteeringWheelDevice GetSteeringWheelDevice() => EnumParser.Parse(this.steeringWheel, SteeringWheelDevice.THRUSTMASTER_T150);
            public ForcePlateDevice GetForcePlateDevice() => EnumParser.Parse(this.forcePlate, ForcePlateDevice.KFORCE_PLATES);
            public DynamicPlatformDevice GetDynamicPlatformDevice() => EnumParser.Parse(this.dynamicPlatform, DynamicPlatformDevice.MOTIONVR);

        }

        /// <summary>
        /// Left and right force-plate baselines, written to and read from the tare file with
        /// JsonUtility; a new instance has neither side null.
        /// </summary>
        [Serializable]
        public class KFORCESettings
        {
            public TickInformation leftBaseline = new TickInformation();
            public TickInformation rightBaseline = new TickInformation();
      
            public KFORCESettings()
            {
                this.leftBaseline = new TickInformation();
                this.rightBaseline = new TickInformation();
            }
        }

        [Serializable]
        public class Room
        {
            public float ceilingHeight = -1;
            public Room()
            {
            }
        }

        [Serializable]
        public class Research
        {
            public string researchImpulsionDevice = string.Empty;
            public Research()
            {
            }
        }

        public Devices devices;
        public KFORCESettings KFORCE;
        public Room room;
        public Research research;

        /// <summary>
        /// All four sections are created so a default instance has no null section.
        /// </summary>
        public DeviceSettings()
        {
            this.devices = new Devices();
            this.KFORCE = new KFORCESettings();
            this.room = new Room();
            this.research = new Research();
        }

        /// <summary>
        /// A null baseline is ignored and nothing is saved. KFORCE is recreated if null. Both the
        /// main settings and the tare file are then rewritten, so the tare overlay on the next load
        /// returns this baseline.
        /// </summary>
        public static void SetLeftBaseLine(TickInformation baseLine)
        {
            if (baseLine == null)
                return;
            if (Singleton.KFORCE == null)
                Singleton.KFORCE = new KFORCESettings();
            Singleton.KFORCE.leftBaseline = baseLine;
            FileLoader.SaveDeviceSettings();
            File.WriteAllText(tareFilePath, JsonUtility.ToJson(Singleton.KFORCE));
        }

        /// <summary>
        /// Same steps as SetLeftBaseLine for the right plate; the tare file always receives the
        /// whole KFORCE, both sides.
        /// </summary>
        public static void SetRightBaseLine(TickInformation baseLine)
        {
            if (baseLine == null)
                return;
            if (Singleton.KFORCE == null)
                Singleton.KFORCE = new KFORCESettings();
            Singleton.KFORCE.rightBaseline = baseLine;
            FileLoader.SaveDeviceSettings();
            File.WriteAllText(tareFilePath, JsonUtility.ToJson(Singleton.KFORCE));
        }


        /// <summary>
        /// Edit compatible device if no device is set
        /// </summary>
        public static void StaticVRDetected()
        {
            // Only an unset (NONE) force plate is replaced; the file is saved even when nothing
            // changed.
            if (GetForcePlateDevice() == ForcePlateDevice.NONE)
                Singleton.devices.forcePlate = ForcePlateDevice.KFORCE_PLATES.ToString().ToLowerInvariant();
            FileLoader.SaveDeviceSettings();
        }

        /// <summary>
        /// Edit compatible device if no device is set
        /// </summary>
        public static void MotionVRDetected()
        {
            // MOTIONVR replaces NONE or MOTIONSYSTEM but keeps MOTIONVRPLUS. The plates move from
            // NONE or KFORCE_PLATES to MOTIONVR_PLATES, and any other choice stays.
            if (GetDynamicPlatformDevice() == DynamicPlatformDevice.NONE || GetDynamicPlatformDevice() == DynamicPlatformDevice.MOTIONSYSTEM)
                Singleton.devices.dynamicPlatform = DynamicPlatformDevice.MOTIONVR.ToString().ToLowerInvariant();
            if (GetForcePlateDevice() == ForcePlateDevice.NONE || GetForcePlateDevice() == ForcePlateDevice.KFORCE_PLATES)
                Singleton.devices.forcePlate = ForcePlateDevice.MOTIONVR_PLATES.ToString().ToLowerInvariant();
            FileLoader.SaveDeviceSettings();
        }        
        
        /// <summary>
        /// Edit compatible device if no device is set
        /// </summary>
        public static void MotionVRPlusDetected()
        {
            // MOTIONVRPLUS replaces NONE, MOTIONSYSTEM and MOTIONVR, and a later MotionVRDetected
            // leaves it in place.
            if (GetDynamicPlatformDevice() == DynamicPlatformDevice.NONE || GetDynamicPlatformDevice() == DynamicPlatformDevice.MOTIONSYSTEM || GetDynamicPlatformDevice() == DynamicPlatformDevice.MOTIONVR)
                Singleton.devices.dynamicPlatform = DynamicPlatformDevice.MOTIONVRPLUS.ToString().ToLowerInvariant();
            if (GetForcePlateDevice() == ForcePlateDevice.NONE || GetForcePlateDevice() == ForcePlateDevice.KFORCE_PLATES)
                Singleton.devices.forcePlate = ForcePlateDevice.MOTIONVR_PLATES.ToString().ToLowerInvariant();
            FileLoader.SaveDeviceSettings();
        }     
        /// <summary>
        /// Edit compatible device if no device is set
        /// </summary>
        public static void MotionSystemDetected()
        {
            // MOTIONSYSTEM replaces NONE, MOTIONVR and MOTIONVRPLUS. Since the other two methods
            // replace MOTIONSYSTEM in turn, the later call wins, except that MotionVRDetected
            // keeps MOTIONVRPLUS.
            if (GetDynamicPlatformDevice() == DynamicPlatformDevice.NONE || GetDynamicPlatformDevice() == DynamicPlatformDevice.MOTIONVR || GetDynamicPlatformDevice() == DynamicPlatformDevice.MOTIONVRPLUS)
                Singleton.devices.dynamicPlatform = DynamicPlatformDevice.MOTIONSYSTEM.ToString().ToLowerInvariant();
            if (GetForcePlateDevice() == ForcePlateDevice.NONE || GetForcePlateDevice() == ForcePlateDevice.KFORCE_PLATES)
                Singleton.devices.forcePlate = ForcePlateDevice.MOTIONVR_PLATES.ToString().ToLowerInvariant();
            FileLoader.SaveDeviceSettings();
        }

        /// <summary>
        /// Get devices inforamtions.
        /// </summary>
        public override string ToString()
        {
            // Reads this instance's devices rather than Singleton, and prints the parsed enum
            // values, not the stored strings.
            return " - SteeringWheelDevice: " + devices.GetSteeringWheelDevice().ToString() +
                   "\n - ForcePlateDevice: " + devices.GetForcePlateDevice().ToString() +
                   "\n - DynamicPlatformDevice: " + devices.GetDynamicPlatformDevice().ToString();
        }

    }
}
