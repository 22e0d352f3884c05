/*
 * XML-mapped skill entry read through XmlSerializer. It is keyed by its id attribute, which is
 * exposed to DatabaseEntry as id.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

[XmlRoot("skill")]
public class StaticSkillData_v2 : DatabaseEntry
{
    [XmlAttribute("id")]
	public string skillId;
	public LocalizedString name;
    public string iconId;
	public LocalizedString description;
	public int rageCost;
	public SkillEffectType effectType;
	public SkillTargetType targetType;
	public int goldCost;
	public int goldCostPerLevel;
	public string castVfxId;
	public string hitVfxId;
	public string sfxId;
    /// <summary>
    /// Each element name inside effects picks which Effect subclass gets built, so a new subclass
    /// needs its own XmlArrayItem here.
    /// </summary>
    [XmlArray("effects"), XmlArrayItem("damageEffect", typeof(DamageEffect))
    , XmlArrayItem("healEffect", typeof(HealEffect))
    , XmlArrayItem("dotEffect", typeof(DOTEffect))
    , XmlArrayItem("knockbackEffect", typeof(KnockbackEffect))
    , XmlArrayItem("statModEffect", typeof(StatModifierEffect))
    , XmlArrayItem("astropawEffect", typeof(AstropawEffect))
    , XmlArrayItem("trapEffect", typeof(TrapEffect))]
	public List<Effect> effects;
	public MessageBlock intro;
	public float trapInterval;
	public string chromaAnimationName;
	/// <summary>
	/// Stays 10 when the XML leaves out maxLevel, since the initializer runs before any fields are
	/// read.
	/// </summary>
	public int maxLevel = 10;

    public override string id { get { return skillId; } }
}
