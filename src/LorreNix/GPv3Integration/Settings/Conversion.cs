/*
 * Converts values between metric and the unit system chosen in CommonSettings, and formats dates
 * by the chosen date format. Every method reads CommonSettings on each call, so a changed setting
 * applies at once. ConvertToCurrentUnitSystem and ConvertFromCurrentUnitSystem are inverses per
 * unit, and both return the value unchanged when the system is metric or the unit has no imperial
 * counterpart. Lengths go through the private meter/foot helpers, and the string formatter splits
 * imperial lengths into whole feet plus inches.
 */
using System;
using UnityEngine;

namespace LorreNix.GPv3Integration.Settings
{
    public class Conversion
    {
        /// <summary>
        /// Feet per meter; inchConversion is inches per meter.
        /// </summary>
        public static float footConversion = 3.28084f;
        public static float inchConversion = 39.3701f;
        
        #region LinearConversion
        public static float ConvertToCurrentUnitSystem(float value, Units unit)
        {
            // Any unit system other than METRIC is treated as imperial.
            if (CommonSettings.GetUnitSystem() != UnitSystem.METRIC)
            {
                switch (unit)
                {
                    case Units.Length_mm:
                        // Example: 250 cm becomes 2.5 m, then 2.5 × 3.28084 ≈ 8.2021 ft; mm, cm
                        // and m all end up in feet.
                        return DistanceConvertion_FromMetric(value / 1000); //In meter
                    case Units.Length_cm:
                        return DistanceConvertion_FromMetric(value / 100); //In meter
                    case Units.Length_m:
                        return DistanceConvertion_FromMetric(value); //In meter
                    case Units.Length_km:
                        // Kilometers become miles and km/h becomes mph by dividing by 1.60934 km
                        // per mile; m/s becomes ft/s.
                        return value / 1.60934f;
                    case Units.Speed_ms:
                        return value * footConversion;
                    case Units.Speed_kmh:
                        return value / 1.60934f;
                    // Grams become ounces and kilograms become pounds.
                    case Units.Mass_g:
                        return value * 0.035274f;
                    case Units.Mass_kg:
                        return value * 2.20462f;
                    // Time, angle, frequency and the other units pass through unchanged.
                    default:
                        return value;
                }
            }
            else
                return value;
        }

        public static float ConvertFromCurrentUnitSystem(float value, Units unit)
        {
            if (CommonSettings.GetUnitSystem() != UnitSystem.METRIC)
            {
                switch (unit)
                {
                    // Inverse of the forward conversion: 8.2021 ft / 3.28084 = 2.5 m, × 100 = 250
                    // cm.
                    case Units.Length_mm:
                        return DistanceConvertion_FromImperial(value) * 1000; //Back to mm
                    case Units.Length_cm:
                        return DistanceConvertion_FromImperial(value) * 100; //Back to cm
                    case Units.Length_m:
                        return DistanceConvertion_FromImperial(value);
                    case Units.Length_km:
                        return value * 1.60934f;
                    case Units.Speed_ms:
                        return value / footConversion;
                    case Units.Speed_kmh:
                        return value * 1.60934f;
                    case Units.Mass_g:
                        return value / 0.035274f;
                    case Units.Mass_kg:
                        return value / 2.20462f;
                    default:
                        return value;
                }
            }
            else
                return value;
        }

        public static string ConvertToCurrentUnitSystemToString(float value, Units unit, int decimalCount, string customUnitSuffix = "")
        {
            // Formatted before any conversion, so it serves only the metric and unit-free
            // branches; imperial branches format their own converted value with the same decimal
            // count.
            string cachedValue = value.ToString($"F{decimalCount}");
            bool isMetric = CommonSettings.GetUnitSystem() == UnitSystem.METRIC;

            switch (unit)
            {
                case Units.Length_mm:
                    // Imperial lengths below km are scaled to meters and shown as feet plus inches
                    // by DistanceConvertionToString.
                    return isMetric ? $"{cachedValue} mm" : DistanceConvertionToString(value / 1000, decimalCount); //In meter
                case Units.Length_cm:
                    return isMetric ? $"{cachedValue} cm" : DistanceConvertionToString(value / 100, decimalCount); //In meter
                case Units.Length_m:
                    return isMetric ? $"{cachedValue} m" : DistanceConvertionToString(value, decimalCount); //In meter
                case Units.Length_km:
                    return isMetric ? $"{cachedValue} km" : $"{(value / 1.60934f).ToString($"F{decimalCount}")} miles";
                case Units.Time_ms:
                    // Time units are never converted, whatever the unit system.
                    return $"{cachedValue} ms";
                case Units.Time_s:
                    return $"{cachedValue} s";
                case Units.Time_m:
                    return $"{cachedValue} min";
                case Units.Time_h:
                    return $"{cachedValue} h";
                case Units.Time_day:
                    return $"{cachedValue} days";
                case Units.Speed_ms:
                    return isMetric ? $"{cachedValue} m/s" : $"{(value * footConversion).ToString($"F{decimalCount}")} ft/s";
                case Units.Speed_kmh:
                    return isMetric ? $"{cachedValue} km/h" : $"{(value / 1.60934f).ToString($"F{decimalCount}")} mile/h";
                case Units.Speed_angular:
                    return $"{cachedValue}°/s";
                case Units.Mass_g:
                    return isMetric ? $"{cachedValue} g" : $"{(value * 0.035274f).ToString($"F{decimalCount}")} once";
                case Units.Mass_kg:
                    return isMetric ? $"{cachedValue} kg" : $"{(value * 2.20462f).ToString($"F{decimalCount}")} lbs";
                case Units.Angle:
                    return $"{cachedValue}°";
                case Units.Frequency:
                    return $"{cachedValue} Hz";
                case Units.Percentage:
                    return $"{cachedValue} %";
                case Units.Logmar:
                    return $"{cachedValue} logMAR";
                case Units.Decimal:
                    return $"{cachedValue}/10";
                case Units.Custom:
                    // The suffix is appended with no separating space, so callers supply any
                    // spacing themselves.
                    return $"{cachedValue}{customUnitSuffix}";
                default:
                    return cachedValue;
            }
        }

