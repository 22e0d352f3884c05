using UnityEngine;
using Xunit;

// The inventory grid's widgets: a slot given no item is shown empty, its button hidden.
public class InventoryRuleTests
{
    [Fact]
    public void AGearOrSkillWidgetGivenNoItemHidesItsButton()
    {
        // Both widget types go through the same base InventoryItemWidget.Initialize.
        foreach (var type in new[] { typeof(InventoryEquipWidget), typeof(InventorySkillWidget) })
        {
            var widget = (InventoryItemWidget)new GameObject("slot").AddComponent(type);
            Unity.Fill(widget.gameObject);
            // null stands for a slot with no item.
            widget.Initialize(null);
            Assert.False(widget.transform.Find("m_BaseButton").gameObject.activeSelf);
        }
    }
}
