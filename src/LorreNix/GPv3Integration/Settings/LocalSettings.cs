using Newtonsoft.Json;
using System;
using UnityEngine;

namespace LorreNix.GPv3Integration.Settings
{
    /// < summary >
    /// Settings to save, and load, in the App's data folder and containing software inforamtions
    /// </ summary >
    [System.Serializable]
    public class LocalSettings
    {
        /// < summary >
        /// Singleton. Only access public object from the unique object instance of the class.
        /// </ summary >
        [System.NonSerialized]
        private static LocalSettings _singleton;
        /// < summary >
        /// Paths of data file and folder
        /// </ summary >
        [System.Serializable]
        public class Paths
        {
            /// <summary>
            /// An empty value is the default, and FileLoader resolves it to an actual folder.
            /// </summary>
            public string solviraData = string.Empty;
        }

        public Paths paths;

        /// < summary >
        /// Get or set the unique object instance of the class. Import settings from file, or create a new settings from setting value and from default otherwise.
        /// </ summary >
        public static LocalSettings Singleton
        {
            // Same lazy pattern as DeviceSettings, except that defaults are not saved back to
            // file.
            get
            {
                if (_singleton == null)
                {
                    if (FileLoader.ImportLocalSettings(true))
                    {
                        // This line relies on the import setting _singleton before it returns
                        // true.
                        GameConsole.Log("[LocalSettings] Settings imported !", _singleton.ToString(), true);
                    }
                    else
                    {
                        // The new defaults stay in memory only, so each run without a settings
                        // file logs this warning again.
                        _singleton = new LocalSettings();
                        Debug.LogWarning("[LocalSettings] Settings created from default !\n" + _singleton.ToString());
                    }
                }
                return _singleton;
            }
            set { _singleton = value; }
        }

        /// < summary >
        /// Initialize object with default values.
        /// </ summary >
        public LocalSettings()
        {
            this.paths = new Paths();
        }

        /// < summary >
        /// Get the path where data are imported or exported.
        /// </ summary >
        public override string ToString()
        {
            // Shows both the stored path setting and the folder FileLoader resolves it to. The raw
            // value may be empty.
            return " - SolviraDataPath: \"" + paths.solviraData + "\" -> \"" + FileLoader.SolviraDataFolder + "\"";
        }

    }
}