        #endregion

        /// <summary>
        /// Convert if Foot/Inch system is imperial to metric.
        /// </summary>
        /// <returns></returns>
        public static float ConvertDistanceFromImperialUnitSystem(float foot, float inch, Units unit)
        {
            // Only meaningful in imperial mode; metric mode, like a non-length unit below, logs an
            // error and returns -1.
            if (CommonSettings.GetUnitSystem() == UnitSystem.METRIC)
            {
                Debug.LogError("Error : use ConvertFromCurrentUnitSystem instead");
                return -1;
            }

            switch (unit)
            {
                case Units.Length_mm:
                    // Example: 5 ft 6 in gives 5 / 3.28084 + 6 / 39.3701 ≈ 1.524 + 0.1524 = 1.6764
                    // m, so 1676.4 mm.
                    return DistanceImperialToMeter(foot, inch) * 1000; //Back to mm
                case Units.Length_cm:
                    return DistanceImperialToMeter(foot, inch) * 100; //Back to cm
                case Units.Length_m:
                    return DistanceImperialToMeter(foot, inch);
                default:
                    Debug.LogError("Error : use ConvertFromCurrentUnitSystem instead");
                    return -1;
            }
        }

        public static string DateToString(DateTime date)
        {
            switch (CommonSettings.GetDateFormat())
            {
                case DateFormat.MDY:
                    // A '/' in a .NET custom format is the culture's date separator, which is '/'
                    // under the en-US culture SetI2Language sets.
                    return date.ToString("MM/dd/yyyy");
                case DateFormat.YMD:
                    return date.ToString("yyyy/MM/dd");
                case DateFormat.DMY:
                default:
                    return date.ToString("dd/MM/yyyy");
            }
        }

        public static string DateAndHourToString(DateTime date)
        {
            switch (CommonSettings.GetDateFormat())
            {
                case DateFormat.MDY:
                    // MDY and YMD use a 12-hour clock with an AM/PM designator; DMY uses a 24-hour
                    // clock.
                    return date.ToString("MM/dd/yyyy - hh:mm:ss tt");
                case DateFormat.YMD:
                    return date.ToString("yyyy/MM/dd - hh:mm:ss tt");
                case DateFormat.DMY:
                default:
                    return date.ToString("dd/MM/yyyy - HH:mm:ss");
            }
        }

        public static float DistanceImperialToMeter(float foot, float inch)
        {
            // Whole feet and the remaining inches are converted separately and added.
            return foot / footConversion + inch / inchConversion;
        }

        #region Privates

        private static float DistanceConvertion_FromMetric(float meters)
        {
            return meters * footConversion;
        }
        
        private static float DistanceConvertion_FromImperial(float foot)
        {
            return foot / footConversion;
        }

        private static float Truncate(float value, int decimalCount)
        {
            // Floors rather than rounds: Truncate(0.0049, 2) = floor(0.49) / 100 = 0.
            return Mathf.Floor(value * Mathf.Pow(10, decimalCount)) / Mathf.Pow(10, decimalCount);
        }

        private static string DistanceConvertionToString(float meters, int decimalCount)
        {
            // Example: 1 m gives feet = floor(3.28084) = 3 and inches = (1 − 3 / 3.28084) ×
            // 39.3701 ≈ 3.37, so with one decimal "3 ft 3.4 inch".
            var feet = Mathf.Floor(meters * footConversion);
            var inches = (meters - feet / footConversion) * inchConversion;
            
            // Floor makes any negative length give negative feet, so the sign is moved in front
            // and the positive length is formatted instead.
            if (feet < 0)
                return "-" + DistanceConvertionToString(-meters, decimalCount);
            else
            {
                // Inches that truncate to zero at the requested precision are dropped, so 0 m
                // prints "0 ft".
                if (Truncate(inches, decimalCount) == 0)
                    return $"{feet} ft";
                else
                    return $"{feet} ft {inches.ToString($"F{decimalCount}")} inch";
            }
        }

        #endregion

    }
}
