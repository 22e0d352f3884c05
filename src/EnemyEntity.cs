using UnityEngine;

public class EnemyEntity : IEntity
{
    Persistent.EnemyData m_Data;

    public Persistent.EnemyData data { get { return m_Data; } }

    public void Initialize(Persistent.EnemyData data)
    {
        m_Data = data;
    }

    public bool IsAlive()
    {
        // Zero hit points counts as dead, and TakeDamage never stores less than zero.
        return 0 < m_Data.stats.hp;
    }

    public void TakeDamage(int amount)
    {
        var hp = m_Data.stats.hp - amount;
        // Clamps at zero, so hp 5 taking 8 damage stores 0, not -3.
        m_Data.stats.hp = Mathf.Max(hp, 0);
    }
}
