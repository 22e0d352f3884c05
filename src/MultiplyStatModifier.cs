/*
 * Modifier that adds a fraction of the base value; the integer overload rounds up, so 0.25 of base
 * 10 gives 3.
 */
using UnityEngine;

public class MultiplyStatModifier : StatModifier
{
    float modifierValue;

    public MultiplyStatModifier(float modifierValue)
    {
        this.modifierValue = modifierValue;
    }

    public override int GetModifierValue(int baseValue)
    {
        return Mathf.CeilToInt((modifierValue * baseValue));
    }

    public override float GetModifierValue(float baseValue)
    {
        return (modifierValue * baseValue);
    }
}
