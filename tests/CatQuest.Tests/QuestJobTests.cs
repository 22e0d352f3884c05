using System.IO;
using System.Linq;
using Xunit;
using static Script;

// Quests and story (issue 11): each job played through the host as a user would.
// J29's teleport subscene (the shrine) is checked on the way to the story's end, in MewJobTests' J28_J29 test.
public class QuestJobTests
{
    // MainQuest_001_PC: the go-to trigger at (3,0), the two rats of the spawner at (5,1); its message is then shown.
    static readonly string[] FirstQuest = ["move 1 0 1.43", "wait 1", "move 1 0.5 1", .. Fight(16), "wait 1"];
    // The message read, the reward shown, then MainQuest_002 (dialog, item) and MainQuest_012's opening, to its objectives.
    static readonly string[] ToChapter12 = { "press enter", "wait 6", "press enter", "wait 2", "press enter", "wait 2", "press enter", "wait 8", "press enter", "wait 2", "press enter", "wait 3" };
    // From about (4.14, 0.3), where the fight ends, to the town at (0,3) and its board.
    static readonly string[] ToTown = { "move -1 0 2", "move 0 1 1.25", "wait 1", "press interact", "wait 2" };

    /// <summary>
    /// One attack every 0.3 s, the given number of times.
    /// </summary>
    static string[] Fight(int hits) => Repeat(hits, "press attack", "wait 0.3");

    /// <summary>
    /// Joins the parts, strips carriage returns and splits on lines, so the checks compare whole
    /// lines.
    /// </summary>
    static string[] Run(HostRun host, params string[][] parts) => host.Run(parts.SelectMany(p => p).ToArray()).Replace("\r", "").Split('\n');

    [Fact]
    public void J25_TheFirstMainQuestRunsBlockByBlockToItsRewardAndTheNextQuest()
    {
        using var host = new HostRun();
        // FirstQuest[..2] reaches the go-to trigger (look at step 4); the rest moves on to the
        // spawner and fights.
        var output = Run(host, ToWorldMap, ["look"], FirstQuest[..2], ["look"], FirstQuest[2..], ["look", "press enter", "wait 2", "look", "wait 4", "look"]);
        Assert.Contains("quest: MainQuest_001_PC \"The Dragonblood\" step 4 GOTO mq001_goto_trigger", output);
        Assert.Contains("quest: MainQuest_001_PC \"The Dragonblood\" step 5 SPAWNER mq001_spawner", output);
        Assert.Contains("text: The road is safe again.", output);
        // The first quest's reward takes the player to level 2, with 50 health growing to 55.
        Assert.Contains(output, l => l.StartsWith("player:") && l.Contains("level 2 hp 55/55"));
        Assert.Contains("quest: MainQuest_001_PC \"The Dragonblood\" step 6 MessageBlock (complete)", output);
        // The last quest line must already be the next quest.
        Assert.Equal("quest: MainQuest_002 \"The Mage's Gift\" step 0 DialogBlock", output.Last(l => l.StartsWith("quest:")));
        string save = File.ReadAllText(host.Saved("save.dat"));
        Assert.Contains("\"questsCompleted\": [\n        {\n            \"id\": \"MainQuest_001_PC\"", save.Replace("\r", ""));
    }

    [Fact]
    public void J26_ASideQuestIsAcceptedAtTheTownAbandonedFromItsBoardThenCompletedInItsCave()
    {
        using var host = new HostRun();
        // The world is looked at after eight of the chapter's commands, while the shake is still
        // on.
        var output = Run(host, ToWorldMap, FirstQuest, ToChapter12[..8], ["look world"], ToChapter12[8..], ToTown,
            ["look world", "click Clear the Cave", "wait 1", "look", "press yes", "wait 2", "look"]);
        // MainQuest_012's camera blocks: the ground shakes through its dialog, then stops.
        Assert.EndsWith(" constant shake 0.05 paused", output.First(l => l.StartsWith("camera:")));
        Assert.DoesNotContain("shake", output.Last(l => l.StartsWith("camera:")));
        Assert.Contains("text: Accept this quest?", output);
        // Only the lines after the last "press yes", that is after accepting.
        var accepted = output.Skip(output.ToList().LastIndexOf("> press yes")).ToList();
        Assert.Contains("text: Clear the Cave", accepted);
        Assert.DoesNotContain("text: Accept this quest?", accepted);
        Assert.Contains("\"sideQuestId\": \"SideQuest_001\"", File.ReadAllText(host.Saved("save.dat")));

        // Continue at the board: abandon (saved), accept again, clear the cave at (0,-3), read its message, take the reward,
        // then out of the cave and back to the board.
        string[] again = ["move 0 -1 0.6", "move 0 1 0.5", "wait 1", "press interact", "wait 2"];
        output = Run(host, ToTitleAgain, ["click Continue", "wait 6"], again, ["look", "press enter", "wait 1", "press yes", "wait 6", "look"],
            again, ["click Clear the Cave", "wait 1", "press yes", "wait 2", "move 0 -1 3.02", "wait 1", "press interact", "wait 4", "move 0 1 1.1"], Fight(12),
            ["wait 1", "look", "press enter", "wait 6", "look", "move 0.029 -1 2.31", "press interact", "wait 3", "move 0 1 2.9", "press interact", "wait 2", "look"]);
        Assert.Contains("text: Abandon quest", output);
        Assert.Contains("text: The cave is quiet now.", output);
        Assert.Contains("scenes: MainWorldMap, Cave_01 (active: Cave_01)", output);
        // The side quest leaves the main quest where it stood.
        Assert.Equal("quest: MainQuest_012 \"The Last Stand\" step 8 AllBlock", output.Last(l => l.StartsWith("quest:")));
        string save = File.ReadAllText(host.Saved("save.dat"));
        Assert.Contains("\"id\": \"SideQuest_001\"", save);
        // The completed quest shows no reward.
        var board = output.Skip(output.ToList().LastIndexOf("> look")).ToList();
        Assert.Contains("text: Complete!", board);
        Assert.DoesNotContain("text: Reward", board);
    }

