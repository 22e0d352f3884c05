/*
 * Describes weighted loot read from XML. Each entry of the items array becomes a resource or an
 * equipment item by its element name, and every entry carries a weight. ToString prints a header
 * and then one tab-indented line per item.
 */
using System;
using System.Xml.Serialization;

[Serializable]
public class LootTable
{
    [XmlArray("items")]
    [XmlArrayItem("resource", typeof(ResourceItem))]
    [XmlArrayItem("equipment", typeof(EquipmentItem))]
    public Item[] items;

    public abstract class Item
    {
        public int weight;
    }

    public class ResourceItem : Item
    {
        public ResourceType type;

        public int amount;

        public override string ToString()
        {
            return string.Format("resource type: {0} amount: {1}", type.ToString(), amount);
        }
    }

    public class EquipmentItem : Item
    {
        public int id;

        public override string ToString()
        {
            return string.Format("equipment id: {0}", id);
        }
    }

    public override string ToString()
    {
        System.Text.StringBuilder content = new System.Text.StringBuilder();
        content.AppendLine("LootTable items:");
        // Reading items.Length requires items to be set; each entry's own ToString supplies its
        // line.
        for (int i = 0; i < items.Length; i++)
        {
            content.Append("\t");
            content.AppendLine(items[i].ToString());
        }
        return content.ToString();
    }
}
