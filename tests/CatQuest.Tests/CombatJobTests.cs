using System.IO;
using Xunit;
using static Script;

// Combat jobs (issue 9) on MainWorldMap: the ratty field (field_spawner, 3 rattys, 30 s respawn) up-left of the
// start, the cat mage (field_mage_spawner) down-right.
public class CombatJobTests
{
    static readonly string[] ToField = { "move -0.6 0.8 2.4" };
    static readonly string[] Fight = { "press attack", "wait 0.5", "press attack", "wait 0.5", "press attack", "wait 0.5", "press attack", "wait 2" };
    // Rows 0.84 apart over about 2.5 x 2.5 around the fight, back to where it started: the orbs are picked up.
    static readonly string[] Sweep = { "move -1 0 0.6", "move 0 1 0.6", "move 1 0 1.2", "move 0 -1 0.4", "move -1 0 1.2", "move 0 -1 0.4",
        "move 1 0 1.2", "move 0 -1 0.4", "move -1 0 1.2", "move 1 0 0.6", "move 0 1 0.6" };

    /// <summary>
    /// Runs the world-map start and then the commands. Splitting on each "&gt; look" echo puts
    /// everything before the first look in looks[0], and the n-th look's output in looks[n].
    /// </summary>
    static string[] Looks(HostRun host, params string[] commands) =>
        host.Run([.. ToWorldMap, .. commands]).Replace("\r", "").Split("> look\n");

    [Fact]
    public void J14_HitsKillTheRattysWhoseOrbsGiveGoldAndXpUntilTheLevelRises()
    {
        using var host = new HostRun();
        var looks = Looks(host, [.. ToField, "wait 0.5", "press attack", "wait 0.2", "look", .. Fight, "move -0.59 -0.81 0.76", "wait 1", .. Sweep, "look",
            "wait 18", .. Fight, .. Sweep, "wait 20", "move 0 -1 0.1", .. Fight, "move 0.18 0.98 0.25", "wait 1", "look", "wait 4", "look"]);
        // One hit takes the ratty from 20 to 10, and the same 10 floats up as world text.
        Assert.Contains("enemy: ratty level 1 hp 10/20", looks[1]);
        Assert.Contains("world text: 10\n", looks[1]);
        // One or two digits only, so a bar still at 100% fails the match.
        Assert.Matches(@"enemy hp bar: [1-9]?\d%\n", looks[1]);
        // After the first fight, hits have taken the player from 50 to 35, and the orbs have given
        // 30 gold and 30 xp.
        Assert.Contains("level 1 hp 35/50 mana 10/10 gold 30 xp 30\n", looks[2]);
        Assert.DoesNotContain("orb:", looks[2]);
        // The fifth ratty's xp orb: 50 xp is level 2 (ExpToNextLevel(1)), with level 2's stats; the game saves it.
        Assert.Contains("level 2 hp 55/55 mana 10/10 gold 50 xp 0\n", looks[3]);
        Assert.Contains("text: +5\ntext: +1\ntext: +1\n", looks[3]);
        Assert.Contains("world text: Level up!\nworld text: 2\n", looks[3]);
        Assert.Contains("\"level\": 2", File.ReadAllText(host.Saved("save.dat")));
        // The xp bar and the stats fade out; the HUD's level emblem stays.
        Assert.Contains("text: 2\nplayer:", looks[4]);
        // No look in the whole run may show an exception.
        Assert.DoesNotContain("Exception", string.Concat(looks));
    }

    [Fact]
    public void J15_TheCatMageNoticesChasesAndHitsWithATellAndCastsItsTrap()
    {
        using var host = new HostRun();
        var looks = Looks(host, "move 0.675 -0.737 3.4", "wait 0.3", "look", "wait 1.2", "look");
        Assert.Contains("enemy: cat_mage level 1 hp 30/30", looks[1]);
        Assert.Contains("enemy tell: ", looks[1]);
        Assert.Contains("enemy hp bar: 100%", looks[1]);
        // Its melee hit (attack 6) and a tick of its cattrap_enemy (magic 8).
        Assert.Contains("player: position (4.85, -5.29) level 1 hp 40/50", looks[2]);
        // The melee hit and then the trap tick: 50 - 6 - 4 = 40.
        Assert.Contains("world text: -6\nworld text: -4\n", looks[2]);
        // 40 of 50 is 80%.
        Assert.Contains("player hp bar: 80%", looks[2]);
    }

    [Fact]
    public void J16_ADashDuringARattysTellRollsThroughItsHitUnharmed()
    {
        using var host = new HostRun();
        var looks = Looks(host, [.. ToField, "wait 0.5", "look", "press dash", "wait 0.35", "look", "wait 1.3", "look"]);
        Assert.Contains("player: position (-3.04, 4.06) level 1 hp 50/50", looks[1]);
        Assert.Contains("enemy tell: ", looks[1]);
        // 0.4 (dashDistance) toward the rattys, still in their reach, and their hits pass through; a next one lands.
        Assert.Contains("player: position (-3.28, 4.38) level 1 hp 50/50", looks[2]);
        // The player has not moved since the last look; the hit that does land takes 5, so 50
        // becomes 45.
        Assert.Contains("player: position (-3.28, 4.38) level 1 hp 45/50", looks[3]);
    }
}
