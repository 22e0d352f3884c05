using System.Xml.Serialization;

/// <summary>
/// EffectManager treats any effect that is not a PersistentEffect as one-shot. This base adds no
/// behaviour.
/// </summary>
public class ImmediateEffect : Effect {
	// No special operation needed, all effects are applied instantly, so there are not other default actions
	// OnEffectActivate is left for subclasses
}
