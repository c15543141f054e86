/*
 * Serializable font format entry: a name, a size defaulting to 14 and a style.
 */
using UnityEngine;

namespace LorreNix.Formatting
{
    [System.Serializable]
    public class Format
    {
        public string formatName = string.Empty;
        public int fontSize = 14;
        public FontStyle fontStyle;
    }
}
