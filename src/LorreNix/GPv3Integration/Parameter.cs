/*
 * Serializable description of one parameter entry, holding its declared type string, default,
 * range, step, unit, display name and options, plus a runtime value that overrides the default
 * once set.
 */
#region Release

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using LorreNix.GPv3Integration.Settings;

namespace LorreNix.GPv3Integration
{
    [Serializable]
    public class Parameter
    {
        [Serializable]
        public class GPv2
        {
            public string key;

            public int parameterType;
        }

        public GPv2 gpv2;

        public string type;

        public object @default;

        public float min;

        public float max;

        public string unit;

        public string displayName;

        public float step;

        public Dictionary<string, string> options;

        private object _value = null;

        public Parameter() { }

        public object value
        {
            get { return _value == null ? @default : _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Only "int", "float" and "bool" are recognized; any other string, including null, logs an
        /// error and yields object.
        /// </summary>
        public Type GetType()
        {
            switch (type)
            {
                case "int":
                    return typeof(int);
                case "float":
                    return typeof(float);
                case "bool":
                    return typeof(bool);
                default:
                    Debug.LogError($"Cannot convert {type} to a standard C# type, please add a new option.");
                    return typeof(object);
            }
        }

        /// <summary>
        /// Passes Units.Custom to EnumParser as the fallback.
        /// </summary>
        public Units GetUnit()
        {
            return EnumParser.Parse(unit, Units.Custom);
        }

        public override string ToString()
        {
            return $"{value} as {type}({GetType()})";
        }
    }
}
#endregion
