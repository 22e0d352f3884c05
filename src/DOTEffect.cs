/*
 * Each tick of this persistent effect raises a damage event, which EffectManager resolves like an
 * immediate hit.
 */
using System.Xml.Serialization;

public class DOTEffect : PersistentEffect {

	public override void OnEffectTick (ICombatEntity source, ICombatEntity target) {
		Game.gameStream.Publish(new EffectEvent() {
			type = EffectEvent.EventType.Damage,
			effect = this,
			source = source,
			target = target,
		});
	}
}
