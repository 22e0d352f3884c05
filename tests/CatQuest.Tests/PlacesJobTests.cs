/*
 * The tests play the host through scripted walks from the world map, split the printed text at
 * their look commands and check each slice and the save files. The shared arrays are moves and key
 * presses tuned to the coordinates above, so they must be retuned if a position in the game
 * changes.
 */
using System.IO;
using Xunit;
using static Script;

// Places and gear (issue 12): the cave, chests, Kit Cat's smithy, the inventory. World map: cave (0,-3), Kit Cat (3,3),
// gold chest (6,-2), coin chest (-6,-2); in the cave the player starts at (0,-2), its exit is at (0,-3), its chest at (2,-2).
public class PlacesJobTests
{
    static readonly string[] ToCave = { "move 0 -1 1.5", "wait 0.5", "press interact", "wait 3" };
    /// <summary>
    /// Starts from the cave's entry point at (0,-2), walks right toward the chest at (2,-2), opens
    /// it and dismisses its loot text.
    /// </summary>
    static readonly string[] OpenCaveChest = { "move 1 0 0.95", "wait 0.5", "press interact", "wait 2", "press enter", "wait 2" };
    // The first quest's two rattys, its story read to the end: 210 gold, at (5.21, 0.24).
    static readonly string[] EarnGold = ["move 1 0 2.2", "wait 1", .. Repeat(5, "press attack", "wait 0.6"), "wait 3", .. Repeat(18, "press enter", "wait 1")];
    /// <summary>
    /// Runs after EarnGold. Its first direction (-0.625, 0.781) is the unit vector from about
    /// (5.21, 0.24) to the smithy at (3,3): the offset (-2.21, 2.76) divided by its length, 3.54.
    /// </summary>
    static readonly string[] ToSmithyChest = { "move -0.625 0.781 1.68", "wait 0.5", "press interact", "wait 3", "move 0.7071 0.7071 1.347", "wait 0.5" };
    /// <summary>
    /// Interact opens the offer, enter shows the price question, yes pays and the last enter
    /// dismisses the loot. J21 and J22 each run it more than once.
    /// </summary>
    static readonly string[] BuyChest = { "press interact", "wait 2", "press enter", "wait 1", "press yes", "wait 2", "press enter", "wait 2" };

    [Fact]
    public void J19_ClearingTheCaveShowsCompleteCreditsItAndTheExitLeadsBackToItsDoor()
    {
        using var host = new HostRun();
        // Cleared, then its chest opened: the cave's marker goes; the dust plays in the cave without the wind, outside both.
        var looks = host.Run([.. ToWorldMap, .. ToCave, "look world", "move 0 1 0.8", .. Repeat(6, "press attack", "wait 0.6"), "look world",
            "move 0.715 -0.699 1.85", "wait 0.5", "press interact", "wait 2", "press enter", "wait 2", "press enter", "wait 1",
            "move -0.939 -0.344 1.3", "wait 0.5", "press interact", "wait 3", "look world"]).Replace("\r", "").Split("> look world\n");
        // looks[0] holds everything before the first look, so looks[1] is the cave just entered,
        // looks[2] is after the six attacks and looks[3] is back on the world map.
        Assert.Contains("scenes: MainWorldMap, Cave_01 (active: Cave_01)\n", looks[1]);
        Assert.Contains("text: Catnip Cave\ntext: Cave\n", looks[1]);
        Assert.Contains("looks: sound cave, DustParticles playing\n", looks[1]);
        Assert.Contains("text: Complete!", looks[2]);
        Assert.DoesNotContain("enemy: ratty", looks[2]);
        Assert.Contains("scenes: MainWorldMap (active: MainWorldMap)", looks[3]);
        // Leaving the cave puts the player just below its door at (0,-3), not at the world map's
        // start.
        Assert.Contains("player: position (0, -3.15)", looks[3]);
        Assert.Contains("button: cave_01_trigger UI_enter_button\n", looks[3]);
        Assert.Contains("markers: town_01_trigger, monument_01_trigger, temple_trigger, temple_lightnyan_trigger, ", looks[3]);
        Assert.Contains("WindStreaks playing, DustParticles playing", looks[3]);
        Assert.Contains("\"id\": \"cave_01_trigger\"", File.ReadAllText(host.Saved("save.dat")));
    }

