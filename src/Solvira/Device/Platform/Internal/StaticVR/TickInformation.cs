/*
 * Holds one force plate sample: four corner weights, a tick counter and a timestamp. Samples are
 * parsed from a list of hex byte strings, where fields at fixed positions are joined and read as
 * hexadecimal. The stateful constructor derives each timestamp from the tick difference to the
 * previous frame, and the caller carries that state in ref arguments between frames. The
 * arithmetic operators combine samples corner by corner while keeping the left operand's time and
 * ticks. Lerp and DateLerp blend two samples by a fraction or by a target date.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using Solvira.Device.Platform;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    [System.Serializable]
    public class TickInformation
    {
        public float frontLeft;
        public float frontRight;
        public float rearLeft;
        public float rearRight;

        /// <summary>
        /// The counter and timestamp are excluded from both Unity and Json serialization, so only
        /// the four weights round-trip.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        public int ticks;

        [NonSerialized]
        [JsonIgnore]
        public DateTime realTime;

        /// <summary>
        /// Milliseconds per counter tick, used to turn a tick difference into elapsed time.
        /// </summary>
        public static float TickToMillisecond
        {
            get
            {
                return 0.010660413f;
            }
        }

        public TickInformation()
        {
            realTime = DateTime.Now;
            ticks = 0;
            frontLeft = 0;
            frontRight = 0;
            rearLeft = 0;
            rearRight = 0;
        }

        public TickInformation(float frontLeft, float frontRight, float rearLeft, float rearRight)
        {
            // With realTime left at the DateTime minimum, GetAge on such a sample returns a very
            // large span.
            realTime = default(DateTime);
            ticks = 0;
            this.frontLeft = frontLeft;
            this.frontRight = frontRight;
            this.rearLeft = rearLeft;
            this.rearRight = rearRight;
        }

        /// <summary>
        /// Logiquement : ne sert que dans les opérateurs de TickInformation
        /// </summary>
        public TickInformation(DateTime realTime, int ticks, float frontLeft, float frontRight, float rearLeft, float rearRight)
        {
            this.realTime = realTime;
            this.ticks = ticks;
            this.frontLeft = frontLeft;
            this.frontRight = frontRight;
            this.rearLeft = rearLeft;
            this.rearRight = rearRight;
        }

        public TickInformation(TickInformation other)
        {
            this.realTime = other.realTime;
            this.ticks = other.ticks;
            this.frontLeft = other.frontLeft;
            this.frontRight = other.frontRight;
            this.rearLeft = other.rearLeft;
            this.rearRight = other.rearRight;
        }

        /// <summary>
        /// Fields sit at fixed positions: ticks in entries 3–4, rearLeft 5–7, rearRight 8–10,
        /// frontRight 11–13 and frontLeft 14–16, so the list needs at least 17 entries. For
        /// example, weight bytes "00","27","10" join to 0x2710 = 10000, which gives 1.0.
        /// </summary>
        public TickInformation(List<string> hexList)
        {
            ticks = GetValueFromInformation(hexList, 3, 2);
            realTime = DateTime.Now;
            frontLeft = (GetValueFromInformation(hexList, 14, 3)) / 10000f;
            frontRight = (GetValueFromInformation(hexList, 11, 3)) / 10000f;
            rearLeft = (GetValueFromInformation(hexList, 5, 3)) / 10000f;
            rearRight = (GetValueFromInformation(hexList, 8, 3)) / 10000f;
        }

        public TickInformation(List<string> hexList, ref int previousTick, ref DateTime previousDate)
        {
            // On the first frame previousTick is still -1. It is seeded here from the frame's own
            // ticks, and the date is seeded with now.
            if (previousTick == -1)
            {
                previousTick = GetValueFromInformation(hexList, 3, 2);
                previousDate = DateTime.Now;
            }
            ticks = GetValueFromInformation(hexList, 3, 2);
            // The modulo folds a counter that wrapped into a positive difference. For example,
            // previousTick 18700 and ticks 40 give (18761 + 40 − 18700) % 18761 = 101 ticks, about
            // 1.08 ms after previousDate. On the first frame the difference is 0, so realTime is
            // now.
            realTime = previousDate.AddMilliseconds(((18761 + ticks - previousTick) % 18761) * TickToMillisecond);
            frontLeft = (GetValueFromInformation(hexList, 14, 3)) / 10000f;
            frontRight = (GetValueFromInformation(hexList, 11, 3)) / 10000f;
            rearLeft = (GetValueFromInformation(hexList, 5, 3)) / 10000f;
            rearRight = (GetValueFromInformation(hexList, 8, 3)) / 10000f;
            previousTick = ticks;
            // previousDate becomes the arrival time of this frame, not its computed realTime, so
            // each offset is measured from when the previous frame was parsed.
            previousDate = DateTime.Now;
        }

        private int GetValueFromInformation(List<string> information, int startIndex, int count)
        {
            // GetRange throws if the list is too short, and int.Parse throws on a non-hex entry.
            // Whitespace around the joined string is accepted.
            return int.Parse(string.Join("", information.GetRange(startIndex, count).ToArray()), NumberStyles.HexNumber | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite);
        }

        public TimeSpan GetAge()
        {
            return DateTime.Now - realTime;
        }

        internal DateTime GetDate()
        {
            return realTime;
        }

        /// <summary>
        /// Sums the corners whose flags are set. For example, FrontLeft | RearLeft returns the
        /// left-side weight, and no flags returns 0.
        /// </summary>
        public float GetWeight(PlatformWeightFlag flag)
        {
            float weight = 0;

            if (CheckFlag(flag, PlatformWeightFlag.FrontLeft))
            {
                weight += frontLeft;
            }
            if (CheckFlag(flag, PlatformWeightFlag.FrontRight))
            {
                weight += frontRight;
            }
            if (CheckFlag(flag, PlatformWeightFlag.RearLeft))
            {
                weight += rearLeft;
            }
            if (CheckFlag(flag, PlatformWeightFlag.RearRight))
            {
                weight += rearRight;
            }
            return weight;
        }

        private bool CheckFlag(PlatformWeightFlag flag, PlatformWeightFlag needed)
        {
            return (flag & needed) != 0;
        }

        public static TickInformation operator +(TickInformation t, TickInformation u)
        {
            // A null operand acts as zero, but when only one side is null that operand is returned
            // itself rather than a new sample.
            if (t == null && u == null)
            {
                return new TickInformation();
            }
            if (t == null)
            {
                return u;
            }
            if (u == null)
            {
                return t;
            }

            return new TickInformation(t.realTime, t.ticks, t.frontLeft + u.frontLeft, t.frontRight + u.frontRight, t.rearLeft + u.rearLeft, t.rearRight + u.rearRight);
        }

        public static TickInformation operator -(TickInformation t, TickInformation u)
        {
            // u * -1 turns a null u into an all-zero sample, so t − null yields a new sample with
            // t's weights.
            return t + u * -1;
        }

        public static TickInformation operator *(TickInformation t, float n)
        {
            if (t == null)
            {
                return new TickInformation();
            }
            return new TickInformation(t.realTime, t.ticks, t.frontLeft * n, t.frontRight * n, t.rearLeft * n, t.rearRight * n);
        }

        public static TickInformation operator /(TickInformation t, float n)
        {
            // Dividing by zero goes through float infinity, which gives infinite or NaN weights
            // rather than an exception.
            return t * (1 / n);
        }

        public static TickInformation operator *(float n, TickInformation t)
        {
            return new TickInformation(t.realTime, t.ticks, t.frontLeft * n, t.frontRight * n, t.rearLeft * n, t.rearRight * n);
        }

        public float GetTotalWeight()
        {
            return this.frontLeft + this.frontRight + this.rearLeft + this.rearRight;
        }

        public override string ToString()
        {
            return "TickInformation{" + this.ticks + "; " + this.frontLeft + "; " + this.frontRight + "; " + this.rearLeft + "; " + this.rearRight + "}";
        }

        /// <param name="tickInformation1"></param>
        /// <param name="tickInformation2"></param>
        /// <param name="delta"></param>
        internal static TickInformation Lerp(TickInformation tickInformation1, TickInformation tickInformation2, float delta)
        {
            // Mathf.Lerp clamps delta to 0..1. The result uses the four-weight constructor, so its
            // ticks are 0 and its date is the DateTime minimum.
            return new TickInformation(UnityEngine.Mathf.Lerp(tickInformation1.frontLeft, tickInformation2.frontLeft, delta),
                                      UnityEngine.Mathf.Lerp(tickInformation1.frontRight, tickInformation2.frontRight, delta),
                                      UnityEngine.Mathf.Lerp(tickInformation1.rearLeft, tickInformation2.rearLeft, delta),
                                      UnityEngine.Mathf.Lerp(tickInformation1.rearRight, tickInformation2.rearRight, delta)
                                      );
        }

        /// <summary>
        /// Dates are compared in DateTime ticks (100 ns), not device ticks. For example, samples 10
        /// ms apart with a target 2.5 ms after the first give delta 0.25, so each weight is a
        /// quarter of the way from the first sample to the second.
        /// </summary>
        internal static TickInformation DateLerp(TickInformation tickInformation1, TickInformation tickInformation2, DateTime dateWithLatency)
        {
            DateTime dateTick1 = tickInformation1.GetDate();
            DateTime dateTick2 = tickInformation2.GetDate();

            // InverseLerp clamps, so a date outside the two ticks returns the nearest sample
            // rather than extrapolating. Equal dates give 0. Ticks are counted from the first date,
            // so the float keeps sub-millisecond precision.
            float delta = UnityEngine.Mathf.InverseLerp(0, dateTick2.Ticks - dateTick1.Ticks, dateWithLatency.Ticks - dateTick1.Ticks);

            return Lerp(tickInformation1, tickInformation2, delta);
        }
    }
}
