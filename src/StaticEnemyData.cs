/*
 * Stores one enemy type's base stats, drop values and per-level multipliers in a ScriptableObject,
 * with no logic of its own. The Skill entries list skill ids with a level, interval and delay. The
 * two behaviour strings default to "wander" and "hostile".
 */
using System;

using System.Xml.Serialization;

using UnityEngine;

[Serializable]
public class StaticEnemyData : ScriptableObject
{
    [System.Serializable]
    public struct Skill
    {
        public string id;
        public int level;
        public float interval;
        public float delay;
    }

    //  meta info
    public string enemyId;
    public string enemyName;
    public GameObject enemyPrefab;
    public float moveSpeed = 1f;
    public float baseAttackTime = 1.7f;

    //  stats
    public int baseHealth;
    public int baseDefence;
    public int baseAttack;
    public int baseMagic;
    /// <summary>
    /// baseAttackSpeed defaults to 100. increasedAttackSpeed has no initializer, so it starts at 0.
    /// </summary>
    public int baseAttackSpeed = 100;
    public int increasedAttackSpeed;

    public int basePhysicalResistance;
    public int baseMagicalResistance;
    public int baseExpDrop;
    public int baseGoldDrop;
    public int numberExpOrbsDropped = 1;
    public int numberGoldOrbsDropped = 1;

    /// <summary>
    /// Each per-level multiplier defaults to 0.2 until the asset sets it.
    /// </summary>
    public float healthMultiplierPerLevel = .2f;
    public float defenceMultiplierPerLevel = .2f;
    public float attackMultiplierPerLevel = .2f;
    public float magicMultiplierPerLevel = .2f;
    public float attackSpeedMultiplierPerLevel = .2f;
    public float expDropMultiplierPerLevel = .2f;
    public float goldDropMultiplierPerLevel = .2f;

    //  behaviour
    public string behaviourLowLOD = "wander";
    public string behaviourHighLOD = "hostile";

    public Skill[] skills;

    public float size = 1f;
}
