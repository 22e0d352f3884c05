/*
 * Integer stat: base plus each modifier's contribution from the base, then clamped. Base 10 with a
 * flat 3 and a multiply 0.25 (ceiling of 2.5 is 3) gives 16.
 */
using UnityEngine;

public class IntStat : Stat<int>
{
    protected override int GetModifiedStatValue()
    {
        var modifiedbaseValue = baseValue;

        for (int i = 0; i < modifiers.Count; i++)
        {
            modifiedbaseValue += modifiers[i].GetModifierValue(baseValue);
        }

        return Mathf.Clamp(modifiedbaseValue, _minValue, _maxValue);
    }

    public IntStat(int baseValue, int minValue = int.MinValue, int maxValue = int.MaxValue) : base(baseValue, minValue, maxValue)
    {
    }
}
