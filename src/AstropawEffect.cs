/*
 * Deals damage and then knockback to every target at once. It then heals the caster for a tenth of
 * the total health damage that these hits resolve to, read from the skill-resolved events of this
 * skill.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UniRx;
using UnityEngine;

public class AstropawEffect : ImmediateEffect {

	public override void OnEffectActivate (ICombatEntity source, List<ICombatEntity> targets) {
        int damageDone = 0;
        // Subscribed before the events below are published so that their resolutions are counted;
        // Take stops after one resolution per target, and with no targets it completes at once and
        // publishes a heal of 0.
        Game.gameStream.EventsOfType<CombatEvent>()
            .Where(e => e.type == CombatEvent.EventType.SKILL_RESOLVED)
            .Where(e => e.skill == skill)
            .Take(targets.Count)
            .Subscribe(e => {
                damageDone += e.summary.target.health; // damage done will be negative always
            }, () => {
                var summary = new CombatSummary();
                // Example: resolutions of -20 and -17 sum to -37, and 3.7 floors to 3; a total of
                // -5 floors to 0 and is raised to 1; no damage gives 0.
                summary.target.health = damageDone < 0 ? Mathf.Max(1, Mathf.FloorToInt(0.1f * -damageDone)) : 0;

                Game.gameStream.Publish(new CombatEvent() {
                    type = CombatEvent.EventType.SKILL_RESOLVED,
                    source = source,
                    target = source,
                    summary = summary
                });
            });

        for (int i = 0; i < targets.Count; ++i) {
            Game.gameStream.Publish(new EffectEvent() {
                type = EffectEvent.EventType.Damage,
                effect = this,
                source = source,
                target = targets[i],
            });
            Game.gameStream.Publish(new EffectEvent() {
                type = EffectEvent.EventType.Knockback,
                effect = this,
                source = source,
                target = targets[i]
            });
        }
    }
}
