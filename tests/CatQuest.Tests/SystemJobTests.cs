using System.IO;
using System.Text.RegularExpressions;
using Xunit;
using static Script;

// Pause and settings, languages, audio, HUD, presentation and debug jobs, and the demo scenes (issue 14).
public class SystemJobTests
{
    // Pause: time stops and the cursor shows; settings: the music volume twice down, the language to French (the texts change
    // at once); back, quit to the title. After a restart PlayerPrefs holds both.
    [Fact]
    public void J31_J32_J37_PausePanelSetsVolumeAndLanguageThenQuitsToTitle()
    {
        using var host = new HostRun();
        string output = host.Run([.. ToWorldMap, "look",
            "press system", "wait 1", "move 1 0 1", "press systemdown", "wait 0.1", "press systementer", "wait 1",
            "press systementer", "wait 0.1", "press systementer", "wait 0.1", "click Language", "wait 1", "look",
            "press system", "wait 1", "press systemdown", "wait 0.1", "press systemdown", "wait 0.1", "press systementer", "wait 1",
            "press systementer", "wait 3", "look"]).Replace("\r", "");
        // At full volume before the pause; the two steps down bring the music from 1 to 0.8.
        Assert.Contains("> look\nsounds: amb_overworld 1, overworld_02 1\n", output);
        Assert.Contains("cursor: shown\nsounds: amb_overworld 1, overworld_02 0.8\n", output);
        Assert.Contains("text: Volume de la musique\ntext: 80%", output);
        // The French labels show while the pause panel is still open, with no restart between.
        Assert.Contains("text: Langue\ntext: Français\ntext: Retour\nplayer: position (0, 0)", output);
        Assert.Contains("quest: MainQuest_001_PC \"Le sang de dragon\"", output);
        Assert.Contains("scenes: Title (active: Title)\ntext: Nouvelle partie", output);
        // PlayerPrefs are stored as one key, a tab and the value per entry.
        string prefs = File.ReadAllText(host.Saved("playerprefs.txt"));
        Assert.Contains("Language\tfr", prefs);
        Assert.Contains("MusicVolume\t0.8", prefs);

        // A pad plugged in at the title hides the mouse cursor (J37); pulled out, the cursor shows again.
        output = host.Run([.. ToTitleAgain, "look", "connect xbox", "wait 1", "look", "disconnect", "wait 1", "look"]).Replace("\r", "");
        Assert.Contains("sounds: overworld 0.8\nscenes: Title (active: Title)\ntext: Nouvelle partie", output);
        // The split keeps only the output after the connect, so this look must have no cursor line
        // while the pad is plugged in.
        Assert.Contains("> look\nsounds: overworld 0.8\nscenes: Title", output.Split("> connect xbox")[1]);
        Assert.Contains("pad: xbox", output);
        // After the disconnect, the cursor line must come back.
        Assert.Contains("> look\ncursor: shown\n", output.Split("> disconnect")[1]);

        // The title's labels are bound to string keys: French, then English once the language is switched there.
        output = host.Run([.. ToTitleAgain, "look", "click Settings", "wait 1", "click Language", "wait 1", "click Back", "wait 1", "look"]).Replace("\r", "");
        Assert.Contains("sounds: overworld 0.8\nscenes: Title (active: Title)\ntext: Nouvelle partie\ntext: Continuer\ntext: Options\n", output);
        Assert.Contains("scenes: Title (active: Title)\ntext: New Game\ntext: Continue\ntext: Settings\n", output);
    }

    // The HUD shows the side quest taken at the town board; in a cave the music changes and the counter shows the cave's level.
    [Fact]
    public void J34_J36_SideQuestTitleCaveLevelAndCaveMusic()
    {
        using var host = new HostRun();
        string output = host.Run([.. ToWorldMap, "move 0 1 1.4", "press interact", "wait 1", "press down", "wait 0.2", "press enter", "wait 1",
            "press yes", "wait 1", "look", "scene Cave_01", "wait 3", "look"]).Replace("\r", "");
        Assert.Contains("text: 1\ntext: Clear the Cave\nplayer", output);
        // In Cave_01 the music is cave alone, and the counter adds the cave's level after the side
        // quest's title.
        Assert.Contains("sounds: cave 1\nscenes: MainWorldMap, Cave_01 (active: Cave_01)\n" + Fps + "text: 1\ntext: Clear the Cave\ntext: Lv.2\n", output);
    }

