// Stand-in for the ForceSeatMI motion system SDK: no device; it reports the top-table positions it is sent.
using System;

namespace MotionSystems
{
    public struct FSMI_TopTablePositionLogical
    {
        public byte structSize;
        public uint mask;
        public byte state;
        public short roll;
        public short pitch;
        public short heave;
    }

    public class ForceSeatMI : IDisposable
    {
        // The last position sent by any instance (null until one is sent).
        public static FSMI_TopTablePositionLogical? LastPosition { get; private set; }

        public bool IsLoaded() => true;
        public bool BeginMotionControl() => true;
        public bool EndMotionControl() => true;
        public void Dispose() { }

        public bool SendTopTablePosLog(ref FSMI_TopTablePositionLogical position)
        {
            LastPosition = position;
            Console.Out.WriteLine($"[ForceSeatMI] top table: pitch {position.pitch} roll {position.roll} heave {position.heave}");
            return true;
        }
    }
}
