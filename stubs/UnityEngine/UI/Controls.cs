// Stand-in for the Unity engine's UI controls (Button, Slider, Toggle) with Unity's event rules:
// a press acts only on an active, interactable control; value and isOn notify only on change.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public bool interactable { get; set; } = true;
        public bool isPointerInside { get; private set; }
        public virtual bool IsInteractable() => interactable;
        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;
    }

    public class Button : Selectable, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A click as the user makes it: invokes onClick when the button is active and interactable.
        public void Press() { if (IsActive() && IsInteractable()) onClick.Invoke(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, ISubmitHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        bool on;
        public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }

        // A click as the user makes it: flips isOn when the toggle is active and interactable.
        public void Press() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        float min, max = 1, val;
        bool whole;

        public float minValue { get => min; set { if (min != value) { min = value; Set(val); } } }
        public float maxValue { get => max; set { if (max != value) { max = value; Set(val); } } }
        public bool wholeNumbers { get => whole; set { if (whole != value) { whole = value; Set(val); } } }
        public virtual float value { get => val; set => Set(value); }
        public float normalizedValue
        {
            get => Mathf.Approximately(min, max) ? 0 : Mathf.InverseLerp(min, max, val);
            set => this.value = Mathf.Lerp(min, max, value);
        }

        protected virtual void Set(float input)
        {
            float v = Mathf.Clamp(input, min, max);
            if (whole) v = (float)System.Math.Round(v);
            if (v == val) return;
            val = v;
            onValueChanged.Invoke(v);
        }
    }
}
