using System.IO;
using Xunit;
using static Script;

// World map jobs (issue 8). `look world` adds the camera, the interact button, the markers, the objective tracker,
// the objects the world grid keeps on, the looks and the player's animation state (host/Scenes.WorldMap.cs).
public class WorldMapJobTests
{
    /// <summary>
    /// Removing carriage returns keeps the "\n" matches working. Splitting on the echoed "&gt; look
    /// world" line leaves the output before the first one in index 0.
    /// </summary>
    static string[] Looks(HostRun host, params string[] commands) =>
        host.Run([.. ToWorldMap, .. commands]).Replace("\r", "").Split("> look world\n");

    [Fact]
    public void J08_J38_WalkingSouthSwitchesTheFarRowOnAndBackOffAndTheLooksRun()
    {
        using var host = new HostRun();
        var looks = Looks(host, "look world", "move 0 -1 3.4", "look world", "move 0 1 3.4", "look world",
            "move 0 -1 1.35", "press interact", "wait 3", "look world", "move 0 -1 0.5", "wait 0.5", "press interact", "wait 3", "look world");
        Assert.Contains("wnpc_near, cloud_near, sparkle_01", looks[1]);
        Assert.DoesNotContain("wnpc_far", looks[1]);
        Assert.Contains("player: position (0, -7.05)", looks[2]);
        Assert.Contains("wnpc_near, wnpc_far, cloud_near, cloud_far, sparkle_01", looks[2]);
        Assert.DoesNotContain("wnpc_far", looks[3]);
        // Only "0.0" is pinned, since the walk back may stop slightly off 0.
        Assert.Contains("player: position (0, 0.0", looks[3]);
        // J38: the shore's ambience plays while the player is on it, the sign shows near it, the wind blows;
        // J08, J34: the run's footsteps sound and leave dust.
        Assert.Contains("sign_01 hidden", looks[1]);
        Assert.Matches("looks: .*sign_01 shown.*sound sfx_forest_ambience.*WindStreaks playing.*Dust trail", looks[2]);
        Assert.Matches("sounds: .*sfx_footstep", looks[2]);
        // Only the text after "looks:" is checked, since the sounds line may name the ambience
        // elsewhere.
        Assert.DoesNotContain("sfx_forest_ambience", looks[3].Split("looks:")[1]);
        // J34: past the shore one ambience plays at a time: the cave's music alone, then the world map's ambience once.
        Assert.Contains("sounds: cave 1\n", looks[4]);
        Assert.Contains("sounds: amb_overworld 1, overworld 1\n", looks[5]);
        Assert.DoesNotContain("Exception", string.Concat(looks));
    }

    [Fact]
    public void J09_J10_J37_ATriggerShowsItsButtonAndInteractRoutesByTriggerTypeWhileTheMarkersAndTrackerPoint()
    {
        using var host = new HostRun();
        var looks = Looks(host, "look world", "move 1 -1 2.02", "connect xbox", "look world", "press interact", "wait 1", "look world", "press enter", "wait 1",
            "disconnect", "move -1 1 2.02", "look world", "move -1 -1 2.02", "look world", "press interact", "wait 3", "look world");
        // The five temples' triggers and the watchtower's, listed in this order in every markers
        // line below.
        const string temples = "temple_trigger, temple_lightnyan_trigger, temple_purrserk_trigger, temple_astropaw_trigger, temple_cattrap_trigger, watchtower_01_trigger\n";
        // At the start no button shows, every marker is listed and the tracker reads 0.
        Assert.Contains("button: \nmarkers: town_01_trigger, cave_01_trigger, monument_01_trigger, " + temples + "tracker: 0\n", looks[1]);
        Assert.Contains("button: monument_01_trigger UI_inspect_button\n", looks[2]);
        // J37: the button's glyph is the plugged-in pad's, whose interact the touched trigger lets through; then the keyboard's.
        Assert.Contains("pad: xbox\nglyphs: WorldButton(Clone) xbox_a\n", looks[2]);
        Assert.Contains("glyphs: WorldButton(Clone) keyboard_e\n", looks[5]);
        // The tracker is held to a range of 170 to 189, not one value.
        Assert.Matches("tracker: 1[78][0-9]\n", looks[2]);
        Assert.Contains("text: An old monument.", looks[3]);
        // Back at the start: the button is gone, the visited monument's marker too.
        Assert.Contains("button: \nmarkers: town_01_trigger, cave_01_trigger, " + temples, looks[4]);
        Assert.Contains("button: temple_trigger UI_enter_button\n", looks[5]);
        Assert.Contains("scenes: MainWorldMap, ArcaneTemple (active: ArcaneTemple)", looks[6]);
    }

