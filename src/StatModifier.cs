/// <summary>
/// Default modifier adds the whole base value; subclasses override both overloads.
/// </summary>
public class StatModifier
{
    public StatModifier()
    {
    }
    public virtual int GetModifierValue(int baseValue)
    {
        return baseValue;
    }

    public virtual float GetModifierValue(float baseValue)
    {
        return baseValue;
    }
}
