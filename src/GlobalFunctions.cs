/*
 * Small static helpers that pick French or English text from the current localization language,
 * convert strings to typed values with a fallback, and average a float list.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.ComponentModel;

public class GlobalFunctions
{
    public static string Localize(string FR, string EN)
    {
        return (LocalizationManager.CurrentLanguage == "French") ? FR : EN;
    }

    /// <summary>
    /// Null, empty or unconvertible input returns defaultValue, so Parse&lt;int&gt;("12") gives 12
    /// and Parse&lt;int&gt;("x", 5) gives 5.
    /// </summary>
    public static T Parse<T>(string str, T defaultValue = default(T))
    {
        if (str == null || str == string.Empty)
            return defaultValue;

        try
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            return (T)converter.ConvertFrom(str);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// An empty list returns 0 instead of dividing by zero, and {1, 2, 6} averages to 3.
    /// </summary>
    public static float FloatListAverage(List<float> list)
    {
        if (list.Count <= 0)
            return 0;

        float sum = 0;

        foreach (float val in list)
            sum += val;

        return sum / list.Count;
    }
}
