/*
 * Skill asset holding display text, icon, effect and cast VFX names, costs, radius, cooldown, base
 * experience and a per-level effect multiplier.
 */
using UnityEngine;

[System.Serializable]
public class StaticSkillData : ScriptableObject
{
    public string skillName;
    public Sprite icon;
    public string description;
    public string vfxName;

    public int manaCost = 1;
    public int baseEffectValue;
    public float effectRadius;
    public float cooldown;
    public int baseExp = 200;
    public float effectValueMultiplierPerLevel = 0.1f;
    public GameObject effectShape;
    public string castVfxName;
}
