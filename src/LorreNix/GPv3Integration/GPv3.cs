/*
 * Static gateway that loads parameter, result and translation data on the first call to any of its
 * methods, then serves typed reads and writes by string key. Every entry point calls Initialize
 * first, which fills three shared dictionaries in a fixed order; after that the dictionaries are
 * changed in place. Writes go through SetParameterAsObject or SetResultAsObject, which store a
 * value only when HasChanged reports a difference and then raise OnParameterValueChanged or
 * OnResultValueChanged with the key. Values from outside arrive through OnReceivedParameterValues,
 * and the current state leaves as key/value dictionaries through the tuple methods. Lookups check
 * parameters before results, so a key present in both behaves as a parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using LorreNix.GPv3Integration.Settings;

namespace LorreNix.GPv3Integration
{
    public static class GPv3
    {
        /// <summary>
        /// Each is raised with the key, and only when a stored value actually changes, never for
        /// writes of an equal value.
        /// </summary>
        public static Action<string> OnParameterValueChanged = null;
        public static Action<string> OnResultValueChanged = null;

        /// <summary>
        /// Set once Initialize has run, even if a file failed to load, so loading is never retried.
        /// </summary>
        private static bool s_isInitialized = false;
        /// <summary>
        /// Keeps its empty initial instance when the parameters file cannot be loaded, so every
        /// lookup then reports a missing key.
        /// </summary>
        private static Dictionary<string, Parameter> s_parameters = new Dictionary<string, Parameter>();
        private static Dictionary<string, Result> s_result = new Dictionary<string, Result>();
        /// <summary>
        /// Maps a displayName to its translated text for the configured language.
        /// </summary>
        private static Dictionary<string, string> s_translations = new Dictionary<string, string>();

        /// <summary>
        /// Gets the converted parameter's value with key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetValue<T>(string key)
        {
            // Only parameter keys are readable here; a key that exists only as a result throws
            // InvalidParameterException.
            Initialize();

            if (!ExistsAsParameter(key))
                throw new InvalidParameterException($"The key {key} doesn't exist.");

            var inputType = typeof(T);
            // T must be exactly the declared type: a key declared "float" read as double throws,
            // and an undeclared type string maps to object.
            if (GPv3.GetType(key) != inputType)
                throw new InvalidTypeException($"{key} can't be converted as {inputType} from {GPv3.GetType(key)}");

            var value = GetParameterAsObject(key);
            // The value getter already falls back to the default, so null here means both the set
            // value and the default are null.
            if (value == null && IsNullable<T>() == false)
                throw new NullReferenceException($"Value extracted from {key} is NULL and can't be converted to {inputType}");

            // Values parsed from JSON arrive as long or double; ChangeType turns, for example, a
            // long 3 into the int 3 when T is int.
            return Convert<T>(value);
        }

        /// <summary>
        /// Sets the converted parameter's value with key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SetValue<T>(string key, T value)
        {
            // No conversion happens on write: the value is stored as T, and HasChanged adapts the
            // stored value when comparing.
            Initialize();

            var inputType = typeof(T);
            // GetType throws for unknown keys, so a missing key fails here before the existence
            // checks below.
            if (GPv3.GetType(key) != inputType)
                throw new InvalidTypeException($"{key} can't be converted as {inputType} from {GPv3.GetType(key)}");

            if (value == null && IsNullable<T>() == false)
                throw new NullReferenceException($"Value extracted from {key} is NULL and can't be converted to {inputType}");

            if(ExistsAsParameter(key))
                SetParameterAsObject(key, value);
            else if(ExistsAsResult(key))
                SetResultAsObject(key, value);
            else
                throw new InvalidParameterException($"The key {key} doesn't exist.");
        }

        /// <summary>
        /// Gets the parameter's displayName with translation.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetName(string key)
        {
            Initialize();

            // Lookup order: parameter first, then result; the display name may still be empty at
            // this point.
            string displayName;
            if (ExistsAsParameter(key))
                displayName = s_parameters[key].displayName;
            else if (ExistsAsResult(key))
                displayName = s_result[key].displayName;
            else
                throw new InvalidParameterException($"The key {key} doesn't exist.");

            // An entry without a displayName shows its key instead.
            if (string.IsNullOrEmpty(displayName))
                return key;

            // The displayName is itself the translation key; without a matching entry the
            // untranslated displayName is returned.
            if (s_translations.ContainsKey(displayName))
                displayName = s_translations[displayName];

            // A translation entry with an empty text also falls back to the key.
            if (string.IsNullOrEmpty(displayName))
                return key;

            return displayName;
        }

        /// <summary>
        /// Gets the value's unit.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static Units GetUnit(string key)
        {
            Initialize();

            if (ExistsAsParameter(key))
                return s_parameters[key].GetUnit();
            else if (ExistsAsResult(key))
                return s_result[key].GetUnit();
            else
                throw new InvalidParameterException($"The key {key} doesn't exist.");
        }

        /// <summary>
        /// Each pair is applied on its own: an unknown key or a failing write is logged, and the
        /// remaining pairs are still applied.
        /// </summary>
        internal static void OnReceivedParameterValues(Dictionary<string, object> dictionary)
        {
            Initialize();

            // Only parameters are updated here; keys that exist only as results throw and are
            // logged.
            foreach (KeyValuePair<string, object> tuple in dictionary)
            {
                try
                {
                    SetParameterAsObject(tuple.Key, tuple.Value);
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static KeyValuePair<string, object> GetParameterTuple(string parameterKey)
        {
            Initialize();

            if (!ExistsAsParameter(parameterKey))
                throw new InvalidParameterException($"The key {parameterKey} doesn't exist.");

            // The current value, falling back to the default, as GetParameterTuples exports it.
            return new KeyValuePair<string, object>(parameterKey, s_parameters[parameterKey].value);
        }

        internal static KeyValuePair<string, object> GetResultTuple(string resultKey)
        {
            Initialize();

            if (!ExistsAsResult(resultKey))
                throw new InvalidParameterException($"The key {resultKey} doesn't exist.");

            // Result values live in @default, which SetResultAsObject overwrites, so this is the
            // current result value.
            return new KeyValuePair<string, object>(resultKey, s_result[resultKey].@default);
        }

        internal static Dictionary<string, object> GetParameterTuples()
        {
            Initialize();

            // Copies into a new dictionary, so callers can change the returned one without
            // touching s_parameters.
            var list = s_parameters.ToList().Select(x => new KeyValuePair<string, object>(x.Key, x.Value.value));
            var dictionary = new Dictionary<string, object>();
            foreach(var item in list)
            {
                dictionary.Add(item.Key, item.Value);
            }
            return dictionary;
        }

        internal static Dictionary<string, object> GetResultTuples()
        {
            Initialize();

            // Exports each result's @default, i.e. the last value written through SetValue.
            var list = s_result.ToList().Select(x => new KeyValuePair<string, object>(x.Key, x.Value.@default));
            var dictionary = new Dictionary<string, object>();
            foreach (var item in list)
            {
                dictionary.Add(item.Key, item.Value);
            }

            return dictionary;
        }

        # region PrivateMethods

        /// <summary>
        /// Lazy loader called at the top of every public and internal entry point.
        /// </summary>
        private static void Initialize()
        {
            if (s_isInitialized == false)
            {
                // Parameters must be loaded before CheckCommonParameters, which inspects
                // s_parameters.
                LoadParametersFromFile();
                CheckCommonParameters();
                LoadResultsFromFile();
                LoadTranslation();

                s_isInitialized = true;
            }
        }

        private static void LoadParametersFromFile()
        {
            // On failure the previous dictionary is kept and only an error is logged.
            Dictionary<string, Parameter> newParameters = FileLoader.ImportParametersFile();
            if (newParameters == null)
            {
                Debug.LogError("<b>[GPv3]</b> Can't load parameters file");
                return;
            }

            s_parameters = new Dictionary<string, Parameter>(newParameters);
        }

        private static void LoadResultsFromFile()
        {
            Dictionary<string, Result> newResult = FileLoader.ImportResultsFile();
            if (newResult == null)
            {
                Debug.LogError("<b>[GPv3]</b> Can't load results file");
                return;
            }

            s_result = new Dictionary<string, Result>(newResult);

        }

        private static void LoadTranslation()
        {
            // Reading CommonSettings.Singleton may itself trigger the settings import on its first
            // use.
            var translations = FileLoader.ImportTranslationFile(CommonSettings.Singleton.localization.language, true);
            s_translations = new Dictionary<string, string>(translations);
        }

        /// <summary>
        /// Only warns about missing or misspelled common keys; it never adds or renames any.
        /// </summary>
        private static void CheckCommonParameters()
        {
            CheckCommonParameter("limitedDuration", "Durée limitée", "Compte à rebours");
            CheckCommonParameter("sessionDuration", "Durée de la session", "Durée session", "Durée", "Durée prévue");
            CheckCommonParameter("advancedSettings", "Réglages avancés", "Paramètres avancés");
            CheckCommonParameter("screenMode");
        }

        private static void CheckCommonParameter(string officialName, params string[] possibleNames)
        {
            // An exact match needs no warning.
            if (ExistsAsParameter(officialName))
                return;

            string malformedKey = null;
            // Keys are compared after FormattedKey, so "Session Duration" matches
            // "sessionDuration" and is reported as malformed.
            if ((malformedKey = s_parameters.Keys.ToList().Find((x) => FormattedKey(x) == FormattedKey(officialName))) != null)
            {
                Debug.LogWarning($"<b>[GPv3]</b> Malformed parameter key {malformedKey} must be {officialName}. Please correct this mistake.");
                return;
            }

            // Also recognizes listed alternative names: a key "Durée session" is normalized to
            // "duréesession" and reported as needing the official name.
            foreach (string possibleName in possibleNames)
            {
                if ((malformedKey = s_parameters.Keys.ToList().Find((x) => FormattedKey(x) == FormattedKey(possibleName))) != null)
                {
                    Debug.LogWarning($"<b>[GPv3]</b> Malformed parameter key {malformedKey} must be {officialName}. Please correct this mistake.");
                    return;
                }
            }

            // Reached only when neither the official name nor any alternative matched after
            // normalization.
            Debug.LogWarning($"<b>[GPv3]</b> Cannot found the parameter key {officialName}. Please add it if there is a mistake.");
        }

        private static string FormattedKey(string key)
        {
            // Lowercases and removes spaces only; other separators such as underscores are kept.
            return key.ToLowerInvariant().Replace(" ", string.Empty);
        }

        private static object GetParameterAsObject(string parameterKey)
        {
            if (!ExistsAsParameter(parameterKey))
                throw new InvalidParameterException($"The key {parameterKey} doesn't exist.");

            return s_parameters[parameterKey].value;
        }

        private static void SetParameterAsObject(string parameterKey, object value)
        {
            if (!ExistsAsParameter(parameterKey))
                throw new InvalidParameterException($"The key {parameterKey} doesn't exist.");

            // The value setter stores the new value, so later reads return it instead of @default.
            if (HasChanged(s_parameters[parameterKey].value, value))
            {
                s_parameters[parameterKey].value = value;
                OnParameterValueChanged?.Invoke(parameterKey);
            }
        }

        private static void SetResultAsObject(string resultKey, object value)
        {
            if (!ExistsAsResult(resultKey))
                throw new InvalidParameterException($"The key {resultKey} doesn't exist.");

            // Results have no separate runtime value; the new value replaces @default.
            if (HasChanged(s_result[resultKey].@default, value))
            {
                s_result[resultKey].@default = value;
                OnResultValueChanged?.Invoke(resultKey);
            }
        }

        /// <summary>
        /// Returns the C# type declared by the entry's type string, not the runtime type of its
        /// stored value.
        /// </summary>
        private static Type GetType(string key)
        {
            if (ExistsAsParameter(key))
                return s_parameters[key].GetType();
            else if (ExistsAsResult(key))
                return s_result[key].GetType();
            else
                throw new InvalidParameterException($"The key {key} doesn't exist.");
        }

        private static bool ExistsAsParameter(string parameterKey)
        {
            return s_parameters.ContainsKey(parameterKey);
        }

        /// <summary>
        /// Values read from the JSON files are long or double: the stored value is converted to the
        /// new value's type before they are compared.
        /// </summary>
        private static bool HasChanged(object stored, object value)
        {
            // Example: stored long 5 and new int 5 gives ChangeType(5L, int) = 5, equal, so no
            // change and no event; a null on either side skips conversion and compares directly.
            if (stored is IConvertible && value is IConvertible)
                stored = System.Convert.ChangeType(stored, value.GetType());
            return !Equals(stored, value);
        }

        private static bool ExistsAsResult(string resultKey)
        {
            return s_result.ContainsKey(resultKey);
        }

        //https://stackoverflow.com/questions/9029364/convert-a-variable-of-type-system-object-to-the-generic-type
        private static dynamic Convert<T>(dynamic value)
        {
            // Null becomes default(T); otherwise the value is converted to T at run time.
            return value == null ? default(T) : System.Convert.ChangeType(value, typeof(T));
        }

        private static bool IsNullable<T>()
        {
            Type type = typeof(T);
            // Reference types accept null, and so do Nullable<T> types; other value types do not.
            if (!type.IsValueType)
                return true;

            if (Nullable.GetUnderlyingType(type) != null)
                return true;

            return false;
        }

        # endregion
    }
}
