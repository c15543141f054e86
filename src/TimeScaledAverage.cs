using System;
using System.Collections.Generic;

// A version of the "Average" class that smooths the result,
// where the more recently added values have a greater weighting than older values.
public class TimeScaledAverage<T> : Average<T>
{
    protected List<DateTime> _times = new List<DateTime>();

    public TimeScaledAverage()
    {

    }
    public TimeScaledAverage(int maxCount) : base(maxCount)
    {
    }

    public delegate float ParametricTimeCoefficient(float seconds, float totalDuration);

    public override void Clear()
    {
        base.Clear();
        _times.Clear();
    }

    public override void AddValue(T value)
    {
        // Both lists are trimmed together, so index i in _values and _times always refers to the
        // same sample.
        _values.Add(value);
        _times.Add(DateTime.Now);
        while (_values.Count > _maxCount)
        {
            _values.RemoveAt(0);
            _times.RemoveAt(0);
        }
    }

    public T GetAverage(float duration)
    {
        return GetParametricSmoothAvg((seconds, totalDuration) =>
        {
            return 1f;
        },
            duration);
    }

    public T GetLinearSmoothAvg(float duration)
    {
        return GetParametricSmoothAvg((seconds, totalDuration) =>
        {
            // Weight falls linearly with age. With a 2 s window, a 0.5 s old sample weighs 0.75
            // and a 1.5 s old one weighs 0.25.
            return (1f - (seconds / totalDuration));
        },
            duration);
    }

    public virtual T GetParametricSmoothAvg(ParametricTimeCoefficient getCoefficent, float duration)
    {
        T result = default(T);
        float divider = 0f;
        // Walks newest to oldest. Times are appended in call order, so the first sample at or past
        // the window means every older one is too.
        for (int index = (_values.Count - 1); index >= 0; index -= 1)
        {
            float sec = (float)(DateTime.Now - _times[index]).TotalSeconds;
            if (sec >= duration)
            {
                break;
            }
            float coef = getCoefficent(sec, duration);
            divider += coef;
            result += coef * (dynamic)_values[index];
        }
        // With no sample in the window the default value is returned, as Average does with no values.
        return divider == 0f ? default(T) : (dynamic)result / divider;
    }
}
