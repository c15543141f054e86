/*
 * Binds a settings panel to MotionVR_Manager and StaticVR_Manager in both directions. Sliders and
 * toggles push values into the managers through setters that write only on a change, while Update
 * reads the managers back every frame, so the widgets follow the managers even when values change
 * elsewhere. The six directional factor sliders, their labels and the factor outline are rebuilt
 * only when a factor differs from the copies cached in the prevFactor fields. A cursor shows the
 * sent roll and pitch modifiers. The flexible mode smoothness slider maps its normalized position
 * onto 0.1 to 1.5, in both directions.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using LorreNix;

namespace Solvira.Device.Platform.Internal.UI
{
    /// <summary>
    /// MotionVR settings. Displays the target position at [-1,1] scale from current dynamic, specified in SettingsMotionVR.platformDevice.
    /// As well as some control over the VR. Use SetRearFactor for example to control the platform offset directly.
    /// </summary>
    public class Atom_MotionVRSettings : MonoBehaviour
    {
        public RectTransform Cursor;
        public UILineRenderer AllFactorsFeedback;
        public Text RearText;
        public Slider RearSlider;
        public Text FrontText;
        public Slider FrontSlider;
        public Text LeftText;
        public Slider LeftSlider;
        public Text RightText;
        public Slider RightSlider;
        public Text BottomText;
        public Slider BottomSlider;
        public Text TopText;
        public Slider TopSlider;
        public Toggle ManualControlToggle;

        public Toggle FlexibleModeToggle;
        public GameObject FlexibleModeSettings;

        public Text FlexibleModeSmoothnessText;
        public Slider FlexibleModeSmoothnessSlider;
        /// <summary>
        /// Fill image of the smoothness slider, looked up by child path in Start and tinted in
        /// Update to show whether flexible mode is on.
        /// </summary>
        private Image FlexibleModeSmoothnessSliderImage;

        /// <summary>
        /// The caches start at -1, so unless every factor is exactly -1, the first Update sees a
        /// change and fills the labels, sliders and outline.
        /// </summary>
        private float prevFactor_Rear = -1;
        private float prevFactor_Front = -1;
        private float prevFactor_Left = -1;
        private float prevFactor_Right = -1;
        private float prevFactor_Top = -1;
        private float prevFactor_Bottom = -1;
        private void Start()
        {
            // Assigning new events discards listeners set in the Inspector. The flexible mode
            // toggle has its listeners removed instead, and the smoothness slider keeps its
            // existing listeners and only gains one.
            ManualControlToggle.onValueChanged = new Toggle.ToggleEvent();
            ManualControlToggle.onValueChanged.AddListener((value) =>
            {
                ToggleManualControl(value);
            });
            FlexibleModeToggle.onValueChanged.RemoveAllListeners();
            FlexibleModeToggle.onValueChanged.AddListener((value) =>
            {
                ToggleFlexibleMode(value);
            });
            RearSlider.onValueChanged = new Slider.SliderEvent();
            RearSlider.onValueChanged.AddListener((value) =>
            {
                SetRearFactor(value);
            });
            FrontSlider.onValueChanged = new Slider.SliderEvent();
            FrontSlider.onValueChanged.AddListener((value) =>
            {
                SetFrontFactor(value);
            });
            LeftSlider.onValueChanged = new Slider.SliderEvent();
            LeftSlider.onValueChanged.AddListener((value) =>
            {
                SetLeftFactor(value);
            });
            RightSlider.onValueChanged = new Slider.SliderEvent();
            RightSlider.onValueChanged.AddListener((value) =>
            {
                SetRightFactor(value);
            });
            BottomSlider.onValueChanged = new Slider.SliderEvent();
            BottomSlider.onValueChanged.AddListener((value) =>
            {
                SetBottomFactor(value);
            });
            TopSlider.onValueChanged = new Slider.SliderEvent();
            TopSlider.onValueChanged.AddListener((value) =>
            {
                SetTopFactor(value);
            });
            // The passed value is ignored; SetFlexibleModeSmoothness rereads the slider's
            // normalizedValue itself.
            FlexibleModeSmoothnessSlider.onValueChanged.AddListener((value) =>
            {
                SetFlexibleModeSmoothness();
            });

            // If no child exists at this path, the field is left null.
            FlexibleModeSmoothnessSliderImage = FlexibleModeSmoothnessSlider.transform.Find("Fill Area/Fill")?.GetComponent<Image>();

            // Running Update once fills every widget before the first frame.
            Update();
        }

        private void Update()
        {
            // Roll drives the horizontal axis and pitch the vertical axis.
            Vector2 platformCoP = new Vector2(MotionVR_Manager.GetSentModifiers().Roll, MotionVR_Manager.GetSentModifiers().Pitch);
            // A vector longer than 1 is first normalized onto the unit circle, then the [-1,1]
            // range is remapped to [0,1] anchors. For example, roll 2 and pitch 0 become (1,0) and
            // then anchor (1,0.5), while (0,0) gives the centre (0.5,0.5).
            Cursor.anchorMax = Cursor.anchorMin = ((platformCoP.magnitude > 1 ? platformCoP.normalized : platformCoP) + Vector2.one) * 0.5f;

            // Setting a slider's value below fires its onValueChanged, which calls the matching
            // setter with the manager's own value. The setter then sees equal values and writes
            // nothing, and the cache keeps these writes to the frames where a factor actually
            // changed.
            if (prevFactor_Rear != MotionVR_Manager.FactorRear ||
                prevFactor_Front != MotionVR_Manager.FactorFront ||
                prevFactor_Left != MotionVR_Manager.FactorLeft ||
                prevFactor_Right != MotionVR_Manager.FactorRight ||
                prevFactor_Top != MotionVR_Manager.FactorTop ||
                prevFactor_Bottom != MotionVR_Manager.FactorBottom)
            {
                prevFactor_Rear = MotionVR_Manager.FactorRear;
                prevFactor_Front = MotionVR_Manager.FactorFront;
                prevFactor_Left = MotionVR_Manager.FactorLeft;
                prevFactor_Right = MotionVR_Manager.FactorRight;
                prevFactor_Top = MotionVR_Manager.FactorTop;
                prevFactor_Bottom = MotionVR_Manager.FactorBottom;

                // The outline is rebuilt with 32 points.
                MotionVRFactorsFeedback(AllFactorsFeedback, 32);

                // Each factor is shown as a whole percentage, so a factor of 0.75 reads "75%".
                RearText.text = TranslateText.GetTranslation("Rear", "Arrière") + " " + (MotionVR_Manager.FactorRear * 100f).ToString("F0") + "%";
                RearSlider.value = MotionVR_Manager.FactorRear;
                FrontText.text = TranslateText.GetTranslation("Front", "Avant") + " " + (MotionVR_Manager.FactorFront * 100f).ToString("F0") + "%";
                FrontSlider.value = MotionVR_Manager.FactorFront;
                LeftText.text = TranslateText.GetTranslation("Left", "Gauche") + " " + (MotionVR_Manager.FactorLeft*100f).ToString("F0") + "%";
                LeftSlider.value = MotionVR_Manager.FactorLeft;
                RightText.text = TranslateText.GetTranslation("Right", "Droite") + " " + (MotionVR_Manager.FactorRight * 100f).ToString("F0") + "%";
                RightSlider.value = MotionVR_Manager.FactorRight;
                BottomText.text = TranslateText.GetTranslation("Bottom", "Bas") + " " + (MotionVR_Manager.FactorBottom * 100f).ToString("F0") + "%";
                BottomSlider.value = MotionVR_Manager.FactorBottom;
                TopText.text = TranslateText.GetTranslation("Top", "Haut") + " " + (MotionVR_Manager.FactorTop * 100f).ToString("F0") + "%";
                TopSlider.value = MotionVR_Manager.FactorTop;
            }

            // Setting isOn fires onValueChanged only when the state flips. That routes the
            // manager's own value back into ToggleManualControl, which then changes nothing.
            ManualControlToggle.isOn = MotionVR_Manager.ManualControlEnabled;

            FlexibleModeToggle.isOn = MotionVR_Manager.FlexibleModeEnabled;

            FlexibleModeSmoothnessText.text = TranslateText.GetTranslation("Flexible mode smoothness", "Lissage du mode souple") + " " + StaticVR_Manager.GetFlexibleModeSmoothness().ToString("F2");
            FlexibleModeSmoothnessSlider.interactable = MotionVR_Manager.FlexibleModeEnabled;
            // InverseLerp maps the manager's smoothness from 0.1..1.5 onto 0..1, the reverse of
            // the Lerp in SetFlexibleModeSmoothness; a smoothness of 0.8 gives 0.5. Setting
            // normalizedValue can fire the slider listener, which writes the value back through
            // that Lerp.
            FlexibleModeSmoothnessSlider.normalizedValue = Mathf.InverseLerp(0.1f, 1.5f, StaticVR_Manager.GetFlexibleModeSmoothness());
            // The fill is blue while flexible mode is on and grey while it is off, matching the
            // interactable state set just above.
            FlexibleModeSmoothnessSliderImage.color = MotionVR_Manager.FlexibleModeEnabled ? new Color32(31, 164, 222, 255) : new Color32(185, 185, 185, 255);

            ManualControlToggle.gameObject.SetActive(MotionVR_Manager.Instance.allowManualControl);
        }

        /// <summary>
        /// Green line, maps the current Lerp(0, target).
        /// </summary>
        private void MotionVRFactorsFeedback(UILineRenderer lineRenderer, int pointsCount = 100)
        {
            float angle;
            float normalizedRoll;
            float normalizedPitch;

            // The loop traces a closed curve. The angle runs from 0 to 360 degrees over
            // pointsCount points, so the first and last points coincide; with 32 points the step
            // is 360/31, about 11.6 degrees.
            Vector2[] currentPoints = new Vector2[pointsCount];
            for (int i = 0; i < pointsCount; i++)
            {
                angle = i * 360f / (pointsCount - 1f);
                // The horizontal radius uses the left factor strictly between 90 and 270 degrees
                // and the right factor otherwise. With no current dynamic device, the factor falls
                // back to 0 and the axis collapses.
                normalizedRoll = Mathf.Cos(angle * Mathf.Deg2Rad) * (angle > 90 && angle < 270 ? MotionVR_Manager.CurrentDynamicPlatformDevice?.FactorLeft ?? 0 : MotionVR_Manager.CurrentDynamicPlatformDevice?.FactorRight ?? 0);
                // The vertical radius uses the front factor strictly between 0 and 180 degrees and
                // the rear factor otherwise, so each quadrant is a quarter ellipse with its own
                // pair of radii. For example, with front 0.5 the 90 degree point is (0,0.5).
                normalizedPitch = Mathf.Sin(angle * Mathf.Deg2Rad) * (angle > 0 && angle < 180 ? MotionVR_Manager.CurrentDynamicPlatformDevice?.FactorFront ?? 0 : MotionVR_Manager.CurrentDynamicPlatformDevice?.FactorRear ?? 0);
                // This applies the same [-1,1] to [0,1] remap as the cursor, so (0,0.5) lands at
                // (0.5,0.75) and the outline shares the cursor's coordinates.
                currentPoints[i] = (new Vector2(normalizedRoll, normalizedPitch) + Vector2.one) / 2f;
            }
            lineRenderer.Points = currentPoints;
        }

        /// <summary>
        /// Like the other setters, this writes to the manager only when the value differs, so the
        /// echo from Update's widget writes reassigns nothing.
        /// </summary>
        public void ToggleManualControl(bool value)
        {
            if (MotionVR_Manager.ManualControlEnabled != value)
            {
                MotionVR_Manager.ManualControlEnabled = value;
            }
        }
        public void ToggleFlexibleMode(bool value)
        {
            if (MotionVR_Manager.FlexibleModeEnabled != value)
            {
                MotionVR_Manager.FlexibleModeEnabled = value;
            }
        }
        public void SetRearFactor(float value)
        {
            if (MotionVR_Manager.FactorRear != value)
            {
                MotionVR_Manager.FactorRear = value;
            }
        }
        public void SetFrontFactor(float value)
        {
            if (MotionVR_Manager.FactorFront != value)
            {
                MotionVR_Manager.FactorFront = value;
            }
        }
        public void SetLeftFactor(float value)
        {
            if (MotionVR_Manager.FactorLeft != value)
            {
                MotionVR_Manager.FactorLeft = value;
            }
        }
        public void SetRightFactor(float value)
        {
            if (MotionVR_Manager.FactorRight != value)
            {
                MotionVR_Manager.FactorRight = value;
            }
        }
        public void SetBottomFactor(float value)
        {
            if (MotionVR_Manager.FactorBottom != value)
            {
                MotionVR_Manager.FactorBottom = value;
            }
        }
        public void SetTopFactor(float value)
        {
            if (MotionVR_Manager.FactorTop != value)
            {
                MotionVR_Manager.FactorTop = value;
            }
        }
        /// <summary>
        /// Reads the slider position instead of an argument and maps 0..1 linearly onto 0.1..1.5,
        /// so a position of 0.5 stores 0.8.
        /// </summary>
        public void SetFlexibleModeSmoothness()
        {
            StaticVR_Manager.SetFlexibleModeSmoothness(Mathf.Lerp(0.1f, 1.5f, FlexibleModeSmoothnessSlider.normalizedValue));
        }
    }
}
