/*
 * Modifier that adds a fixed amount whatever the base value is; the float overload returns the
 * same integer amount.
 */
using UnityEngine;

public class FlatStatModifier : StatModifier
{
    int modifierValue;

    public FlatStatModifier(int modifierValue)
    {
        this.modifierValue = modifierValue;
    }

    public override int GetModifierValue(int baseValue)
    {
        return modifierValue;
    }

    public override float GetModifierValue(float baseValue)
    {
        return modifierValue;
    }
}
