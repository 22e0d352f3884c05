/*
 * A database entry read from XML that pairs a chest type with a loot table, keyed by its id
 * attribute.
 */
using System.Xml.Serialization;
using UnityEngine;

[XmlRoot("chestpool")]
public class ChestPool : DatabaseEntry
{
    [XmlAttribute("id")]
    public string chestPoolId;

    public ChestType type;

    [XmlElement("lootTable")]
    public LootTable lootTable;

    public override string id { get { return chestPoolId; } }
}
