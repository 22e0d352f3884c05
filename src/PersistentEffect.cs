using System.Xml.Serialization;

public class PersistentEffect : Effect {
	public float duration;		// duration in seconds
	/// <summary>
	/// Ticks are spread evenly, so interval = duration / ticks. With 0 the effect never ticks.
	/// </summary>
	public int ticks;			// the number of times the effect gets activated over its duration
	public TintType tint;		// the tint of the entity while the effect is active

	public virtual void OnEffectTick(ICombatEntity source, ICombatEntity target) {} // activate effect over the duration of effect
	
	/// <summary>
	/// Called by EffectManager once per interval while the timer lives.
	/// </summary>
	public void Tick(ICombatEntity source, ICombatEntity target) {
		OnEffectTick(source, target);
	}
}
