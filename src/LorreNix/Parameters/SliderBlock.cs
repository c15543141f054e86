using UnityEngine;
using UnityEngine.UI;

namespace LorreNix.Parameters
{
    /// <summary>
    /// A slider with its bounds and value, set by the user or by code (InputManager).
    /// </summary>
    public class SliderBlock : MonoBehaviour
    {
        public Slider slider;

        protected virtual void Awake()
        {
            slider.onValueChanged.AddListener(SetSliderValue);
        }

        public float GetValue() { return slider.value; }
        public float GetMinValue() { return slider.minValue; }
        public float GetMaxValue() { return slider.maxValue; }

        /// <summary>Called when the slider moves (OffsetSliderBlock redraws its fills).</summary>
        public virtual void SetSliderValue(float value) { }

        public virtual void SetValue(float value) { slider.value = value; }
        public virtual void SetMinValue(float value) { slider.minValue = value; }
        public virtual void SetMaxValue(float value) { slider.maxValue = value; }

        /// <summary>Sets the minimum at a percentage (0 to 100) of the current range.</summary>
        public virtual void SetMinPercentageValue(float value)
        {
            SetMinValue(Mathf.Lerp(GetMinValue(), GetMaxValue(), value / 100f));
        }

        /// <summary>Sets the maximum at a percentage (0 to 100) of the current range.</summary>
        public virtual void SetMaxPercentageValue(float value)
        {
            SetMaxValue(Mathf.Lerp(GetMinValue(), GetMaxValue(), value / 100f));
        }
    }
}
