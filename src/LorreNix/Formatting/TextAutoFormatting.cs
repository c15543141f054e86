using UnityEngine;
using UnityEngine.UI;

namespace LorreNix.Formatting
{
    /// <summary>
    /// Keeps a Text's best-fit maximum size at the selected format's size scaled to the window.
    /// </summary>
    [ExecuteInEditMode]
    public class TextAutoFormatting : MonoBehaviour
    {
        [SerializeField]
        public int formatIndex; //Format à prendre en compte

        private int old_formatIndex;

        private Text _text;

        private void Start()
        {
            Update();
        }

        private void Update()
        {
            if (_text == null)
                _text = GetComponent<Text>();

            if (_text != null)
            {
                if (FormatManager.instance)
                {
                    //Vérifie si le format spécifié est valide
                    if ((formatIndex >= 0) && (formatIndex < FormatManager.instance.formatTypes.Count))
                    {
                        old_formatIndex = formatIndex;
                    }

                    //Calcul du facteur d'échelle (Largeur / Hauteur) pour chaque dimension d'écran : on récupère le facteur le plus faible pour s'assurer de ne pas déborder de l'écran dans un cas comme dans l'autre
                    int calculatedFontSize = Mathf.Max(1, Mathf.FloorToInt(FormatManager.instance.GetFontSize(old_formatIndex) * FormatManager.instance.GetRatio()));

                    // Best fit is forced on, so fontSize is replaced by the best-fit range from 1
                    // up to the computed maximum.
                    _text.resizeTextForBestFit = true;
                    _text.resizeTextMinSize = 1;
                    _text.resizeTextMaxSize = calculatedFontSize;
                    _text.fontStyle = FormatManager.instance.GetFontStyle(old_formatIndex);
                }
            }
        }
    }
}
