using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LorreNix.Parameters;

/// <summary>
/// The tunnel's control panel: the speed and rotation sliders drive Variables, play/pause stops
/// scaled time, the opacity slider holds the tunnel's opacity, and the direction buttons pick the
/// flow direction (the selected one is shown as not interactable).
/// </summary>
public class UIManagerTunnel : MonoBehaviour
{
    public static UIManagerTunnel instance;

    public SliderBlock OpacitySlider, SpeedSlider, RotationSlider;
    public List<Button> DirectionButtons = new List<Button>();

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        SpeedSlider.slider.onValueChanged.AddListener(value => Variables.instance.ScrollingSpeed = value);
        RotationSlider.slider.onValueChanged.AddListener(value => Variables.instance.Rotation = value);
        foreach (Button button in DirectionButtons)
            button.onClick.AddListener(() => OnDirectionButtonClick(button));
    }

    public void SwitchPlayPause()
    {
        Time.timeScale = Time.timeScale == 0f ? 1f : 0f;
    }

    public void OnDirectionButtonClick(Button selected)
    {
        foreach (Button button in DirectionButtons)
            button.interactable = button != selected;
    }
}
