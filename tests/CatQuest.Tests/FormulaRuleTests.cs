/*
 * Each test calls one static Formula method with small inputs and checks the exact integer, so any
 * change to rounding or thresholds shows up here.
 */
using Xunit;

// The growth rules of Formula that levels, stats, drops and defence regeneration rest on.
public class FormulaRuleTests
{
    [Fact]
    public void XpToNextLevelIsFiftyTimesLevelToTheOneAndAHalf()
    {
        Assert.Equal(50, Formula.ExpToNextLevel(1));
        Assert.Equal(141, Formula.ExpToNextLevel(2));   // 2.828 * 50
        // 4 to the power 1.5 is 8, and 8 * 50 = 400.
        Assert.Equal(400, Formula.ExpToNextLevel(4));
    }

    [Fact]
    public void MewXpToNextLevelIsHalfOfTheNormalOne()
    {
        Assert.Equal(25, Formula.MewExpToNextLevel(1));
        Assert.Equal(70, Formula.MewExpToNextLevel(2));  // 70.7 floored
        Assert.Equal(200, Formula.MewExpToNextLevel(4));
    }

    [Fact]
    public void StatAtLevelOneOrBelowIsTheBase()
    {
        Assert.Equal(7, Formula.GetStatValue(7, 0.5f, 1));
        // Level 0, below the first level, gives the base as well.
        Assert.Equal(7, Formula.GetStatValue(7, 0.5f, 0));
    }

    [Fact]
    public void StatGrowsEachLevelRoundedAwayFromZeroAndSlowsByOnePercentEveryTenLevels()
    {
        Assert.Equal(12, Formula.GetStatValue(10, 0.15f, 2));   // ceil(11.5)
        Assert.Equal(14, Formula.GetStatValue(10, 0.15f, 3));   // ceil(1.15 * 12)
        Assert.Equal(-12, Formula.GetStatValue(-10, 0.15f, 2)); // floor(-11.5)
        Assert.Equal(-14, Formula.GetStatValue(-10, 0.15f, 3));
        // There are nine doublings from level 1 to level 10, and 2^9 = 512.
        Assert.Equal(512, Formula.GetStatValue(1, 1f, 10));     // doubles up to level 10
        Assert.Equal(1019, Formula.GetStatValue(1, 1f, 11));    // then x1.99: ceil(1018.88)
    }

    [Fact]
    public void StatGrowthNeverFallsBelowOnePercent()
    {
        // 0.01 - 0.01 would be 0 at level 11; the floor keeps 1 %, so ceil(1.01 * 10) = 11.
        Assert.Equal(11, Formula.GetStatValue(1, 0.01f, 11));
    }

    [Fact]
    public void GoldDropStepsUpEveryTenLevels()
    {
        Assert.Equal(5, Formula.GetGoldDropAmount(1, 5));
        Assert.Equal(5, Formula.GetGoldDropAmount(10, 5));
        // Levels 1 to 10 give the base of 5, and level 11 is the first to double it.
        Assert.Equal(10, Formula.GetGoldDropAmount(11, 5));
    }

    [Fact]
    public void XpDropIsBaseTimesLevelToTheMultiplier()
    {
        // 4 to the power 1.5 is 8, and 8 times the base of 10 is 80.
        Assert.Equal(80, Formula.GetExpDropAmount(4, 10, 1.5f));
        Assert.Equal(28, Formula.GetExpDropAmount(2, 10, 1.5f)); // 28.28 floored
    }

    [Fact]
    public void DefenceRegenIsATenthSlowedPerHundredAndAtLeastOne()
    {
        Assert.Equal(5, Formula.GetDefenceRegenRate(50));
        // A tenth of 250 is 25, and 25 / 1.2 = 20.83, which is returned as 21; for 50, the tenth
        // (5) comes back unchanged.
        Assert.Equal(21, Formula.GetDefenceRegenRate(250)); // 25 / 1.2
        // A tenth of 4 is 0.4, which is raised to the floor of 1.
        Assert.Equal(1, Formula.GetDefenceRegenRate(4));
    }
}
