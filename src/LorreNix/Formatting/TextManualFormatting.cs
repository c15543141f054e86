using UnityEngine;
using UnityEngine.UI;

namespace LorreNix.Formatting
{
    /// <summary>
    /// Same scaling as TextAutoFormatting, but from a reference size taken from this Text instead
    /// of a shared format.
    /// </summary>
    [ExecuteInEditMode]
    public class TextManualFormatting : MonoBehaviour
    {
        //Format de base utilisé pour calculer la taille de police en fonction des dimensions d'écran et donc du ratio
        public Vector2 baseRatio = new Vector2(1920f, 1080f);

        //Taille de police élevé au maximum (taille de référence)
        public int baseFontSize = -1;

        private Text _text;

        private void Start()
        {
            Update();
        }

        private void Update()
        {
            if (_text == null)
            {
                _text = GetComponent<Text>();

                // Captured only once, before best fit is forced on, so the later overwritten
                // maximum is not read back as the base.
                if (baseFontSize == -1 && _text != null)
                    baseFontSize = _text.resizeTextForBestFit ? _text.resizeTextMaxSize : _text.fontSize;
            }

            if (_text != null)
            {
                // Calcul du facteur d'échelle (Largeur / Hauteur) pour chaque dimension d'écran : on récupère le facteur le plus faible pour s'assurer de ne pas déborder de l'écran dans un cas comme dans l'autre
                float widthRatio = Screen.width / baseRatio.x;
                float heightRatio = Screen.height / baseRatio.y;
                float minRatio = Mathf.Min(widthRatio, heightRatio);

                // At least 1. Base 40 at 1920x540 gives ratios 1 and 0.5, so the size is 20.
                int calculatedFontSize = Mathf.Max(1, Mathf.FloorToInt(baseFontSize * minRatio));

                _text.resizeTextForBestFit = true;
                _text.resizeTextMinSize = 1;
                _text.resizeTextMaxSize = calculatedFontSize;
            }
        }
    }
}
