/*
 * Maps cave XML: a "caves" wrapper of "cave" elements, each with an id attribute and a "chests"
 * list of "id" elements.
 */
using System.Xml.Serialization;

[XmlRoot("StaticCaveData")]
public class StaticCaveData
{
    [XmlArrayItem("cave")]
    public CaveData[] caves;

    [System.Serializable]
    public class CaveData
    {
        [XmlAttribute("id")]
        public string id;

        [XmlArray("chests"), XmlArrayItem("id")]
        public string[] chests;
    }
}
