/*
 * Converts ints and strings to enum values of T, logging a warning and returning the caller's
 * default when the input maps to no member. The string overload first tries a case-insensitive
 * parse, then falls back to a substring match over members fetched through the int overload.
 */
using System;
using UnityEngine;

public class EnumParser : MonoBehaviour
{
    public static T Parse<T>(int index, T defaultValue = default(T))
    {
        // Valid indices run from 0 to the member count minus one; an accepted index is boxed and
        // unboxed as T.
        if (index < 0 || index >= Enum.GetValues(typeof(T)).Length)
        {
            Debug.LogWarning("[EnumParser] Incorrect index detected. The default value will be used.");
            return defaultValue;
        }
        return (T)(object)index;
    }

    public static T Parse<T>(string name, T defaultValue = default(T))
        where T : struct
    {
        T result;
        if (Enum.TryParse<T>(name, true, out result))
            return result;

        // Fuzzy filter
        for (int i = 0; i < Enum.GetValues(typeof(T)).Length; i++)
        {
            T value = EnumParser.Parse<T>(index: i);
            // The first member whose lowercased name contains the input, or is contained in it,
            // wins; for example "blu" would match a member named Blue.
            if (NamesFilterMatch(value.ToString(), name))
            {
                Debug.LogWarning($"[EnumParser] Incorrect name detected \"{name}\". Use {value.ToString()} instead.");
                return value;
            }
        }

        Debug.LogWarning($"[EnumParser] Incorrect name detected \"{name}\". The default value will be used.");
        return defaultValue;
    }

    private static bool NamesFilterMatch(string a, string b)
    {
        // Empty strings are rejected because Contains with an empty string is always true and
        // would match every member.
        if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
            return false;
        var _a = a.ToLowerInvariant();
        var _b = b.ToLowerInvariant();
        return _a.Contains(_b) || _b.Contains(_a);
    }
}
