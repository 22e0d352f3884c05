/*
 * XML-mapped town entry keyed by its id attribute, holding the inn cost, an NPC id, hint texts and
 * quest ids in wrapper elements.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Xml;

[XmlRoot("town")]
public class StaticTownData : DatabaseEntry
{
    [XmlAttribute("id")]
    public string townId;
    public int innCost;
    public string npcId;
    [XmlArray("hints"), XmlArrayItem("hint")]
    public string[] hints;
    [XmlArray("quests"), XmlArrayItem("questId")]
    public string[] questIds;

    public override string id { get{ return townId; } }
}
