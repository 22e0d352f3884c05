/*
 * Publishes a modifier event on activation; the stat change itself is added and removed by
 * EffectManager together with this effect's timer.
 */
using System.Xml.Serialization;

public class StatModifierEffect : PersistentEffect {
	public StatType stat;

	public override void OnEffectActivate(ICombatEntity source, ICombatEntity target) {
		Game.gameStream.Publish(new EffectEvent() {
			type = EffectEvent.EventType.Modifier,
			effect = this,
			source = source,
			target = target
		});
	}
}
