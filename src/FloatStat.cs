/*
 * Float stat whose value is the base plus each modifier's contribution, each computed from the
 * unmodified base, then clamped to the min and max.
 */
using UnityEngine;

public class FloatStat : Stat<float>
{
    protected override float GetModifiedStatValue()
    {
        var modifiedbaseValue = baseValue;

        for (int i = 0; i < modifiers.Count; i++)
        {
            modifiedbaseValue += modifiers[i].GetModifierValue(baseValue);
        }

        return Mathf.Clamp(modifiedbaseValue, _minValue, _maxValue);
    }

    public FloatStat(float baseValue, float minValue = float.MinValue, float maxValue = float.MaxValue) : base(baseValue, minValue, maxValue)
    {
    }
}
