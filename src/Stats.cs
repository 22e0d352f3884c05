/*
 * Groups named integer and float stats; the empty constructor assigns none of them, so every field
 * starts null.
 */
using UnityEngine;
public class Stats
{
    public IntStat attack;
    public IntStat health;
    public IntStat defence;
    public IntStat magic;
    public FloatStat moveSpeed;
    public IntStat increasedAttackSpeed;
    public IntStat physicalResistance;
    public IntStat magicResistance;
    public FloatStat size;

    public IntStat physicalBuff;
    public IntStat magicalBuff;

    public Stats()
    {
    }

}
