// What a hit or skill changed: deltas of health and defence for each side.
public struct CombatResult
{
    public int health;
    public int defence;
}

public class CombatSummary
{
    public CombatResult source;
    public CombatResult target;
}
