/*
 * Raises one damage event per target, and EffectManager works out the numbers from the source's
 * magic and the target's defences.
 */
using System.Xml.Serialization;

public class DamageEffect : ImmediateEffect {

	public override void OnEffectActivate (ICombatEntity source, ICombatEntity target) {
		Game.gameStream.Publish(new EffectEvent() {
			type = EffectEvent.EventType.Damage,
			effect = this,
			source = source,
			target = target,
		});
	}
}
