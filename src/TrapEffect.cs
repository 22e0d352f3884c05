/*
 * Persistent effect that bundles child effects read from XML, with one element name per effect
 * type, and fires all of them at its target on every tick.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class TrapEffect : PersistentEffect {
    [XmlArray("effects"), XmlArrayItem("damageEffect", typeof(DamageEffect)), XmlArrayItem("healEffect", typeof(HealEffect)), XmlArrayItem("knockbackEffect", typeof(KnockbackEffect)), XmlArrayItem("statModEffect", typeof(StatModifierEffect))]
    public List<Effect> effects;

    /// <summary>
    /// Child effects need the owning skill because their effective values scale with its level.
    /// </summary>
    public override void OnInit(Skill skill) {
        for (int i = 0; i < effects.Count; ++i) {
            effects[i].Init(skill);
        }
    }

    public override void OnEffectActivate(ICombatEntity source, List<ICombatEntity> targets) {
        for (int i = 0; i < effects.Count; ++i) {
            effects[i].Activate(source, targets);
        }
    }

    public override void OnEffectTick(ICombatEntity source, ICombatEntity target) {
        for (int i = 0; i < effects.Count; ++i) {
            effects[i].Activate(source, target);
        }
    }
}
