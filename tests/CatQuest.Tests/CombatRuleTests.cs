/*
 * Fighter is a bare ICombatEntity whose only data is its CombatData, starting at 100 health and 0
 * defence. Melee damage goes through CombatManager_v2's non-public ResolveCombat, called by
 * reflection on a fresh component, and the asserts then read the target's data. Skill damage goes
 * through a DamageEffect, and its result is taken from the SKILL_RESOLVED event published on
 * Game.gameStream. The last test shows a Collectible and resets it at once.
 */
using System.Collections.Generic;
using System.Reflection;
using UniRx;
using UnityEngine;
using Xunit;

// Damage: a melee hit (CombatManager_v2) and a damage skill (EffectManager): buff and resistance scale it,
// defence absorbs first, and a hit always does at least 1. A collected orb goes back to its pool hidden.
public class CombatRuleTests
{
    /// <summary>
    /// Every member but GetCombatData gives null, zero or nothing, so these tests set values only
    /// through the combat data.
    /// </summary>
    class Fighter : ICombatEntity
    {
        public CombatData data = new CombatData { currentHealth = new IntReactiveProperty(100), currentDefence = new IntReactiveProperty(0) };
        public BodyTint bodyTint => null;
        public CombatData GetCombatData() => data;
        public Collider2D GetHitbox() => null;
        public Vector3 GetPosition() => Vector3.zero;
        public Stats GetStats() => null;
        public Attack GetAttack() => null;
        public void Knockback(Vector3 direction) { }
        public void Win() { }
        public void Lose() { }
    }

    /// <summary>
    /// Each call adds a new CombatManager_v2 on its own GameObject and resolves one event from
    /// source to target.
    /// </summary>
    static void Melee(Fighter source, Fighter target)
    {
        var manager = new GameObject("combat").AddComponent<CombatManager_v2>();
        typeof(CombatManager_v2).GetMethod("ResolveCombat", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(manager, new object[] { new CombatEvent { source = source, target = target } });
    }

    [Fact]
    public void MeleeIsScaledByBuffAndResistanceAndDefenceAbsorbsFirst()
    {
        var source = new Fighter();
        source.data.attack.baseValue = 21;
        source.data.physicalBuff.baseValue = 50;
        var target = new Fighter();
        target.data.physicalResistance.baseValue = 20;
        target.data.currentDefence.Value = 5;
        Melee(source, target);                       // floor(21 * 1.5 * 0.8) = 25: 5 to defence, 20 to health
        Assert.Equal(0, target.data.currentDefence.Value);
        Assert.Equal(80, target.data.currentHealth.Value);
    }

    [Fact]
    public void MeleeAlwaysDoesAtLeastOne()
    {
        var source = new Fighter();
        source.data.attack.baseValue = 1;
        var target = new Fighter();
        target.data.physicalResistance.baseValue = 90; // floor(0.1) = 0, raised to 1
        Melee(source, target);
        Assert.Equal(99, target.data.currentHealth.Value);
    }

    [Fact]
    public void SkillDamageGrowsWithSkillLevelAndMagic()
    {
        var manager = new GameObject("effects").AddComponent<EffectManager>();
        typeof(EffectManager).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, null);
        var effect = new DamageEffect { value = 100, valuePerLevel = 20 };
        // The Skill is built and then dropped, but the 140 % in the expected numbers depends on
        // building it at level 3 with this effect.
        new Skill(new StaticSkillData_v2 { effects = new List<Effect> { effect } }, 3); // 100 + 2 * 20 = 140 %
        var source = new Fighter();
        source.data.magic.baseValue = 30;
        source.data.magicalBuff.baseValue = 10;
        var target = new Fighter();
        target.data.magicalResistance.baseValue = 50;
        target.data.currentDefence.Value = 4;

        CombatSummary summary = null;
        // The subscription keeps only resolved-skill events aimed at this target and is disposed
        // once Activate returns. The asserts therefore rely on the event being published during
        // that call, and if no event arrives, summary stays null.
        using (Game.gameStream.EventsOfType<CombatEvent>().Where(e => e.type == CombatEvent.EventType.SKILL_RESOLVED && e.target == target)
            .Subscribe(e => summary = e.summary))
        {
            effect.Activate(source, target);
        }
        Assert.Equal(-4, summary.target.defence);    // ceil(30 * 1.4 * 1.1 * 0.5) = 24: 4 to defence, 20 to health
        Assert.Equal(-20, summary.target.health);
    }

    [Fact]
    public void AnOrbWithoutAnAnimatorIsHiddenWhenItGoesBackToItsPool()
    {
        var orb = new GameObject("orb", typeof(CircleCollider2D), typeof(Collectible)).GetComponent<Collectible>();
        orb.Show();
        // Reset comes straight after Show on an object with no Animator, and it must leave both
        // the flag and the GameObject inactive.
        orb.Reset();
        Assert.False(orb.isActive);
        Assert.False(orb.gameObject.activeSelf);
    }
}
