/*
 * Serializable description of one result entry; it has no separate runtime value, so GPv3 writes
 * result values straight into @default and reads them back from there.
 */
#region Release

using System;
using Newtonsoft.Json;
using UnityEngine;
using LorreNix.GPv3Integration.Settings;

namespace LorreNix.GPv3Integration
{
    [Serializable]
    public class Result
    {
        public string type;
        public object @default;
        public string unit;
        public string displayName;
        
        public Result() { }

        /// <summary>
        /// Same mapping as Parameter: int, float or bool, otherwise an error is logged and object
        /// returned.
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

        public Units GetUnit()
        {
            return EnumParser.Parse(unit, Units.Custom);
        }

        public override string ToString()
        {
            return $"{@default} as {type}({GetType()})";
        }
    }
}
#endregion 
