using System.Collections;
using UnityEngine;

/// <summary>Turns the flow's speed or rotation to the opposite direction, over a second.</summary>
public class TunnelManager : MonoBehaviour
{
    public static TunnelManager instance;

    public float reverseDuration = 1f;

    private void Awake()
    {
        instance = this;
    }

    public IEnumerator ReverseSpeed()
    {
        yield return Reverse(UIManagerTunnel.instance.SpeedSlider);
    }

    public IEnumerator ReverseRotation()
    {
        yield return Reverse(UIManagerTunnel.instance.RotationSlider);
    }

    private IEnumerator Reverse(LorreNix.Parameters.SliderBlock sliderBlock)
    {
        float from = sliderBlock.GetValue();
        for (float t = 0; t < reverseDuration; t += Time.deltaTime)
        {
            sliderBlock.SetValue(Mathf.Lerp(from, -from, t / reverseDuration));
            yield return null;
        }
        sliderBlock.SetValue(-from);
    }
}
