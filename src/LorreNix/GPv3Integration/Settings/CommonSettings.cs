/*
 * Holds localization settings, namely language, date format and unit system, behind a lazily
 * created static singleton that other code reads through static getters. The first Singleton
 * access tries FileLoader.ImportCommonSettings and builds defaults when that reports failure. When
 * the program is started from GPv2, the language is taken from the system language instead, both
 * in the Localization constructor and in SetI2Language. SetI2Language also fixes the thread
 * culture and passes the language to the I2 LocalizationManager.
 */
using System;
using System.Globalization;
using System.Threading;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;

namespace LorreNix.GPv3Integration.Settings
{
    [Serializable]
    public class CommonSettings
    {
        [Serializable]
        public class Localization
        {
            /// <summary>
            /// Required.Always makes Newtonsoft reject settings JSON that lacks this field; the
            /// initializer value only survives for objects built in code.
            /// </summary>
            [SerializeField]
            [JsonProperty(Required = Required.Always)]
            [JsonRequired]
            public string language = "en";
            [SerializeField]
            [JsonProperty(Required = Required.Always)]
            [JsonRequired]
            public string dateFormat = "dmy";
            [SerializeField]
            [JsonProperty(Required = Required.Always)]
            [JsonRequired]
            public string unitSystem = "metric";

            public Localization()
            {
                // Only a French system language gives "fr"; any other keeps "en".
                if (FileLoader.IsStartedFromGPv2)
                {
                    if (Application.systemLanguage == SystemLanguage.French)
                        language = "fr";
                    Debug.LogWarning("Override language form GP");
                }
            }

            public Language GetLanguage()
            {
                // Passes Language.EN to EnumParser as the fallback.
                return EnumParser.Parse(language, Language.EN);
            }

            public DateFormat GetDateFormat()
            {
                return EnumParser.Parse(dateFormat, DateFormat.DMY);
            }

            public UnitSystem GetUnitSystem()
            {
                return EnumParser.Parse(unitSystem, UnitSystem.METRIC);
            }
        }

        [NonSerialized]
        private static CommonSettings _singleton;

        [SerializeField]
        [JsonProperty(Required = Required.Always)]
        public Localization localization;

        public CommonSettings()
        {
            localization = new Localization();
        }

        public static CommonSettings Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    // The success branch logs _singleton, so it relies on the import having
                    // assigned it through the setter.
                    if (FileLoader.ImportCommonSettings(true))
                        GameConsole.Log($"[CommonSettings] Settings imported !", _singleton.ToString(), true);
                    else
                    {
                        // Default objects get language "en", date format "dmy" and unit system
                        // "metric", apart from the GPv2 language override.
                        _singleton = new CommonSettings();
                        Debug.LogWarning($"[CommonSettings] Settings created from default !\n{_singleton}");
                    }
                }

                return _singleton;
            }
            set
            {
                _singleton = value;
            }
        }

        public static Language GetLanguage()
        {
            return Singleton.localization.GetLanguage();
        }

        public static DateFormat GetDateFormat()
        {
            return Singleton.localization.GetDateFormat();
        }

        public static UnitSystem GetUnitSystem()
        {
            return Singleton.localization.GetUnitSystem();
        }

        public static void SetI2Language()
        {
            // Set first, so number and date formatting on this thread later uses en-US separators,
            // such as '.' for decimals.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            // In the GPv2 case only the language string is updated;
            // LocalizationManager.CurrentLanguage is set only in the other branch.
            if (FileLoader.IsStartedFromGPv2)
            {
                if (Application.systemLanguage == SystemLanguage.French)
                    Singleton.localization.language = "fr";
                else
                    Singleton.localization.language = "en";
            }
            else
            {
                GameConsole.Log($"[CommonSettings] Use GPv3 language", string.Empty, true);
                // FR selects the I2 language "French"; EN and any other value select "English".
                switch (CommonSettings.GetLanguage())
                {
                    case Language.FR:
                        LocalizationManager.CurrentLanguage = "French";
                        break;
                    case Language.EN:
                    default:
                        LocalizationManager.CurrentLanguage = "English";
                        break;
                }
            }
        }

        public override string ToString()
        {
            return $" - Language: {localization.GetLanguage().ToString()}" +
                   $"\n - DateFormat: {localization.GetDateFormat().ToString()}" +
                   $"\n - UnitSystem: {localization.GetUnitSystem().ToString()}";
        }
    }
}
