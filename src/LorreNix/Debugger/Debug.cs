using UnityEngine;
using Solvira.Tools;
using static System.String;

// Solvira debugging frame
// A non-printable test-script for all scripts of the Lorrenix.
// Provide a functionnal debugging palette
// V1.0.0

namespace LorreNix.Debugger
{
    /// <summary>
    /// This Debug shadows UnityEngine.Debug for code that imports LorreNix.Debugger, so Debug.Log
    /// calls there resolve to this class.
    /// </summary>
    public class Debug : MonoBehaviour
    {
        /// <summary>
        /// Journal simple en précisant la classe qui log et le type de log
        /// </summary>
        public static void Log(string log, string callerName = "", DebugType? debugType = null)
        {
            string formatted = Empty;

            if (debugType != null)
            {
                //Applique une couleur spécifique en fonction du type de log
                formatted += "<color=" + GetColorHex((DebugType) debugType) + "><b>[" + debugType + "]</b></color> ";
            }

            if(callerName != Empty)
            {
                formatted += callerName + " : ";
            }

            formatted += log;

            UnityEngine.Debug.Log(formatted);
        }

        /// <summary>
        /// Journal d'erreur en précisant la classe qui log et le type de log
        /// </summary>
        public static void LogError(string log, string callerName = "", DebugType? debugType = null)
        {
            string formatted = Empty;

            if (debugType != null)
            {
                formatted += "<color=" + GetColorHex((DebugType)debugType) + "><b>[" + debugType + "]</b></color> ";
            }

            // The red tag wraps only the caller name and the message, not the type label.
            formatted += "<color=#ff0000>";

            if (callerName != Empty)
            {
                formatted += callerName + " : ";
            }

            formatted += log + "</color>";

            UnityEngine.Debug.LogError(formatted);
        }

        /// <summary>
        /// Colors are hex codes for Unity rich-text tags; types without a case get light gray.
        /// </summary>
        public static string GetColorHex(DebugType debugType)
        {
            switch (debugType)
            {
                case DebugType.AWAKE:
                    return "#beb387";

                case DebugType.START:
                    return "#665a3f";

                case DebugType.EVENT:
                    return "#21669b";

                case DebugType.ACTION:
                    return "#844185";

                case DebugType.IA:
                    return "#3b745b";

                case DebugType.PLATFORM:
                    return "#ffa500";

                case DebugType.DEBUG:
                    return "#888888";

                default:
                    return "#e8e8e8";
            }
        }
    }
}