    [Fact]
    public void J20_WorldAndCaveChestsGiveTheirLootOnceAndAGoldChestWantsItsKey()
    {
        using var host = new HostRun();
        // The walk goes to the gold chest at (6,-2), then the coin chest at (-6,-2). The 5.71 leg
        // is about twice the 2.86 leg because x=6 to x=-6 is twice the distance of 0 to 6.
        var looks = host.Run([.. ToWorldMap, "move 0 -1 0.95", "move 1 0 2.86", "wait 0.5", "press interact", "wait 2", "look", "press enter", "wait 1",
            "move -1 0 5.71", "wait 0.5", "press interact", "wait 1", "look", "move 0.986 -0.164 2.9", "wait 0.5", "press interact", "wait 3",
            .. OpenCaveChest, "look"]).Replace("\r", "").Split("> look\n");
        Assert.Contains("text: This chest needs a golden key.", looks[1]);
        // The trailing space keeps a value such as gold 500 from matching.
        Assert.Contains("gold 50 ", looks[2]);
        Assert.Matches("text: (Wooden Sword|Cloth Tunic)\ntext: 1\n", looks[3]);
        string save = File.ReadAllText(host.Saved("save.dat"));
        Assert.Contains("\"id\": \"world_chest_coins\"", save);
        Assert.Contains("\"id\": \"cave_01_chest\"", save);
        // The locked gold chest stays unopened, so its id never reaches the save.
        Assert.DoesNotContain("world_chest_gold", save);

        // After a reload the coin chest stays open: nothing more to take.
        var again = host.Run([.. ToTitleAgain, "click Continue", "wait 8", "press enter", "wait 1", "press enter", "wait 1",
            "press enter", "wait 2", "move 0 -1 0.95", "move -1 0 2.86", "wait 0.5", "press interact", "wait 1", "look"]);
        // This position shows that the walk reached the coin chest again.
        Assert.Contains("player: position (-6.14, -1.9)", again);
        Assert.Contains("gold 50 ", again);
    }

    [Fact]
    public void J21_KitCatSellsChestsForGoldAndRefusesWhenTheGoldRunsShort()
    {
        using var host = new HostRun();
        // EarnGold brings 210 gold. The first chest at 100 leaves 110, the second leaves 10 and
        // the third attempt is refused.
        var looks = host.Run([.. ToWorldMap, .. EarnGold, .. ToSmithyChest, "look", "press interact", "wait 2", "press enter", "wait 1", "look",
            "press yes", "wait 2", "press enter", "wait 2", "look", "press enter", "wait 2", .. BuyChest, "look", "press enter", "wait 2", "look", "press interact", "wait 2",
            "press enter", "wait 1", "look"]).Replace("\r", "").Split("> look\n");
        Assert.Contains("scenes: MainWorldMap, Kitcat_smithy (active: Kitcat_smithy)", looks[1]);
        Assert.Contains("gold 210 ", looks[1]);
        // Enter shows the price before any gold is taken. Yes then pays.
        Assert.Contains("text: Buy this chest?\ntext: It costs 100 gold.\n", looks[2]);
        Assert.Matches("text: (Wooden Sword|Cloth Tunic)\n", looks[3]);
        Assert.Contains("gold 110 ", looks[3]);
        Assert.Contains("gold 10 ", looks[4]);
        // the gold counter, typed from 110 down to 10
        Assert.Contains("(active: Kitcat_smithy)\n" + Fps + "text: 2\ntext: 10\n", looks[5]);
        // With 10 gold, less than the 100 the chest costs, the purchase fails and the gold stays
        // the same.
        Assert.Contains("text: Not enough gold.", looks[6]);
        Assert.Contains("gold 10 ", looks[6]);
        // The trailing comma requires the saved field to be exactly 10.
        Assert.Contains("\"gold\": 10,", File.ReadAllText(host.Saved("save.dat")));
    }

    [Fact]
    public void J22_TheInventorySortsAndEquipsGearAndADuplicateUpgradesIt()
    {
        using var host = new HostRun();
        var looks = host.Run([.. ToWorldMap, .. EarnGold, .. ToSmithyChest, .. BuyChest, "press enter", "wait 2", .. BuyChest, "press enter", "wait 2",
            "press inventory", "wait 1", "press sort", "wait 0.5", "press right", "wait 0.5", "look", "click equipButton", "wait 0.5", "look",
            "press inventory", "wait 1", "move -0.5547 -0.8321 1.717", "wait 0.5", "press interact", "wait 3", "move -0.447 -0.894 3.19", "wait 0.6",
            "press interact", "wait 3", .. OpenCaveChest, "look"]).Replace("\r", "").Split("> look\n");
        // Two chests, the same item twice: it goes up a level.
        Assert.Contains("text: Lv 2\ntext: Lv 1\n", looks[1]);
        Assert.Contains("text: Cloth Tunic\ntext: Lv.2\n", looks[1]);
        Assert.Contains("gear: Leather Cap level 1, Cloth Tunic level 2 (worn); attack 11 magic 11 defence 4 hp 66", looks[2]);
        Assert.Contains("player sprites: head_default, body_cloth_tunic", looks[2]);
        // The cave's chest, the same again: the worn piece goes up once more.
        Assert.Contains("gear: Leather Cap level 1, Cloth Tunic level 3 (worn);", looks[3]);
        // Carriage returns are removed so the multi-line JSON match below works on every platform.
        string save = File.ReadAllText(host.Saved("save.dat")).Replace("\r", "");
        Assert.Contains("\"level\": 3", save);
        // The newline and eight-space indentation must match the save's formatting exactly.
        Assert.Contains("\"equipmentEquipped\": [\n        -1,\n        5,", save);
    }
}