    [Fact]
    public void J27_AWatchtowerAndAMonumentShowTheirMessagesAndOnlyTheMonumentsVisitIsSaved()
    {
        using var host = new HostRun();
        // The watchtower at (6,3): a talk button and an info marker, its message, no visit record; back to the start.
        var output = Run(host, ToWorldMap, ["move 1 0.5 3", "wait 1", "look world", "press interact", "wait 2", "look world", "press enter", "wait 2",
            "move -1 -0.5 3"], ["move 0 -1 1.43", "move 1 0 1.43", "wait 1", "press interact", "wait 2", "look", "press enter", "wait 2", "look"]);
        // The first text line after the first look that is not the overlay line; Fps ends with a
        // newline, hence the added "\n".
        Assert.Equal("text: An old monument.", output.SkipWhile(l => l != "> look").First(l => l.StartsWith("text:") && l + "\n" != Fps));
        // After reading, the monument message is gone.
        Assert.DoesNotContain("text: An old monument.", output.Skip(output.ToList().LastIndexOf("> look")));
        Assert.Contains("button: watchtower_01_trigger UI_talk_button", output);
        Assert.Contains(output, l => l.StartsWith("markers:") && l.EndsWith("watchtower_01_trigger"));
        Assert.Contains("text: From the watchtower you see all of Felingard.", output);
        string save = File.ReadAllText(host.Saved("save.dat"));
        Assert.Contains("\"id\": \"monument_01_trigger\"", save);
        // The watchtower leaves no trace in the save.
        Assert.DoesNotContain("watchtower", save);
    }

    [Fact]
    public void J29_TheStoryCutscenesLeadToTheWorldMap()
    {
        using var host = new HostRun();
        // The scene command loads the cutscene on top of Title, which stays listed until the world
        // map replaces them.
        var output = Run(host, ToTitle, ["scene Cutscene_LeaveFoundersIsle", "wait 2", "look", "wait 6", "look", "wait 14", "look"]);
        Assert.Contains("scenes: Title, Cutscene_LeaveFoundersIsle (active: Cutscene_LeaveFoundersIsle)", output);
        Assert.Contains("scenes: Title, Cutscene_LeaveFoundersIsle, Cutscene_EnterFelingard (active: Cutscene_EnterFelingard)", output);
        Assert.Contains("scenes: MainWorldMap (active: MainWorldMap)", output);
        Assert.Contains("text: Wake up, hero! / You carry the mark of the Dragonblood.", output);
    }

    // A panel pauses the world: the rats near the town stand still while its board is open and wander once it is closed.
    [Fact]
    public void J30_AnOpenPanelPausesTheWorld()
    {
        using var host = new HostRun();
        // Two looks two seconds apart with the board open, then a third after closing it, three
        // seconds of play and reopening it.
        var output = Run(host, ToWorldMap, ["move 0 1 1.43", "wait 1", "press interact", "wait 2", "look", "wait 2", "look", "press cancel", "wait 3",
            "move 0 -1 0.6", "move 0 1 0.6", "wait 1", "press interact", "wait 2", "look"]);
        // Keeps only each look's enemy lines; Skip(1) drops what came before the first look.
        var looks = string.Join("\n", output).Split("> look").Skip(1).Select(l => string.Join("\n", l.Split('\n').Where(x => x.StartsWith("enemy:")))).ToArray();
        Assert.Contains("text: Clear the Cave", output);
        // Without rats in view, the equality below would pass trivially.
        Assert.NotEmpty(looks[0]);
        Assert.Equal(looks[0], looks[1]);
        // The rats moved while the board was closed.
        Assert.NotEqual(looks[1], looks[2]);
    }
}
