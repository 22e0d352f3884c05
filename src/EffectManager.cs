/*
 * Resolves combat effects published on the game stream and keeps the timers of persistent effects.
 * Damage and heal events become SKILL_RESOLVED combat events that carry a CombatSummary, and
 * knockback events become a knockback call. ApplyEffects is the entry point for a skill:
 * persistent effects get one timer per target, which Update advances, ticks and queues for removal
 * into expiredEffects. Queued timers are removed at the start of the next Update, which undoes any
 * stat modifier and tint and deactivates the effect; Reset does the same at once for every timer.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class EffectManager : MonoBehaviour {

    /// <summary>
    /// One running persistent effect on one target; mod holds the stat modifier it added, or null
    /// when it added none.
    /// </summary>
    private class PersistentEffectTimer {
        public PersistentEffect effect;
        public ICombatEntity source;
        public ICombatEntity target;
        public float elapsed;
        public float remainingDuration;
        public StatModifier mod;
    }

    private List<PersistentEffectTimer> persistentEffects = new List<PersistentEffectTimer>();
    /// <summary>
    /// Timers waiting to be removed at the start of the next Update, so removal never happens
    /// inside the tick loop.
    /// </summary>
    private List<PersistentEffectTimer> expiredEffects = new List<PersistentEffectTimer>();

    void Start() {
        var gameStream = Game.gameStream;

        gameStream.EventsOfType<EffectEvent>().Where(e => e.type == EffectEvent.EventType.Damage).Subscribe(e => {
            var source = e.source.GetCombatData();
            var target = e.target.GetCombatData();
            var summary = new CombatSummary();

            int damageDone = 0;
            int defenceDmgDone = 0;

            // effectiveValue is a percentage of the source's magic: 50 magic at 120 gives 60.
            var damageAmount = source.magic.Value * e.effect.effectiveValue / 100.0f;

            var damageBuff = Formula.GetDamageBuff(source.magicalBuff.Value);
            var damageResist = Formula.GetDamageResist(target.magicalResistance.Value);

            // Rounded up and never below 1. Example: 60 with a 1.1 buff and 0.8 resist gives 52.8,
            // which becomes 53.
            var overallDamageAmount = Mathf.Max(Mathf.CeilToInt(damageAmount * damageBuff * damageResist), 1);

            // Current defence soaks damage first: with 20 defence, 53 splits into 20 defence
            // damage and 33 health damage; with 70 defence, all 53 hit defence and health takes 0.
            var healthDamageAmount = Mathf.Max(overallDamageAmount - target.currentDefence.Value, 0);

            defenceDmgDone = overallDamageAmount - healthDamageAmount;
            damageDone = healthDamageAmount;

            // Add to combat summary
            summary.target.defence = -defenceDmgDone;
            // Losses are stored as negative values, which AstropawEffect relies on when it sums
            // them.
            summary.target.health = -damageDone;

            Game.gameStream.Publish(new CombatEvent() {
                type = CombatEvent.EventType.SKILL_RESOLVED,
                skill = e.effect.skill,
                source = e.source,
                target = e.target,
                summary = summary
            });
        });

        gameStream.EventsOfType<EffectEvent>().Where(e => e.type == EffectEvent.EventType.Heal).Subscribe(e => {
            var summary = new CombatSummary();

            // The effective value is used as it is, with no scaling by the source's stats.
            int healingDone = Mathf.CeilToInt(e.effect.effectiveValue);

            summary.target.health = healingDone;

            Game.gameStream.Publish(new CombatEvent() {
                type = CombatEvent.EventType.SKILL_RESOLVED,
                source = e.source,
                target = e.target,
                summary = summary
            });
        });

        gameStream.EventsOfType<EffectEvent>().Where(e => e.type == EffectEvent.EventType.Knockback).Subscribe(e => {
            // Pushes along the unit direction from source to target; if both share a position,
            // Unity's normalized gives a zero vector.
            e.target.Knockback((e.target.GetPosition() - e.source.GetPosition()).normalized);
        });

        // A leaving enemy's timers are only queued here; they are removed on the next Update.
        gameStream.EventsOfType<EnemyEvent>().Where(e => e.type == EnemyEvent.EventType.DIED || e.type == EnemyEvent.EventType.DESPAWNED || e.type == EnemyEvent.EventType.DEACTIVATED).Subscribe(e => {
            Clear(e.enemy);
        });
    }

    void Update() {
        // Any of the three pause flags freezes both the elapsed time and the remaining duration.
        bool isPaused = (Game.instance.IsPaused || Game.instance.gameData.system.IsPaused.Value || Game.instance.gameData.system.IsAnimationPaused.Value);

        // Remove expired effects
        int count = expiredEffects.Count;
        // Timers queued last frame or by Clear are removed before any ticking.
        for (int i = 0; i < count; ++i) {
            RemovePersistentEffect(expiredEffects[i]);
        }
        expiredEffects.Clear();

        // Tick current effects
        count = persistentEffects.Count;
        // Count is read once, so timers added while ticking wait for the next frame.
        for (int i = 0; i < count; ++i) {
            var timer = persistentEffects[i];
            timer.elapsed += (isPaused ? 0.0f : Time.deltaTime);
            timer.remainingDuration -= (isPaused ? 0.0f : Time.deltaTime);

            // Example: 3 seconds with 3 ticks gives one tick every second; with a positive
            // duration, ticks of 0 gives an infinite interval, so the effect never ticks.
            var interval = timer.effect.duration / timer.effect.ticks;

            if (timer.elapsed >= interval) {
                // Subtracting the interval keeps the leftover time, and at most one tick happens
                // per frame.
                timer.elapsed -= interval;
                timer.effect.Tick(timer.source, timer.target);
            }

            // Expired timers and timers on dead targets are only queued here; the effect stays in
            // place until the next Update removes it.
            if (timer.remainingDuration <= 0.0f || timer.target.GetCombatData().currentHealth.Value <= 0) {
                expiredEffects.Add(timer);
            }
        }
    }

    public void ApplyEffects(Skill skill, ICombatEntity source, List<ICombatEntity> targets) {
        for (int i = 0; i < skill.data.effects.Count; ++i) {
            var effect = skill.data.effects[i];
            var persistentEffect = effect as PersistentEffect;
            if (persistentEffect != null) {
                for (int j = 0; j < targets.Count; ++j) {
                    ApplyPersistentEffect(persistentEffect, source, targets[j]);
                }
            } else if (effect is AstropawEffect) {
                effect.Activate(source, targets);
            } else {
                // Other immediate effects are activated once per target.
                for (int j = 0; j < targets.Count; ++j) {
                    effect.Activate(source, targets[j]);
                }
            }
        }
    }

    private void ApplyPersistentEffect(PersistentEffect effect, ICombatEntity source, ICombatEntity target) {
        // Timers are matched by effect instance and target, so the same effect coming from
        // different sources shares one timer.
        int index = persistentEffects.FindIndex((timer) => timer.effect == effect && timer.target == target);

        if (index != -1) {
            var timer = persistentEffects[index];
            // Reapplying only restarts the duration; the elapsed tick time, source, tint and
            // modifier stay as they were, and the effect is not activated again.
            timer.remainingDuration = effect.duration;
        } else {
            var statModEffect = effect as StatModifierEffect;
            // Only stat modifier effects add a modifier; for other effects mod stays null and
            // removal skips it.
            var mod = statModEffect == null ? null : ApplyStatModifierEffect(statModEffect, source, target);
            var timer = new PersistentEffectTimer() {
                effect = effect,
                source = source,
                target = target,
                elapsed = 0.0f,
                remainingDuration = effect.duration,
                mod = mod
            };

            // Tint, activation and the list entry are set up together so that
            // RemovePersistentEffect can reverse each of them.
            target.bodyTint.ApplyTint(effect.tint);
            effect.Activate(source, target);
            persistentEffects.Add(timer);
        }
    }

    private void RemovePersistentEffect(PersistentEffectTimer timer) {
        // Undoes each step that ApplyPersistentEffect took for this timer.
        if (timer.mod != null) {
            RemoveModifierEffect(timer);
        }

        timer.target.bodyTint.RemoveTint(timer.effect.tint);
        timer.effect.Deactivate(timer.source, timer.target);
        persistentEffects.Remove(timer);
    }

    private StatModifier ApplyStatModifierEffect(StatModifierEffect effect, ICombatEntity source, ICombatEntity target) {
        StatModifier mod = null;
        // Multiplier-style stats take the value as a fraction, so 25 becomes 0.25, while attack
        // speed, resistances and buffs below take the raw effective value.
        var modifier = effect.effectiveValue / 100f;

        switch (effect.stat) {
            case StatType.Health:
                mod = target.GetStats().health.AddModifier((modifier));
                break;
            case StatType.Defence:
                mod = target.GetStats().defence.AddModifier(modifier);
                break;
            case StatType.Attack:
                mod = target.GetStats().attack.AddModifier(modifier);
                break;
            case StatType.Magic:
                mod = target.GetStats().magic.AddModifier(modifier);
                break;
            case StatType.MoveSpeed:
                mod = target.GetStats().moveSpeed.AddModifier(modifier);
                break;
            case StatType.IncreasedAttackSpeed:
                mod = target.GetStats().increasedAttackSpeed.AddModifier(effect.effectiveValue);
                break;
            case StatType.PhysicalResistance:
                mod = target.GetStats().physicalResistance.AddModifier(effect.effectiveValue);
                break;
            case StatType.MagicalResistance:
                mod = target.GetStats().magicResistance.AddModifier(effect.effectiveValue);
                break;
            case StatType.Size:
                mod = target.GetStats().size.AddModifier(modifier);
                break;
            case StatType.PhysicalBuff:
                mod = target.GetStats().physicalBuff.AddModifier(effect.effectiveValue);
                break;
            case StatType.MagicalBuff:
                mod = target.GetStats().magicalBuff.AddModifier(effect.effectiveValue);
                break;
            // A stat with no case adds no modifier and returns null.
            default:
                break;
        }

        return mod;
    }

    private void RemoveModifierEffect(PersistentEffectTimer timer) {
        var statModEffect = timer.effect as StatModifierEffect;

        // The cases must stay in step with ApplyStatModifierEffect so that the modifier comes off
        // the same stat it was added to.
        switch (statModEffect.stat) {
            case StatType.Health:
                timer.target.GetStats().health.RemoveModifier(timer.mod);
                break;
            case StatType.Defence:
                timer.target.GetStats().defence.RemoveModifier(timer.mod);
                break;
            case StatType.Attack:
                timer.target.GetStats().attack.RemoveModifier(timer.mod);
                break;
            case StatType.Magic:
                timer.target.GetStats().magic.RemoveModifier(timer.mod);
                break;
            case StatType.MoveSpeed:
                timer.target.GetStats().moveSpeed.RemoveModifier(timer.mod);
                break;
            case StatType.IncreasedAttackSpeed:
                timer.target.GetStats().increasedAttackSpeed.RemoveModifier(timer.mod);
                break;
            case StatType.PhysicalResistance:
                timer.target.GetStats().physicalResistance.RemoveModifier(timer.mod);
                break;
            case StatType.MagicalResistance:
                timer.target.GetStats().magicResistance.RemoveModifier(timer.mod);
                break;
            case StatType.Size:
                timer.target.GetStats().size.RemoveModifier(timer.mod);
                break;
            case StatType.PhysicalBuff:
                timer.target.GetStats().physicalBuff.RemoveModifier(timer.mod);
                break;
            case StatType.MagicalBuff:
                timer.target.GetStats().magicalBuff.RemoveModifier(timer.mod);
                break;
            default:
                break;
        }
    }

    private void Clear(ICombatEntity target) {
        int count = persistentEffects.Count;
        for (int i = 0; i < count; ++i) {
            var timer = persistentEffects[i];
            // The Contains check keeps a timer from being queued twice when several leave events
            // arrive.
            if (timer.target == target && !expiredEffects.Contains(timer)) {
                expiredEffects.Add(timer);
            }
        }
    }

    /// <summary>
    /// Removes every timer now rather than on the next Update, including timers that are already
    /// queued.
    /// </summary>
    public void Reset() {
        // remove all pending effects
        int count = persistentEffects.Count;
        for (int i = 0; i < count; ++i) {
            var timer = persistentEffects[i];
            if (!expiredEffects.Contains(timer)) expiredEffects.Add(timer);
        }

        // reset modifiers and remove from pending list
        count = expiredEffects.Count;
        for (int i = 0; i < count; ++i) {
            RemovePersistentEffect(expiredEffects[i]);
        }

        expiredEffects.Clear();
    }
}
