using System.Collections.Generic;
using UnityEngine;

namespace LorreNix.Formatting
{
    // Appeler le manager dans un TextAutoFormatting et définir la Font Size en conséquent en fonction du ratio de l'écran

    [ExecuteInEditMode]
    public class FormatManager : MonoBehaviour
    {
        //Format de base utilisé pour calculer la taille de police en fonction des dimensions d'écran et donc du ratio
        public Vector2 baseRatio = new Vector2(1920f, 1080f);

        public bool dontDestroyOnLoad;
        public static FormatManager instance = null;
        public List<Format> formatTypes = new List<Format>();

        private void Awake()
        {
            // DontDestroyOnLoad runs before the singleton check, so a duplicate is also flagged
            // before being destroyed.
            if (dontDestroyOnLoad)
                DontDestroyOnLoad(this);

            if (instance == null)
                instance = this;

            else
                Destroy(this);
        }

        private void Update()
        {
            // In edit mode Awake may not have run, so the instance is registered here.
            if (instance == null)
                Awake();

            for (int i = 0; i < formatTypes.Count; i++)
            {
                // Unnamed formats get "Format_" plus their index so they can be told apart.
                if (formatTypes[i].formatName == string.Empty)
                    formatTypes[i].formatName = "Format_" + i;
            }
        }

        public bool isFormatCreated(int formatIndex)
        {
            return (formatIndex >= 0) && (formatIndex < formatTypes.Count);
        }

        public Format GetFormat(int formatIndex)
        {
            // Out of range indexes get a default Format, so the font size falls back to 14 and the
            // style to its default.
            if (!isFormatCreated(formatIndex))
                return new Format();
            else
                return formatTypes[formatIndex];
        }

        public int GetFontSize(int formatIndex)
        {
            return GetFormat(formatIndex).fontSize;
        }

        public FontStyle GetFontStyle(int formatIndex)
        {
            return GetFormat(formatIndex).fontStyle;
        }

        /// <summary>
        /// Retourne le ratio entre le format de base et le format de la fenêtre utilisée
        /// Permet de recalculer une taille de police en fonction du nouveau format de fenêtre
        /// </summary>
        public float GetRatio()
        {
            // Reads the singleton's base, not this instance's. At 960x1080 the ratios are 0.5 and
            // 1, giving 0.5.
            float widthRatio = Screen.width / instance.baseRatio.x;
            float heightRatio = Screen.height / instance.baseRatio.y;
            return Mathf.Min(widthRatio, heightRatio);
        }
    }
}
