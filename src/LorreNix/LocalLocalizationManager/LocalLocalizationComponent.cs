using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace LorreNix.LocalLocalizationManager
{
    /// <summary>
    /// Replaces a Text label with FR or EN text chosen from the current I2 language, without using
    /// I2 terms.
    /// </summary>
    public class LocalLocalizationComponent : MonoBehaviour
    {
        public Text text;
        public string Key;

        public string EN;
        public string FR;

        void Start()
        {
            Localize();
        }

        public void Localize()
        {
            // Falls back to the Text component on the same object when none is assigned.
            if (text == null)
            {
                text = GetComponent<Text>();
            }

            if (text != null)
            {
                //If the label key is not set, get the default text & use that as key.
                if (Key == string.Empty)
                    Key = text.text;

                //Check that a valid key is already set
                if (Key == string.Empty || FR == string.Empty || EN == string.Empty) { Debug.LogWarning("Localization not set for key " + Key + " at gameObject : " + gameObject.name, gameObject); }

                if (Key != string.Empty)
                {
                    // Only the exact name "French" selects FR; every other language shows EN.
                    if (LocalizationManager.CurrentLanguage == "French")
                        text.text = FR;
                    else
                        text.text = EN;
                }
            }
        }
    }
}
