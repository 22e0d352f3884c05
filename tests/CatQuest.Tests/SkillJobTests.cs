using System.IO;
using Xunit;
using static Script;

// Skill jobs (issue 10): cast a skill, the skill loadout, the Arcane Temple. Flamepurr (2 mana) is given in slot 1.
public class SkillJobTests
{
    // Past the quest's goto trigger at (3, 0) to its two rattys.
    static readonly string[] ToRattys = { "move 1 0 2.2", "wait 1" };

    // At a world map's temple trigger: into the Arcane Temple (start (0, -2)), up to the temple's altar (healing paw's at (0, 1),
    // lightnyan's at (-2, 1)), the mage's two lines, then the price.
    static string[] ToTheMage(string walk) => ["press interact", "wait 3", walk, "wait 0.5", "press interact", "wait 2", "look",
        "press enter", "wait 1", "look", "press enter", "wait 1", "press enter", "wait 1", "look"];
    // From the altar down to the exit trigger (0, -3), and out.
    static string[] Leave(string walk) => [walk, "wait 0.5", "press interact", "wait 3", "look"];

    [Fact]
    public void J12_TheMageTeachesHealingPawForGoldThenItIsEquippedAndHeals()
    {
        using var host = new HostRun();
        // The first quest (the two rattys burnt, their gold picked up) and the next ones' dialogs: 220 gold.
        string[] quests = ["press skill1", "wait 5", .. Repeat(8, "press enter", "wait 3")];
        string[] equip = { "press enter", "wait 3", "press right", "wait 0.3", "press right",
            "wait 0.3", "press enter", "wait 0.5", "press equipskill2", "wait 0.5", "look", "press inventory", "wait 1" };
        // Removing carriage returns keeps the "\n" matches working on Windows. Splitting on the
        // echoed "> look" line puts the output before the first look in looks[0] and the i-th
        // look's output in looks[i].
        var looks = host.Run([.. ToWorldMap, .. ToRattys, .. quests, "look", "move -0.931 -0.365 3.9", "wait 0.5", .. ToTheMage("move 0 1 1.3"), "press yes", "wait 4", "look",
            .. equip, .. Leave("move 0 -1 2"), "move 0.93 -0.36 3.7", "wait 1.6", "look", "press skill2", "wait 0.4", "look"]).Replace("\r", "").Split("> look\n");
        // The quests leave 220 gold, enough for the 100-gold price checked next.
        Assert.Contains("gold 220", looks[1]);
        // The altar keeps its button (the price) while the mage speaks.
        Assert.Contains("scenes: MainWorldMap, ArcaneTemple (active: ArcaneTemple)\n" + Fps + "text: 100\ntext: This is Healing Paw.", looks[2]);
        Assert.Contains("text: Learn Healing Paw for 100 gold?", looks[3]);
        Assert.Contains("text: Learn this spell?\ntext: It costs 100 gold.", looks[4]);
        Assert.Contains("text: Healing Paw\ntext: 1\n", looks[5]);
        // 220 minus the 100-gold price leaves 120.
        Assert.Contains("gold 120", looks[5]);
        Assert.Contains("skills: flamepurr level 1 in slot 1, healing_paw level 1\n", looks[5]);
        // The purchase is written to the save at once. The pretty-printed JSON's indentation is
        // part of the match.
        Assert.Contains("\"id\": \"healing_paw\",\n            \"level\": 1", File.ReadAllText(host.Saved("save.dat")).Replace("\r", ""));
        Assert.Contains("text: Healing Paw\ntext: Heals you.\ntext: +20\n", looks[6]);
        Assert.Contains("healing_paw level 1 in slot 2", looks[6]);
        Assert.Contains("scenes: MainWorldMap (active: MainWorldMap)\n", looks[7]);
        Assert.Contains("player: position (-3, -3)", looks[7]);
        // hurt by the cat mage, then healed
        Assert.Contains("mana 10/10", looks[8]);
        // Full mana but not full hp shows that the cat mage's hit landed before the heal.
        Assert.DoesNotContain("hp 55/55", looks[8]);
        // The heal costs 3 mana (10 to 7) and shows +20 in the world.
        Assert.Contains("hp 55/55 mana 7/10", looks[9]);
        Assert.Contains("world text: 20\n", looks[9]);
    }

