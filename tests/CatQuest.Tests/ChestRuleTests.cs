/*
 * Draws 4000 times from a three-item table, weighted 0, 1 and 3, through ChestManager's non-public
 * static Roll, after seeding Random with 7 so every run sees the same draws. It checks that the
 * zero-weight item never comes back and that every draw is one of the other two.
 */
using System.Reflection;
using Xunit;
using Random = UnityEngine.Random;

// A chest's loot: one item of its pool's table, drawn with the items' weights.
public class ChestRuleTests
{
    static LootTable.Item Roll(LootTable table) =>
        (LootTable.Item)typeof(ChestManager).GetMethod("Roll", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { table });

    [Fact]
    public void LootFollowsTheWeightsAndAZeroWeightItemNeverDrops()
    {
        var never = new LootTable.EquipmentItem { id = 1, weight = 0 };
        var rare = new LootTable.EquipmentItem { id = 2, weight = 1 };
        var common = new LootTable.ResourceItem { type = ResourceType.Gold, amount = 50, weight = 3 };
        var table = new LootTable { items = new LootTable.Item[] { never, rare, common } };
        Random.InitState(7);
        int rares = 0, commons = 0;
        for (int i = 0; i < 4000; i++) {
            var item = Roll(table);
            Assert.NotSame(never, item);
            if (item == rare) rares++;
            if (item == common) commons++;
        }
        Assert.Equal(4000, rares + commons);
        // Weight 1 out of a total of 4 gives an expected 1000 of 4000 draws, and the range allows
        // 150 either way.
        Assert.InRange(rares, 850, 1150);            // a quarter
    }
}
