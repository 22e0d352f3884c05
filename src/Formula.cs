/*
 * Static game formulas: experience curves, drop amounts, stat growth, attack and move speed from
 * CombatData and FloatStat values, damage multipliers, sprite sorting order and audio volume
 * conversion. The methods are pure except SortRenderers and UpdateRendererMaterial, which change
 * renderers in place. GetAttackInterval builds on GetAttackSpeed, which builds on
 * GetAttackSpeedMultiplier.
 */
using UnityEngine;

public class Formula
{    
    public static int GetEquipmentExpToNextLevel(int currentLevel)
    {
        // The square is truncated to int before multiplying, so level 3 gives 9 * 5 = 45.
        return (int)Mathf.Pow(currentLevel, 2.0f) * 5;
    }

    public static int GetEffectValue(int baseValue, int level, float growthMultiplier)
    {
        // Linear growth over the base for each level above 1: base 10, level 3, growth 0.5 gives
        // 10 + floor(10 * 2 * 0.5) = 20.
        return baseValue + Mathf.FloorToInt(baseValue * (level - 1) * growthMultiplier);
    }

    public static int ExpToNextLevel(int currentLevel)
    {
        // Level 4 gives 4^1.5 = 8, so 400; the curve below halves this to 200.
        return Mathf.FloorToInt(Mathf.Pow(currentLevel, 1.5f) * 50);
    }

    public static int MewExpToNextLevel(int currentLevel)
    {
        return Mathf.FloorToInt(Mathf.Pow(currentLevel, 1.5f) * 25);
    }

    public static int GetExpDropAmount(int currentLevel, int baseDropAmount, float multiplier)
    {
        // Level 4, multiplier 1.5, base 10 gives floor(8 * 10) = 80.
        return Mathf.FloorToInt(Mathf.Pow(currentLevel, multiplier) * baseDropAmount);
    }

    public static int GetGoldDropAmount(int currentLevel, int baseDropAmount)
    {
        // Gold steps up every ten levels: level 15 gives ceil(1.5) = 2 times the base, and level 0
        // gives 0.
        return Mathf.CeilToInt(currentLevel / 10.0f) * baseDropAmount;
    }

    public static float GetAttackSpeedMultiplier(CombatData data)
    {
        // Both stats are percentages, so 100 + 50 gives 1.5.
        return (data.baseAttackSpeed.Value + data.increasedAttackSpeed.Value) * 0.01f;
    }

    public static float GetMoveSpeedMultiplier(FloatStat ms)
    {
        // A zero base would divide by zero, so it counts as no change.
        if (ms.baseValue == 0.0f) {
            return 1.0f;
        }
        return ms.Value / ms.baseValue;
    }
    
    public static float GetAttackSpeed(CombatData data)
    {
        // Attacks per second: a multiplier of 1.5 over a base attack time of 1.5 gives 1, so the
        // interval below is 1 second.
        return GetAttackSpeedMultiplier(data) / data.baseAttackTime.Value;
    }
    
    public static float GetAttackInterval(CombatData data)
    {
        return 1.0f / GetAttackSpeed(data);
    }
    
    public static int GetStatValue(int baseValue, float multiplier, int level)
    {
        if (level <= 1) {
            return baseValue;
        }            
        // The growth rate drops by 0.01 per full ten levels (integer division) and never goes
        // below 0.01: multiplier 0.5 at level 12 gives 0.49.
        float offset = Mathf.Max(0.01f, multiplier - (0.01f * ((level - 1) / 10)));
        // Each level compounds on the previous one by recursion, rounding away from zero: base 100
        // with multiplier 0.5 gives 150 at level 2 and 225 at level 3.
        if (baseValue > 0) {
            return Mathf.CeilToInt((1.0f + offset) * GetStatValue(baseValue, multiplier, level - 1));
        } else {
            return Mathf.FloorToInt((1.0f + offset) * GetStatValue(baseValue, multiplier, level - 1));
        }
    }
    
    /// <summary>
    /// This function gets the sorting order to be applied for the given y-coordinate
    /// </summary>
    public static int GetSortingOrder(float y)
    {
        // Higher y gives a lower order, so objects further up are drawn behind: y 1.234 gives
        // -123.
        return (int)(y * -100);
    }
    
    /// <summary>
    /// This function sorts the given sprite renderers' sorting order by its local position
    /// </summary>
    public static void SortRenderers(SpriteRenderer[] renderers, Vector3 position, int offset = 0)
    {
        foreach (var renderer in renderers) {
            // Every renderer gets the same order, taken from position.y plus offset.
            renderer.sortingOrder = Formula.GetSortingOrder(position.y) + offset;
        }
    }

    public static float GetTellCircleScaleFactor(float attackRange)
    {
        // Range 1.5 gives 3.
        return attackRange / 0.5f;
    }

    public static float GetDamageResist(int resistance)
    {
        // Equals (100 - resistance) / 100: 25 gives 0.75, -100 doubles damage to 2, and 100 gives
        // 0.
        return (200 - (resistance + 100)) / 100.0f;
    }

    public static float GetDamageBuff(int buff)
    {
        // 50 gives 1.5, and -100 gives 0.
        return (buff + 100) * 0.01f;
    }
    
    public static void UpdateRendererMaterial(ref SpriteRenderer[] renderers)
    {
        for (int i = 0; i < renderers.Length; i++) {
            var r = renderers[i];
            r.sharedMaterial = Game.instance.staticGameData.values.materials.enemyBodySpriteMaterial;
            // The black tint keeps each renderer's own alpha.
            r.color = new Color(0, 0, 0, r.color.a);
        }
    }

    /// <summary>
    /// Calculates the defence regeneration rate based on maximum defence points
    /// The higher the maximum defence, the lower its regeneration rate
    /// </summary>
    public static int GetDefenceRegenRate(int maxDefence)
    {
        const float Percent = 0.1f;
        const float DefaultMulti = 0.1f;

        // maxDefence / 100 is integer division, so the divisor rises by 0.1 per full hundred: 250
        // gives 1.2, and 0.1 * 250 / 1.2 rounds to 21; the result is never below 1.
        var increase = 1.0f + ((maxDefence / 100) * Percent);
        return Mathf.Max(1, Mathf.RoundToInt(DefaultMulti * maxDefence / increase));
    }

    public static int GetSkillUpgradeCost(int baseValue, int growthValue, int level)
    {
        // Base 100, growth 50, level 3 gives 200.
        return baseValue + (level - 1) * growthValue;
    }

    public static int GetSkillEffectValue(int value, int valuePerLevel, int level)
    {
        return value + valuePerLevel * (level - 1);
    }

    public static float LinearToDecibel(float t, float rate = 20.0f)
    {
        if (t < float.Epsilon) {
            // Inputs below float.Epsilon, including zero and negatives, map to -144 instead of
            // taking the log of zero.
            return -144.0f;
        } {
            // A volume of 0.5 with the default rate gives about -6.02.
            return Mathf.Log10(t) * rate;
        }
    }
}