    // The title's Settings entry opens the same settings; a mute silences the music at once; each setting is saved.
    [Fact]
    public void J31_TitleSettingsMuteTheMusic()
    {
        using var host = new HostRun();
        string output = host.Run([.. ToTitle, "click Settings", "wait 1", "click Mute Music", "click Resolution", "click Power Saving", "wait 0.5", "look", "click Back", "wait 1", "look"]).Replace("\r", "");
        Assert.Contains("sounds: overworld 0\n", output);
        Assert.Contains("text: Mute Music\ntext: On", output);
        // EndsWith: after Back, the last look ends with the title's Settings label, the frame
        // counter and the player line.
        Assert.EndsWith("text: Settings\n" + Fps + "player: position (-1000, 0) level 1 hp 50/50 mana 10/10 gold 0 xp 0\n", output);
        Assert.Contains("text: Resolution\ntext: 1280x720", output);
        string prefs = File.ReadAllText(host.Saved("playerprefs.txt"));
        Assert.Contains("MusicMuted\t1", prefs);
        Assert.Contains("Screenmanager Resolution Width\t1280", prefs);
        Assert.Contains("PowerSaving\t1", prefs);
        // The next start is at the saved resolution.
        Assert.Contains("Screen.width: 1280\nScreen.height: 720\n", host.Run("wait 1").Replace("\r", ""));
    }

    // An exception the game logs writes error.log with the save dump; the version stamp is kept in PlayerPrefs.
    [Fact]
    public void J40_J42_AnExceptionWritesTheErrorLogAndTheVersionIsStamped()
    {
        using var host = new HostRun();
        // Loading a scene name that does not exist is what makes the game log the exception here.
        host.Run([.. ToTitle, "scene Nowhere", "wait 2"]);
        string log = File.ReadAllText(host.Saved("error.log"));
        // The dump is the current save, at version 4.
        Assert.Contains("Save Dump\n{\"version\":4,", log.Replace("\r", ""));
        Assert.Contains("NullReferenceException", log);
        Assert.Contains("LastVersion\t1.0", File.ReadAllText(host.Saved("playerprefs.txt")));
    }

    // The scenes the flow never loads, opened as the editor plays them (the demo's damage texts show while it fights),
    // and the loading text of a transition.
    [Fact]
    public void J39_J44_J45_J46_J47_DemoAndTestScenesPlay()
    {
        using var host = new HostRun();
        string output = host.Run([.. ToTitle, "scene LocalizationTest", "wait 1",
            "scene CharacterCustomizer", "wait 1", "look", "click Head >", "wait 0.1", "click Weapon >", "wait 0.1", "click < Body", "wait 0.1", "look",
            "scene CoreLoopDemo", "wait 1", "click DungeonButton", "wait 3", "look", "wait 9", "look",
            "scene DemoEnd", "wait 0.4", "look", "wait 2", "click Buy Now", "look"]).Replace("\r", "");
        // The count is taken over the whole run and must be exactly nine.
        Assert.Equal(9, Regex.Matches(output, "Done testing.").Count);
        Assert.Contains("models: Fur Hat, Fur Coat\n", output);
        Assert.Contains("models: Leather Cap, Cloth Tunic, Wooden Sword\n", output);
        // Wave 1 at 0 of 5, with a -1 damage text shown while the demo fights.
        Assert.Contains("text: Wave: 1\ntext: 0/5\ntext: Max Wave: 1\n" + Fps + "text: -1\n", output);
        Assert.Contains("text: Wave: 2\ntext: 1/5\ntext: Max Wave: 2", output);
        Assert.Contains("text: Loading\n", output);
        Assert.Contains("steam: store overlay 0 k_EOverlayToStoreFlag_AddToCartAndShow", output);
        Assert.Contains("sounds: music_victory_theme 1", output);
    }

    // The timed demo end returns to the title by itself.
    [Fact]
    public void J44_TimedDemoEndReturnsToTitle()
    {
        using var host = new HostRun();
        // French is chosen at the first run. ToTitle[2..] drops ToTitle's own first wait and its
        // English click.
        string output = host.Run(["wait 4", "click Français", .. ToTitle[2..], "scene TimedDemoEnd", "wait 3", "look", "wait 6", "look"]).Replace("\r", "");
        Assert.Contains("scenes: Title, TimedDemoEnd (active: TimedDemoEnd)\ntext: Merci d'avoir joué !", output);
        // EndsWith: the last look must be the title, reached with no command beyond the waits.
        Assert.EndsWith("scenes: Title (active: Title)\ntext: Nouvelle partie\ntext: Continuer\ntext: Options\n" + Fps + "player: position (-1000, 0) level 1 hp 50/50 mana 10/10 gold 0 xp 0\n", output);
    }
}
