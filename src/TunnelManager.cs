using System.Collections;
using System.Collections.Generic;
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

    // The end value of each reversal under way: another reversal of the same slider turns it back
    // and ends the first.
    private readonly Dictionary<LorreNix.Parameters.SliderBlock, float> _targets = new Dictionary<LorreNix.Parameters.SliderBlock, float>();

    private IEnumerator Reverse(LorreNix.Parameters.SliderBlock sliderBlock)
    {
        float from = sliderBlock.GetValue();
        float to = _targets.TryGetValue(sliderBlock, out float running) ? -running : -from;
        _targets[sliderBlock] = to;
        for (float t = 0; t < reverseDuration; t += Time.deltaTime)
        {
            sliderBlock.SetValue(Mathf.Lerp(from, to, t / reverseDuration));
            yield return null;
            if (_targets[sliderBlock] != to)
                yield break;
        }
        sliderBlock.SetValue(to);
        _targets.Remove(sliderBlock);
    }
}
