/*
 * Drives the MotionVR global factor from a slider and preset buttons, and shows the factor as a
 * percentage. It runs in edit mode too. In the editor only the text colour and the light-mode
 * handle are refreshed. At play time Start wires the listeners, and Update mirrors the manager's
 * factor into the slider and locks the controls while a preset coroutine runs. The slider writes
 * the factor directly, while presets go through SetFactorPreset.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LorreNix;

namespace Solvira.Device.Platform.Internal.UI
{
    [ExecuteInEditMode]
    public class Atom_MotionVRGlobalAmplitude : MonoBehaviour
    {
        public Text AmplitudeText;
        public Slider Amplitude;

        public Button[] Presets;

        public bool darkMode = true;

        private Transform handleLightMode;

        void Start()
        {
            if (Application.isPlaying)
            {
                Amplitude.onValueChanged = new Slider.SliderEvent();
                // Update assigns Amplitude.value every frame, which can raise this event.
                // ForceAmplitude's equality check keeps that echo from writing the same factor
                // back.
                Amplitude.onValueChanged.AddListener(delegate (float value)
                {
                    ForceAmplitude(value);
                });

                for (int i = 0; i < Presets.Length; i++)
                {
                    // Each listener captures its own copy, so it gets its own index instead of the
                    // final value of i.
                    int index = i;
                    Presets[index].onClick = new Button.ButtonClickedEvent();
                    Presets[index].onClick.AddListener(delegate ()
                    {
                        Debug.Log("Press button " + index + " : " + (index * 0.25f));
                        // Button i maps to i × 0.25: 0, 0.25, 0.5, 0.75, 1. A sixth or later
                        // button clamps to 1.
                        SetAmplitude(Mathf.Clamp01(index * 0.25f));
                    });
                }

                Update();
            }

            AmplitudeText.color = darkMode ? new Color(1f, 1f, 1f) : new Color(64f / 255f, 64f / 255f, 66f / 255f);

            if (handleLightMode == null)
            {
                // The handle is found by hierarchy path once and then cached.
                handleLightMode = Amplitude.transform.Find("Handle Slide Area/Handle/HandleLightMode");
            }
            handleLightMode.gameObject.SetActive(!darkMode);
        }

        void Update()
        {
            if (Application.isPlaying)
            {
                // F0 rounds to a whole percent; for example, 0.756 shows as "76%".
                AmplitudeText.text = TranslateText.GetTranslation("Global: ", "Global : ") + (MotionVR_Manager.FactorGlobal * 100.0f).ToString("F0") + "%";
                Amplitude.value = MotionVR_Manager.FactorGlobal;
                Amplitude.interactable = !MotionVR_Manager.IsPresetCoroutineRunning();

                foreach (var item in Presets)
                    item.interactable = !MotionVR_Manager.IsPresetCoroutineRunning();
            }
            else
            {
                AmplitudeText.color = darkMode ? new Color(1f, 1f, 1f) : new Color(64f / 255f, 64f / 255f, 66f / 255f);

                if (handleLightMode == null)
                {
                    handleLightMode = Amplitude.transform.Find("Handle Slide Area/Handle/HandleLightMode");
                }
                handleLightMode.gameObject.SetActive(!darkMode);
            }
        }

        public void ForceAmplitude(float value)
        {
            if (MotionVR_Manager.FactorGlobal != value)
            {
                MotionVR_Manager.FactorGlobal = value;
            }
        }

        public void SetAmplitude(float value)
        {
            // A preset is only requested when it differs from the current factor, so pressing the
            // active preset does nothing.
            if (MotionVR_Manager.FactorGlobal != value)
            {
                MotionVR_Manager.SetFactorPreset(value);
            }
        }
    }
}
