/*
 * Drives combat by reacting to CombatEvents on the shared game stream, with one filtered
 * subscription per event type. An ATTACK looks for hit boxes in a circle around the attack and
 * publishes a RESOLVE_ATTACK for each living combat entity it finds. ResolveCombat then applies
 * damage and publishes ATTACK_RESOLVED, whose handler flashes the target and publishes END once
 * its health reaches zero. Skills follow a parallel chain: SKILL plays the cast effect,
 * RESOLVE_SKILL applies the skill, and SKILL_RESOLVED adds the summary's deltas. Awake builds the
 * layer masks before Start subscribes, and AddTo ties every subscription to this component's
 * lifetime.
 */
using UnityEngine;
using UniRx;

public class CombatManager_v2 : MonoBehaviour
{
    /// <summary>
    /// These layer masks are chosen per attack, and Awake fills them so they exist before any
    /// ATTACK handler runs.
    /// </summary>
    private int playerHitBoxMask;
    private int enemyHitBoxMask;

    void Awake()
    {
        playerHitBoxMask = LayerMask.GetMask(GameObjectLayer.PlayerHitBox);
        enemyHitBoxMask = LayerMask.GetMask(GameObjectLayer.EnemyHitBox);
    }

    void Start()
    {
        var stream = Game.gameStream;
        var combatEvents = stream.EventsOfType<CombatEvent>();
        var gameData = Game.instance.gameData;

        combatEvents
            .Where(e => e.type == CombatEvent.EventType.ENTER)
            .Subscribe(e =>
            {
                gameData.player.combat.isInCombat.Value = true;
            })
            .AddTo(this);

        combatEvents
            .Where(e => e.type == CombatEvent.EventType.EXIT)
            .Subscribe(e =>
            {
                gameData.player.combat.isInCombat.Value = false;
            })
            .AddTo(this);

        combatEvents
            .Where(e => e.type == CombatEvent.EventType.ATTACK)
            .Subscribe(e =>
            {
                // An attack masked as Enemy hits enemy hit boxes, and any other mask value hits
                // player hit boxes.
                var mask = e.attack.mask == Attack.Mask.Enemy ? enemyHitBoxMask : playerHitBoxMask;
                // Results go into the shared attackTargets buffer, so count never exceeds its 32
                // slots and any extra overlaps are dropped.
                var count = Physics2D.OverlapCircleNonAlloc(e.attack.transform.position, e.attack.collider.radius, attackTargets, mask);

                if (count > 0)
                {
                    for (var i = 0; i < count; i++)
                    {
                        var hit = attackTargets[i];
                        if (hit == null) continue;

                        // The collider may sit on a child object, so the entity is looked up
                        // through the parent chain, and colliders without one are skipped.
                        var target = hit.GetComponentInParent<ICombatEntity>();
                        if (target != null)
                        {
                            // Targets already at zero health get no RESOLVE_ATTACK, so a dead
                            // entity is not hit or killed again.
                            var hasDied = target.GetCombatData().currentHealth.Value <= 0;
                            if (hasDied)
                                continue;

                            stream.Publish(new CombatEvent
                            {
                                type = CombatEvent.EventType.RESOLVE_ATTACK,
                                source = e.source,
                                target = target
                            });
                        }
                    }
                    // This is when the player attacked (primary attack, not the skill);
                    if (e.source is Player) Game.instance.skillManager.GenerateMana(1);
                }
            })
            .AddTo(this);

        // Attacks are dropped if the player is dead or if the attacker died before resolution.
        combatEvents
            .Where(e => e.type == CombatEvent.EventType.RESOLVE_ATTACK)
            .Where(e => !Game.instance.player.IsDead && e.source.GetCombatData().currentHealth.Value > 0)
            .Subscribe(ResolveCombat)
            .AddTo(this);

        // END calls Lose on the loser, and it is published by both the attack and the skill
        // resolution handlers.
        combatEvents
            .Where(e => e.type == CombatEvent.EventType.END)
            .Subscribe(e => e.loser.Lose())
            .AddTo(this);

        combatEvents
            .Where(e => e.type == CombatEvent.EventType.SKILL)
            .Where(e => !Game.instance.player.IsDead)
            .Subscribe(UseSkill)
            .AddTo(this);

        // Skill resolutions that arrive while the game is paused are filtered out, not delayed.
        combatEvents
            .Where(e => e.type == CombatEvent.EventType.RESOLVE_SKILL)
            .Where(e => !Game.instance.IsPaused)
            .Where(e => !Game.instance.player.IsDead && e.source.GetCombatData().currentHealth.Value > 0)
            .Subscribe(ResolveSkill)
            .AddTo(this);

        combatEvents
            .Where(e => e.type == CombatEvent.EventType.ATTACK_RESOLVED)
            .Subscribe(e =>
            {
                e.target.bodyTint.Flash(TintType.Hit);

                var targetData = e.target.GetCombatData();
                // Health is read after ResolveCombat has already subtracted the damage, so this
                // fires on the killing hit.
                if (targetData.currentHealth.Value <= 0)
                {
                    stream.Publish(new CombatEvent
                    {
                        type = CombatEvent.EventType.END,
                        winner = e.source,
                        loser = e.target
                    });
                }
            })
            .AddTo(this);

        combatEvents
            .Where(e => e.type == CombatEvent.EventType.SKILL_RESOLVED)
            .Subscribe(e =>
            {
                var targetData = e.target.GetCombatData();
                // If the target is already at zero or the player is dead, the whole summary is
                // ignored, including the source's deltas.
                if (Game.instance.player.IsDead || targetData.currentHealth.Value <= 0) return;

                SkillResolved(e);
                // The hit flash plays only when the skill reduced the target's defence or health,
                // so healing or buffing skills show no flash.
                if (e.summary.target.defence < 0 || e.summary.target.health < 0) e.target.bodyTint.Flash(TintType.Hit);

                if (targetData.currentHealth.Value <= 0)
                {
                    stream.Publish(new CombatEvent
                    {
                        type = CombatEvent.EventType.END,
                        winner = e.source,
                        loser = e.target
                    });
                }
            })
            .AddTo(this);           
    }

