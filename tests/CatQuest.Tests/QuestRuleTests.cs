using Xunit;

// A quest's sequence: Start begins at its first block, also for a quest that had gone further (as a save sets it).
public class QuestRuleTests
{
    class Block : LogicBlock
    {
        public int starts;
        public override void Start() => starts++;
    }

    [Fact]
    public void StartBeginsAtTheFirstBlock()
    {
        Block first = new Block(), second = new Block();
        var quest = new Quest { questId = "SideQuest_rule", sequence = new LogicBlock[] { first, second } };
        quest.Init();
        // SetIndex(1, -1) leaves the quest on its second block, as a loaded save would; Start must
        // still run only the first block and reset the index to 0.
        quest.SetIndex(1, -1);
        quest.Start();
        Assert.Equal((1, 0, 0), (first.starts, second.starts, quest.index));
    }
}
