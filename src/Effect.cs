using System.Collections.Generic;
using System.Xml.Serialization;

public class Effect {
	/// <summary>
	/// Not deserialized. It is attached at runtime by Init.
	/// </summary>
	[XmlIgnore] public Skill skill {
		get;
		private set;
	}

	public int value;			// base value, for discrete effects like knockback this value is ignored
	public int valuePerLevel;	// value added per skill level

	/// <summary>
	/// Reads skill.level, so it is usable only after Init has set skill.
	/// </summary>
	public int effectiveValue {
		get {
			return Formula.GetSkillEffectValue(value, valuePerLevel, skill.level);
		}
	}

	public virtual void OnInit(Skill skill) {}
	public virtual void OnEffectActivate(ICombatEntity source, List<ICombatEntity> targets) {} // Default action for effect getting applied (like instant effects)
	public virtual void OnEffectActivate(ICombatEntity source, ICombatEntity target) {} // Default action for effect getting applied
	public virtual void OnEffectDeactivate(ICombatEntity source, ICombatEntity target) {} // Default action for effect removed (this isn't called if effect is instantaneous)

	/// <summary>
	/// skill is assigned before OnInit so that overrides can already use it and effectiveValue.
	/// </summary>
	public void Init(Skill skill) {
		this.skill = skill;
		OnInit(skill);
	}

	public void Activate(ICombatEntity source, List<ICombatEntity> targets) {
		OnEffectActivate(source, targets);
	}

	public void Activate(ICombatEntity source, ICombatEntity target) {
		OnEffectActivate(source, target);
	}

	public void Deactivate(ICombatEntity source, ICombatEntity target) {
		OnEffectDeactivate(source, target);
	}
}
