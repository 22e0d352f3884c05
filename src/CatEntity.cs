using Persistent;
using UnityEngine;

/// <summary>
/// Initialize must run before any other member, since they all dereference m_CatData.
/// </summary>
public class CatEntity : IEntity
{
    private const int EXTRA_POINTS_PER_LEVEL = 2;

    #region Member Variables

    private CatData m_CatData;

    private CatQuest.Data.Static.CatLevelData m_CurrentLevelData;

    #endregion

    public CatEntity()
    {
    }

    #region Accessors / Mutators

    public CatData data { get { return m_CatData; } }

    public CatQuest.Data.Static.CatLevelData currentLevelData { get { return m_CurrentLevelData; } }

    #endregion

    #region Member Functions

    /// <summary>
    /// Sets the entity's cat data.
    /// </summary>
    public void Initialize(CatData catData)
    {
        m_CatData = catData;

        // Cached per level; AddXp replaces it on each level-up.
        m_CurrentLevelData = CatQuest.Data.Static.CatLevelData.Get(m_CatData.stats.level);
    }

    public void RestoreHp()
    {
        m_CatData.stats.hp = m_CatData.stats.maxhp;
    }

    /// <summary>
    /// Determines whether this instance is at the max level.
    /// </summary>
    /// <returns><c>true</c> if this instance is at the max level; otherwise, <c>false</c>.</returns>
    public bool IsMaxLevel()
    {
        return CatQuest.Data.Static.CatLevelData.MaxLevel <= m_CatData.stats.level;
    }

    /// <summary>
    /// Determines whether this instance is alive.
    /// </summary>
    /// <returns><c>true</c> if this instance is alive; otherwise, <c>false</c>.</returns>
    public bool IsAlive()
    {
        return m_CatData.stats.hp > 0;
    }

    /// <summary>
    /// Takes damage.
    /// </summary>
    public void TakeDamage(int amount)
    {
        // Subtract first and clamp result.
        int newHp = m_CatData.stats.hp - amount;

        m_CatData.stats.hp = Mathf.Max(newHp, 0);
    }

    /// <summary>
    /// Adds to int stat.
    /// </summary>
    private void AddIntStat(ref int statRef, int amount)
    {
        // Spending more than the unspent points is ignored as a whole, not partly applied.
        if (amount > extraStatPoints)
        {
            return;
        }

        int newValue = statRef + amount;

        // Value must be greater than 0.
        if (newValue <= 0)
        {
            Debug.LogWarning("Invalid value.");
            return;
        }

        // Update the stat.
        statRef = newValue;

        // Decrement the remaining bonus points.
        extraStatPoints -= amount;

        // Spending the last point clears the level-up flag.
        if (extraStatPoints <= 0)
        {
            extraStatPoints = 0;
            wasLeveledUp = false;
        }
    }

    /// <summary>
    /// Adds to HP.
    /// </summary>
    /// <param name="amount">Amount.</param>
    public void AddHp(int amount)
    {
        // Raises only the maximum; current hp stays until RestoreHp.
        AddIntStat(ref m_CatData.stats.maxhp, amount);
    }

    /// <summary>
    /// Adds to the physical damage stat.
    /// </summary>
    /// <param name="amount">Amount.</param>
    public void AddPDmg(int amount)
    {
        AddIntStat(ref m_CatData.stats.pdmg, amount);
    }

    /// <summary>
    /// Adds experience points.
    /// </summary>
    public void AddXp(int amount)
    {
        // Ignore invalid amounts.
        if (amount <= 0)
        {
            return;
        }

        int newXp = m_CatData.stats.xp + amount;

        // One grant can cross several levels. Example: xp 50 + 180 = 230; with nextXp 100 then
        // 120, 230 becomes 130, then 10. Two levels are gained, xp is stored as 10 and 4 points
        // are added.
        while (true)
        {
            // If Get found no data for the new level, stats.xp is not written and the surplus is
            // lost.
            if (m_CurrentLevelData == null)
            {
                Debug.LogWarning("Missing data.");
                break;
            }

            int nextXp = m_CurrentLevelData.nextXp;

            // Check if the remaining XP is less than the next level.
            if (newXp < nextXp)
            {
                m_CatData.stats.xp = newXp;
                break;
            }
            // We're at the max level.
            else if (IsMaxLevel())
            {
                // At max level xp is capped at nextXp and the surplus is discarded.
                m_CatData.stats.xp = nextXp;
                break;
            }

            // Subtract the needed amount to level up.
            newXp -= nextXp;

            // Level up.
            m_CatData.stats.level += 1;

            // Set the next level data.
            m_CurrentLevelData = CatQuest.Data.Static.CatLevelData.Get(m_CatData.stats.level);

            wasLeveledUp = true;

            // Points accumulate across level-ups until spent.
            extraStatPoints += EXTRA_POINTS_PER_LEVEL;
        }
    }

    #endregion

    #region IEntity Implementation

    public bool wasLeveledUp { get; private set; }

    public int extraStatPoints { get; private set; }

    public override string ToString()
    {
        return string.Format("[CatEntity: catData={0}]", data);
    }

    #endregion
}