    // At lightnyan's temple (-10, 2): the temple of each skill leads to that skill's altar.
    [Fact]
    public void J12_WithTooLittleGoldTheMageRefusesAndTheTempleIsLeft()
    {
        using var host = new HostRun();
        // A new game has 0 gold, below Lightnyan's 150-gold price.
        var looks = host.Run([.. ToWorldMap, "move -0.98 0.2 5", "wait 0.5", .. ToTheMage("move -0.55 0.83 1.76"), "press enter", "wait 1",
            .. Leave("move 0.45 -0.89 2.2")]).Replace("\r", "").Split("> look\n");
        Assert.Contains("text: This is Lightnyan.", looks[1]);
        Assert.Contains("text: Learn Lightnyan for 150 gold?", looks[2]);
        Assert.Contains("text: Not enough gold.", looks[3]);
        // A refused purchase leaves the gold and the loadout unchanged.
        Assert.Contains("gold 0", looks[3]);
        Assert.Contains("skills: flamepurr level 1 in slot 1\n", looks[3]);
        Assert.Contains("scenes: MainWorldMap (active: MainWorldMap)\n", looks[4]);
        Assert.Contains("player: position (-10.29, 2.1)", looks[4]);
    }

    [Fact]
    public void J17_J41_ACastSpendsItsManaAndItsFireHurtsTheEnemiesInReach()
    {
        // The keyboard lighting checked below (J41) is expected only on the Windows platform.
        using var host = new HostRun { Options = "--platform WindowsPlayer" };
        var looks = host.Run([.. ToWorldMap, .. ToRattys, "look", "press skill1", "wait 0.3", "look"]).Replace("\r", "").Split("> look\n");
        Assert.Contains("mana 10/10", looks[1]);
        Assert.DoesNotContain("hp 5/20", looks[1]);
        // magic 10 x 150 % on each ratty in reach
        Assert.Contains("mana 8/10", looks[2]);
        // Each ratty has 20 hp and takes 15 (10 x 150 %), which leaves 5. Counting the splits
        // requires both rattys to show it.
        Assert.Equal(2, looks[2].Split("enemy: ratty level 1 hp 5/20").Length - 1);
        // J41: on Windows the cast lights the keyboard with its skill's animation.
        Assert.Contains("keyboard: SkillFlamepurr_Keyboard.chroma", looks[2]);
        Assert.DoesNotContain("Exception", looks[2]);
    }

    [Fact]
    public void J17_WithoutTheManaASkillCostsItIsNotCast()
    {
        using var host = new HostRun();
        // Five casts at 2 mana each drain 10 to 0 without the warning. Only the sixth cast, made
        // with no mana, shows it.
        var looks = host.Run([.. ToWorldMap, "press skill1", "wait 0.7", "press skill1", "wait 0.7", "press skill1", "wait 0.7", "press skill1", "wait 0.7",
            "press skill1", "wait 0.7", "look", "press skill1", "wait 0.3", "look"]).Replace("\r", "").Split("> look\n");
        Assert.Contains("mana 0/10", looks[1]);
        Assert.DoesNotContain("No mana!", looks[1]);
        Assert.Contains("mana 0/10", looks[2]);
        Assert.Contains("world text: No mana!", looks[2]);
    }

    [Fact]
    public void J18_TheSkillTabUnequipsASkillAndEquipsItIntoTheSlotChosenUnlessCancelled()
    {
        using var host = new HostRun();
        string output = host.Run([.. ToWorldMap, "press inventory", "wait 1", "press pageright", "wait 1", "press right", "wait 0.5", "look",
            "press enter", "wait 0.5", "look", "press enter", "wait 0.5", "press cancelequip", "wait 0.5", "press equipskill3", "wait 0.5", "look",
            "press enter", "wait 0.5", "press equipskill2", "wait 0.5", "look", "press inventory", "wait 1", "press skill1", "wait 1", "look",
            "press skill2", "wait 1", "look"]).Replace("\r", "");
        // This skill card text is checked on the whole output, not on one look.
        Assert.Contains("text: Lv.1\ntext: Flamepurr\ntext: Burns an enemy.\ntext: 15\ntext: DMG\n", output);
        var looks = output.Split("> look\n");
        // Slot 1 at first, then unequipped; a cancelled equip keeps it out of every slot, and a
        // later equip puts it in slot 2.
        Assert.Contains("skills: flamepurr level 1 in slot 1\n", looks[1]);
        Assert.Contains("skills: flamepurr level 1\n", looks[2]);
        Assert.Contains("skills: flamepurr level 1\n", looks[3]);
        Assert.Contains("skills: flamepurr level 1 in slot 2\n", looks[4]);
        // With flamepurr moved, skill1 casts nothing, while skill2 spends flamepurr's 2 mana.
        Assert.Contains("mana 10/10", looks[5]);
        Assert.Contains("mana 8/10", looks[6]);
    }
}
