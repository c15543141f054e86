/*
 * Holds the enums for settings: measurement units, language, date format and unit system, and the
 * device choices for force plates, dynamic platforms and steering wheels.
 */
namespace LorreNix.GPv3Integration.Settings
{
    public enum Units
    {
        Length_mm, Length_cm, Length_m, Length_km,
        Time_ms, Time_s, Time_m, Time_h, Time_day,
        Speed_ms, Speed_kmh, Speed_angular,
        Mass_g, Mass_kg,
        Angle, Frequency, Percentage, Logmar, Decimal, Custom
    }

    public enum Language { EN, FR }

    /// <summary>
    /// Each name gives the order of day, month and year.
    /// </summary>
    public enum DateFormat { DMY, MDY, YMD }

    public enum UnitSystem { METRIC, IMPERIAL }

    // The device enums index the managers' device lists (StaticVR_Manager.forcePlateDevices,
    // MotionVR_Manager.dynamicPlatformDevices).
    public enum ForcePlateDevice { NONE, KFORCE_PLATES, MOTIONVR_PLATES }

    public enum DynamicPlatformDevice { NONE, MOTIONVR, MOTIONVRPLUS, MOTIONSYSTEM }

    public enum SteeringWheelDevice { THRUSTMASTER_T150 }
}