    [Fact]
    public void J11_J35_TheMinimapZoomsOutAndPausesTheWorldAndTheCameraFollowsAndShakes()
    {
        using var host = new HostRun();
        var looks = Looks(host, "press minimap", "wait 1", "move 1 0 0.5", "look world", "click m_MinimapButton", "wait 1", "look world",
            "move 1 0 0.5", "press skill1", "wait 0.1", "look world", "wait 0.3", "look world");
        Assert.Contains("player: position (0, 0)", looks[1]);
        // The minimap moves the camera to z -20 and pauses the world, so the move does nothing and
        // the player stays at (0, 0).
        Assert.Contains("camera: (0, 0, -20) fov 60 paused minimap\n", looks[1]);
        // Closed with the HUD's minimap button, which stays while the minimap is open.
        Assert.Contains("camera: (0, 0, -3.5) fov 60\n", looks[2]);
        // A cast shakes the camera off the player with GameValues' strong shake; after its 0.3 s the camera stands over the player.
        Assert.Matches(@"player: position \((\d\.\d+), 0\)[^$]*camera: \((?!\1, 0,)-?\d[.\d]*, -?\d[.\d]*, -3\.5\) fov 60 shake 0\.3\n", looks[3]);
        // The same capture: once the shake ends, the camera's x equals the player's again.
        Assert.Matches(@"player: position \((\d\.\d+), 0\)[^$]*camera: \(\1, 0, -3\.5\) fov 60\n", looks[4]);
    }

    [Fact]
    public void J13_TheStorysUnlocksLetTheKeyOpenTheGoldChestThePlayerWalkOnWaterAndFly()
    {
        using var host = new HostRun();
        // Before: the gold chest wants a key, the shore's boundary stops the player (off x = 0 too), flying does nothing.
        var looks = Looks(host, "move 1 -0.33 2.9", "look world", "move -1 0.33 1.9", "move 0 -1 4.2", "press fly", "wait 0.2", "look world");
        Assert.Contains("button: world_chest_gold UI_no_key_button\n", looks[1]);
        // Moving 4.2 down ends near y -8, stopped by the shore's boundary.
        Assert.Matches(@"player: position \(1\.\d+, -8\.0\d\)", looks[2]);
        Assert.Contains("animation: Idle layer PlayerMover unlocks Skills, Meta ", looks[2]);
        // MainQuest_012's unlock block, played to the story's end (a new game's walks) and continued at the catnap (-2, 0).
        using var story = new HostRun();
        story.Run(Story);
        looks = story.Run([.. ToTitleAgain, "click Continue", "wait 13", "move 0 -1 5", "look world", "press fly", "wait 0.2", "look world",
            "wait 1", "look world", "click m_FlyingButton", "wait 1", "look world", "move 0 1 4", "move 1 0 3.8", "look world"]).Replace("\r", "").Split("> look world\n");
        // The same walk down now passes y -10, onto the water the shore stopped before.
        Assert.Matches(@"player: position \(-2, -10\.\d+\)", looks[1]);
        Assert.Matches("sounds: .*sfx_water_splash", looks[1]);
        Assert.Contains("WaterSplash trail", looks[1]);
        Assert.Contains("animation: TakeOff layer PlayerMoverFlying unlocks All", looks[2]);
        Assert.Contains("animation: Fly layer PlayerMoverFlying", looks[3]);
        // Landed with the HUD's fly button, which stays while flying.
        Assert.Contains("animation: Idle layer PlayerMover ", looks[4]);
        Assert.Contains("button: world_chest_gold UI_inspect_button\n", looks[5]);
    }

    [Fact]
    public void J23_J24_ACatnapHealsSavesAndSetsTheCheckpointWhereTheDeadPlayerRespawnsAlsoFromACave()
    {
        using var host = new HostRun();
        // Hit by the field's rattys, a nap at (-2, 0), killed by the rattys, then killed in the cave.
        var looks = Looks(host, "move -0.6 1 2.8", "wait 1.5", "look world", "move 0.6 -1 2.8", "move -1 0 0.8", "press interact", "wait 0.5",
            "look world", "wait 1.5", "look world", "wait 1", "move -0.6 1 2.8", "wait 9", "look world", "wait 5", "look world",
            "wait 1", "move 0.55 -0.83 1.6", "press interact", "wait 3", "move 0 1 1", "wait 10", "look world", "wait 4", "look world");
        // 50 hp minus the rattys' hits leaves 35.
        Assert.Contains("hp 35/50", looks[1]);
        Assert.Contains("animation: Die layer PlayerMover unlocks Skills, Meta checkpoint (-2, 0, 0)", looks[2]);
        Assert.Contains("text: Game Saved", looks[3]);
        Assert.Contains("hp 50/50", looks[3]);
        // The nap's save holds the checkpoint's x of -2.
        Assert.Contains("\"x\": -2", File.ReadAllText(host.Saved("save.dat")));
        Assert.Contains("text: Game Over", looks[4]);
        Assert.Contains("hp 0/50", looks[4]);
        // The dead player respawns at the checkpoint with full hp.
        Assert.Contains("player: position (-2, 0) level 1 hp 50/50", looks[5]);
        Assert.Contains("scenes: MainWorldMap, Cave_01 (active: Cave_01)\n" + Fps + "text: Game Over", looks[6]);
        Assert.Contains("scenes: MainWorldMap (active: MainWorldMap)", looks[7]);
        // Death in the cave also returns the player to the world map's checkpoint with full hp.
        Assert.Contains("player: position (-2, 0) level 1 hp 50/50", looks[7]);
    }
}
