/*
 * A slider whose fill grows from an offset point instead of from its minimum. leftFill covers
 * value-to-offset when the value is below it, and rightFill covers offset-to-value when above.
 * RecomputeOffsetPercentage pins both fills' inner edges at the offset's position in the range.
 * UpdateColorFromValue moves their outer edges and picks which one shows. The overridden value and
 * range setters call one of these so the fills keep up.
 */
using UnityEngine;
using UnityEngine.Events;
using LorreNix.Parameters;

public class OffsetSliderBlock : SliderBlock
{
    [SerializeField]
    private float _offsetValue;
    private float _offsetPercentage;

    public RectTransform leftFill;
    public RectTransform rightFill;

    public float offsetValue
    {
        get { return _offsetValue; }
        set
        {
            _offsetValue = Mathf.Clamp(value, GetMinValue(), GetMaxValue());
            RecomputeOffsetPercentage();
        }
    }

    private void Start()
    {
        UpdateColorFromValue(GetValue());
    }

    public override void SetSliderValue(float value)
    {
        UpdateColorFromValue(value);
        base.SetSliderValue(value);
    }

    public virtual void UpdateColorFromValue(float value)
    {
        // Update the color
        if (value < offsetValue)
        {
            rightFill.gameObject.SetActive(false);
            // With range 0–10, offset 5 and value 2, InverseLerp gives 0.2, so leftFill spans
            // anchors 0.2 to 0.5.
            float percentageValueLeftToOffset = Mathf.InverseLerp(GetMinValue(), GetMaxValue(), value);
            leftFill.anchorMin = new Vector2(percentageValueLeftToOffset, leftFill.anchorMin.y);
        }
        else if (value > offsetValue)
        {
            leftFill.gameObject.SetActive(false);
            float percentageValueRightToOffset = Mathf.InverseLerp(GetMinValue(), GetMaxValue(), value);
            rightFill.anchorMax = new Vector2(percentageValueRightToOffset, rightFill.anchorMax.y);
        }
        else
        {
            leftFill.gameObject.SetActive(false);
            rightFill.gameObject.SetActive(false);
        }

        // Update the activation state
        leftFill.gameObject.SetActive(value < offsetValue);
        rightFill.gameObject.SetActive(value > offsetValue);
    }
    
    public override void SetValue (float value)
    {
        UpdateColorFromValue(value);
        base.SetValue (value);
    }

    public override void SetMinValue (float value)
    {
        base.SetMinValue (value);
        RecomputeOffsetPercentage();
    }

    public override void SetMaxValue (float value)
    {
        base.SetMaxValue (value);
        RecomputeOffsetPercentage();
    }

    public override void SetMinPercentageValue (float value)
    {
        base.SetMinPercentageValue (value);
        RecomputeOffsetPercentage();
    }

    public override void SetMaxPercentageValue (float value)
    {
        base.SetMaxPercentageValue (value);
        RecomputeOffsetPercentage();
    }

    protected virtual void RecomputeOffsetPercentage()
    {
        _offsetPercentage = Mathf.InverseLerp(GetMinValue(), GetMaxValue(), _offsetValue);
        leftFill.anchorMax = new Vector2(_offsetPercentage, leftFill.anchorMax.y);
        rightFill.anchorMin = new Vector2(_offsetPercentage, rightFill.anchorMin.y);
        UpdateColorFromValue(GetValue());
    }

    private void OnValidate()
    {
        // RecomputeOffsetPercentage writes to both fills, so editor validation stops here until
        // both are assigned.
        if (leftFill == null || rightFill == null)
        {
            return;
        }
        _offsetValue = Mathf.Clamp(_offsetValue, GetMinValue(), GetMaxValue());
        RecomputeOffsetPercentage();
    }
}
