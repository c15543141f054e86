/*
 * Shows live StaticVR readings. Every frame, a global centre-of-pressure cursor is placed from
 * StaticVR.GetCoP; for the KFORCE and MotionVR plate devices, two more cursors show each plate's
 * own CoP. The weight label refreshes at most every half second. With ExecuteInEditMode the
 * component also runs in the editor, where only the dark or light colours are applied. The tare
 * button forwards to StaticVR_Manager.Tare.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using LorreNix;
using LorreNix.GPv3Integration.Settings;

namespace Solvira.Device.Platform.Internal.UI
{
    /// <summary>
    /// Feedback of the StaticVR. Redirects the CoP to cursorGlobal, to cursorLeft if StaticVR is using KFORCE PLates, to cursorRight if StaticVR is using KFORCE PLates, and the weight to WeightText.
    /// </summary>
    [ExecuteInEditMode]
    public class Atom_StaticVRFeedback : MonoBehaviour
    {
        #region instanced
        public Text WeightText;
        public RectTransform cursorLeft;
        public RectTransform cursorRight;
        public RectTransform cursorGlobal;
        public Button TareButton;
        public Image Background;

        /// <summary>
        /// This starts at the default DateTime, so the first play-mode Update refreshes the weight
        /// at once.
        /// </summary>
        private DateTime _lastUpdate;
        #endregion

        public bool darkMode = true;

        private void Start()
        {
            // Button wiring and live data happen only in play mode, while the colour lines below
            // run in both modes.
            if (Application.isPlaying)
            {
                TareButton.onClick = new Button.ButtonClickedEvent();
                TareButton.onClick.AddListener(() =>
                {
                    Tare();
                });
                Update();
            }
            WeightText.color = darkMode ? new Color(1, 1, 1) : new Color(64f/255f, 64f / 255f, 66f / 255f);
            Background.color = darkMode ? new Color(0.2924528f, 0.2924528f, 0.2924528f) : new Color(1, 1, 1);
        }

        private void Update()
        {
            if (Application.isPlaying)
            {
                // Limits the weight text refresh to about twice a second, while the cursors still
                // move every frame.
                if ((DateTime.Now - _lastUpdate).TotalSeconds > 0.5)
                {
                    WeightText.text = TranslateText.GetTranslation("Weight: ", "Poids : ") + Conversion.ConvertToCurrentUnitSystemToString(StaticVR_Manager.GetWeight(), Units.Mass_kg, 2);
                    _lastUpdate = DateTime.Now;
                }
                // The CoP is clamped by the manager and then mapped from [-1,1] to [0,1] anchors,
                // so a CoP of (0,-1) sits at (0.5,0).
                cursorGlobal.anchorMax = cursorGlobal.anchorMin = (StaticVR_Manager.ClampCoP(Solvira.Device.Platform.StaticVR.GetCoP()) + Vector2.one) * 0.5f;
                // Both plate devices are read through the KFORCE plates type to get per-plate CoP;
                // every other device hides the two side cursors.
                if (DeviceSettings.GetForcePlateDevice() == ForcePlateDevice.KFORCE_PLATES || DeviceSettings.GetForcePlateDevice() == ForcePlateDevice.MOTIONVR_PLATES)
                {
                    cursorLeft.gameObject.SetActive(true);
                    cursorRight.gameObject.SetActive(true);
                    cursorLeft.anchorMax = cursorLeft.anchorMin = (StaticVR_Manager.ClampCoP(((Solvira.Device.Platform.Internal.StaticVR.ForcePlateDevice_KFORCEPlates)StaticVR_Manager.CurrentForcePlateDevice).GetLeftPlatformCoP()) + Vector2.one) * 0.5f;
                    cursorRight.anchorMax = cursorRight.anchorMin = (StaticVR_Manager.ClampCoP(((Solvira.Device.Platform.Internal.StaticVR.ForcePlateDevice_KFORCEPlates)StaticVR_Manager.CurrentForcePlateDevice).GetRightPlatformCoP()) + Vector2.one) * 0.5f;
                }
                else
                {
                    cursorLeft.gameObject.SetActive(false);
                    cursorRight.gameObject.SetActive(false);
                }
            }
            else
            {
                WeightText.color = darkMode ? new Color(1, 1, 1) : new Color(64f / 255f, 64f / 255f, 66f / 255f);
                // In edit mode the light background is half transparent, unlike the opaque white
                // set in Start.
                Background.color = darkMode ? new Color(0.2924528f, 0.2924528f, 0.2924528f) : new Color(1, 1, 1, 0.5f);
            }
        }

        public void Tare()
        {
            StaticVR_Manager.Tare();
        }
    }
}