    /// <summary>
    /// Every ATTACK query reuses this buffer, because OverlapCircleNonAlloc fills it in place
    /// instead of allocating a new one per attack.
    /// </summary>
    CircleCollider2D[] attackTargets = new CircleCollider2D[32];

    void ResolveCombat(CombatEvent e)
    {
        var sourceData = e.source.GetCombatData();
        var targetData = e.target.GetCombatData();

        var resultHealth = 0;
        var resultDefence = 0;

        var attack = sourceData.attack.Value;

        var physicalBuff = sourceData.physicalBuff.Value;
        var attackBonus = Formula.GetDamageBuff(physicalBuff);
        var resistanceDebuff = targetData.physicalResistance.Value;
        var resist = Formula.GetDamageResist(resistanceDebuff);
        // For example, attack 10 with bonus times resist of 1.25 gives floor(12.5) = 12, and the
        // Max keeps even a fully resisted hit at 1.
        var resultAttack = Mathf.Max(Mathf.FloorToInt(attack * attackBonus * resist), 1);

        // Defence absorbs damage first. With 12 against defence 5, damage is 7 and 5 is absorbed.
        // Against defence 20, damage is 0, all 12 is absorbed, and defence drops to 8.
        var damage = Mathf.Max(resultAttack - targetData.currentDefence.Value, 0);
        var absorbed = resultAttack - damage;

        resultHealth = damage;
        resultDefence = absorbed;

        // Both stats stop at zero, but the summary reports the computed amounts, not what was
        // actually removed: with health 3 and damage 7, it still says -7.
        targetData.currentHealth.Value = Mathf.Max(targetData.currentHealth.Value - resultHealth, 0);
        targetData.currentDefence.Value = Mathf.Max(targetData.currentDefence.Value - resultDefence, 0);

        var summary = new CombatSummary
        {
            source = new CombatResult
            {
                health = 0,
                defence = 0
            },
            target = new CombatResult
            {
                health = -resultHealth,
                defence = -resultDefence
            }
        };

        Game.gameStream.Publish(new CombatEvent
        {
            type = CombatEvent.EventType.ATTACK_RESOLVED,
            source = e.source,
            target = e.target,
            summary = summary
        });
    }

    void UseSkill(CombatEvent e)
    {
        VFXSystem.current.PlaySkill(e.skill.data.castVfxId, e.source, e.skill, false);
    }

    void ResolveSkill(CombatEvent e)
    {
        e.skill.Apply(e.source, e.targets);
    }

    void SkillResolved(CombatEvent e)
    {
        var sourceData = e.source.GetCombatData();
        var targetData = e.target.GetCombatData();
        var summary = e.summary;
        // Summary values are signed deltas added directly. Source stats and target defence are not
        // clamped; only target health is kept between 0 and hp.
        sourceData.currentDefence.Value += summary.source.defence;
        sourceData.currentHealth.Value += summary.source.health;
        targetData.currentDefence.Value += summary.target.defence;
        targetData.currentHealth.Value += summary.target.health;
        targetData.currentHealth.Value = Mathf.Clamp(targetData.currentHealth.Value, 0, targetData.hp.Value);
    }
}
