/*
 * Raises a knockback event, and EffectManager pushes the target directly away from the source.
 */
using System.Xml.Serialization;

public class KnockbackEffect : Effect {

	public override void OnEffectActivate (ICombatEntity source, ICombatEntity target) {
		Game.gameStream.Publish(new EffectEvent() {
			type = EffectEvent.EventType.Knockback,
			effect = this,
			source = source,
			target = target,
		});
	}
}
