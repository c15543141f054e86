/*
 * Holds the one-byte commands sent to a KFORCE plate, and two ways to name its load cells: a flags
 * enum whose corners combine by bitwise OR, and a plain enum of the five groups.
 */
namespace Solvira.Device.Platform.Internal.StaticVR
{
    /// <summary>One-byte commands sent to a KFORCE plate.</summary>
    public enum StaticVRByteCode : byte
    {
        GET_NAME = 0x4E,
        START_DATAFLOW = 0x53,
        STOP_DATAFLOW = 0x54,
        SET_FREQUENCY_75HZ = 0x46,
        START_SOLVIRA_PROTOCOL = 0x50
    }

    [System.Flags]
    public enum PlatformWeightFlag
    {
        FrontLeft = 1, FrontRight = 2, RearLeft = 4, RearRight = 8,
        Front = FrontLeft | FrontRight, Rear = RearLeft | RearRight,
        Left = FrontLeft | RearLeft, Right = FrontRight | RearRight,
        /// <summary>
        /// Total is 15, all four corner bits set.
        /// </summary>
        Total = Front | Rear
    }

    public enum WeightFlag { Front, Rear, Left, Right, Total }
}
