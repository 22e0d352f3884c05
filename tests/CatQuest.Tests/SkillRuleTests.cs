using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The Arcane Temple's price of a skill: its gold cost, plus the per-level cost for each level already learnt.
public class SkillRuleTests
{
    [Fact]
    public void UpgradePriceRisesWithTheLevelLearnt()
    {
        var manager = new GameObject("skills").AddComponent<SkillManager>();
        var data = new StaticSkillData_v2 { goldCost = 300, goldCostPerLevel = 150, effects = new List<Effect>() };
        // 300 + 150 x 0 = 300 for a skill not yet learnt; at level 2, 300 + 150 x 2 = 600.
        Assert.Equal(300, manager.GetSkillUpgradeCost(new Skill(data, 0)));
        Assert.Equal(600, manager.GetSkillUpgradeCost(new Skill(data, 2)));
    }
}
