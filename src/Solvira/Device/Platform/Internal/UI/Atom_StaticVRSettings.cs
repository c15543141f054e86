/*
 * Binds StaticVR sensitivity to a whole-number percentage slider. Update shows the manager's
 * sensitivity multiplied by 100, and slider moves are divided by 100 and clamped to 0.1..3 before
 * being stored.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using LorreNix;

namespace Solvira.Device.Platform.Internal.UI
{
    /// <summary>
    /// StaticVR settings.
    /// </summary>
    public class Atom_StaticVRSettings : MonoBehaviour
    {
        public Text SensitivityText;
        public Slider Sensitivity;

        private void Start()
        {
            Sensitivity.onValueChanged = new Slider.SliderEvent();
            Sensitivity.onValueChanged.AddListener((value)=>
            {
                // A slider value of 250 stores 2.5, and 5 would give 0.05, which is clamped to
                // 0.1.
                SetSensitivityValue(Mathf.Clamp(value/100f, 0.1f, 3));
            });
            Sensitivity.wholeNumbers = true;
            Update();
        }

        private void Update()
        {
            SensitivityText.text = TranslateText.GetTranslation("Sensitivity: ", "Sensibilité : ") + (StaticVR_Manager.Instance.sensitivity * 100f).ToString("F2") + "%";
            // Setting the value fires the listener, and SetSensitivityValue then writes only if
            // the clamped value differs from the stored one.
            Sensitivity.value = StaticVR_Manager.Instance.sensitivity * 100f;
        }

        public void SetSensitivityValue(float value)
        {
            if (StaticVR_Manager.Instance.sensitivity != value)
            {
                StaticVR_Manager.Instance.sensitivity = value;
            }
        }
    }
}
