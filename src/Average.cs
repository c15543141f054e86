using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps at most _maxCount values, newest last. T must support +, and * and / by a float, at run
/// time through dynamic.
/// </summary>
public class Average<T>
{
    public delegate float ParametricCoefficient(int index, int count);

    protected List<T> _values = new List<T>();
    protected int _maxCount = 10000;

    public Average() { }
    public Average(int maxCount)
    {
        _maxCount = maxCount;
    }

    public virtual void Clear()
    {
        _values.Clear();
    }

    public virtual void AddValue(T value)
    {
        _values.Add(value);
        // The oldest values are dropped first.
        while (_values.Count > _maxCount)
        {
            _values.RemoveAt(0);
        }
    }

    public virtual T GetAverage(int maxCount = -1)
    {
        return GetParametricSmoothAvg((index, count) =>
        {
            return 1f;
        }, maxCount);
    }

    /// <summary>
    /// Newer values weigh more: with three values the weights are 3, 2, 1 from newest, so the
    /// result is (3·newest + 2·middle + oldest) / 6.
    /// </summary>
    public virtual T GetLinearSmoothAvg(int maxCount = -1)
    {
        return GetParametricSmoothAvg((index, count) =>
        {
            return count - index;
        }, maxCount);
    }

    public virtual T GetParametricSmoothAvg(ParametricCoefficient getCoefficent, int maxCount = -1)
    {

        // value weight count should not exceed raw values count and pre-defined limit ${maxCount}.
        int valueWeightCount = maxCount > 0 ? Mathf.Min(maxCount, _values.Count) : _values.Count;
        int valuesLimitCount = _maxCount > 0 ? Mathf.Min(_maxCount, _values.Count) : _values.Count;
        // Only the newest count values are averaged; index 0 passed to the coefficient is the
        // newest.
        int count = Mathf.Min(valueWeightCount, valuesLimitCount);

        T sum = default(T);

        float coefficientSum = 0.0f;
        for (int i = 0; i < count; i++)
        {
            // get the coefficient dynamically
            float coefficient = getCoefficent(i, count);

            coefficientSum += coefficient;
            try
            {
                // since operators are not overridable on T, we must cast T to dynamic.
                sum = sum + coefficient * (dynamic)_values[_values.Count - i - 1];
            }
            catch (Exception e)
            {
                // For debugging
                Debug.LogError(e.Message + " - Trying to acess the value at " + (_values.Count - i - 1) + " from an array of length " + _values.Count + " - " + count);
            }
        }
        // With no values coefficientSum is 0 and the default value is returned.
        return coefficientSum == 0f ? default(T) : (T)((dynamic)sum / coefficientSum);
    }
}
