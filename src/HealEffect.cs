/*
 * Raises a heal event, and EffectManager adds the effect's effective value to the target's health.
 */
using System.Xml.Serialization;

public class HealEffect : ImmediateEffect {

	public override void OnEffectActivate(ICombatEntity source, ICombatEntity target) {
		Game.gameStream.Publish(new EffectEvent() {
			type = EffectEvent.EventType.Heal,
			effect = this,
			source = source,
			target = target,
		});
	}

}
