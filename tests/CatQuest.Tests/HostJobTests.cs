using System.IO;
using Xunit;
using static Script;

// The start (issue 7): each job runs the host as a process on its own data folder.
public class HostJobTests
{
    // Booted as on Windows (J41): the game adds Razer Chroma, whose base animation the keyboard plays; the boot overlay
    // shows the frame counter (J48).
    [Fact]
    public void J01_J41_J48_BootBuildsTheGameAndWritesThePlayerFile()
    {
        // The platform option goes on the host's command line, so the Windows-only checks below
        // (device dump, keyboard animation) hold only for this run.
        using var host = new HostRun { Options = "--platform WindowsPlayer" };
        // The first look comes a tenth of a second into the boot and the second a second in, so
        // the level-up check covers the whole logo.
        string output = host.Run("wait 0.1", "look", "wait 0.9", "look");
        Assert.Contains("[Gardaro] ==DumpDeviceInfo==", output);
        Assert.Contains("scenes: Cutscene_Gardaro", output);
        // The cat starts at level 1 (GameData's inspector value): no level-up during the logo.
        Assert.DoesNotContain("sfx_level_up", output);
        // Carriage returns are stripped so the match holds with Windows line endings. The
        // overlay's line (Fps) must come right before the player line.
        Assert.Contains(Fps + "player: position (-1000, 0)", output.Replace("\r", ""));
        Assert.Contains("keyboard: RazerGreen_Keyboard.chroma", output);
        // The player file lands in this run's own data folder, so an earlier test cannot have left
        // it there.
        Assert.True(File.Exists(host.Saved("player.dat")));
        Assert.DoesNotContain("Exception", output);
    }

    // The prologue is skipped with a mouse click (J02).
    [Fact]
    public void J02_J03_FirstRunChoosesTheLanguageThenTheTitleMenuConfirmsANewGame()
    {
        using var host = new HostRun();
        // In order: choose the language on first run, click past the caption, click Continue
        // (which has no save yet), then New Game, which asks for confirmation; "press no" keeps
        // the title.
        string output = host.Run(["wait 4", "look", "click English", "wait 2", "click Caption", "wait 3", "look", "click Continue", "click New Game", "wait 1", "look", "press no", "wait 1", "look"]);
        Assert.Contains("scenes: LanguageSelect (active: LanguageSelect)\ntext: English\ntext: Français", output);
        Assert.Contains("scenes: Title (active: Title)\ntext: New Game\ntext: Continue\ntext: Settings\n" + Fps + "player", output);
        Assert.Contains("text: Are you sure?", output);
        // Refusing the confirmation leaves the title as the last thing shown, with the player
        // unchanged.
        Assert.EndsWith("text: Settings\n" + Fps + "player: position (-1000, 0) level 1 hp 50/50 mana 10/10 gold 0 xp 0\n", output.Replace("\r", ""));
        // The preference is stored as key, tab, value.
        Assert.Contains("Language\ten", File.ReadAllText(host.Saved("playerprefs.txt")));
        // A second process on the same data folder reads the saved language, so it opens on the
        // prologue without asking again.
        Assert.Contains("scenes: Cutscene_Prologue", host.Run("wait 4", "look"));
    }

    [Fact]
    public void J04_NewGameWakesThePlayerOnTheWorldMapWithTheFirstQuestsDialog()
    {
        using var host = new HostRun();
        string output = host.Run([.. ToTitle, .. NewGame, "look", .. ReadDialog, "look"]);
        // The first dialog line follows the overlay line directly.
        Assert.Contains("scenes: MainWorldMap (active: MainWorldMap)\n" + Fps + "text: Wake up, hero!", output);
        Assert.Contains("quest: MainQuest_001_PC \"The Dragonblood\" step 0 DialogBlock", output);
        // Reading the dialog moves the quest from step 0 to step 4.
        Assert.Contains("quest: MainQuest_001_PC \"The Dragonblood\" step 4 GOTO mq001_goto_trigger", output);
        // Starting a new game writes the save at once.
        Assert.Contains("\"mainQuestId\": \"MainQuest_001_PC\"", File.ReadAllText(host.Saved("save.dat")));
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void J05_ContinueStandsAtTheSavedCheckpointAndATamperedSaveIsRefused()
    {
        using var host = new HostRun();
        host.Run(ToWorldMap);
        string[] toContinue = [.. ToTitleAgain, "click Continue", "wait 3", "look"];
        // The save of the first spell loads back as it was: the skill stays, unlocked and equipped, not paid back as gold.
        string output = host.Run([.. toContinue, "wait 5", "move -1 0 0.9", "press interact", "wait 3"]);
        // The skill is still level 1 in slot 1 with gold 0, so it was not refunded as gold on
        // load.
        Assert.Contains("player: position (0, 0) level 1 hp 50/50 mana 10/10 gold 0 xp 0\nskills: flamepurr level 1 in slot 1\n", output.Replace("\r", ""));
        string save = File.ReadAllText(host.Saved("save.dat"));
        Assert.Contains("\"x\": -2", save);
        output = host.Run(toContinue);
        Assert.Contains("scenes: MainWorldMap", output);
        Assert.Contains("player: position (-2, 0) level 1 hp 50/50 mana 10/10 gold 0 xp 0", output);
        Assert.Contains("step 4 GOTO mq001_goto_trigger", output);

        // Changing one value in the save file is enough for the load to reject it.
        File.WriteAllText(host.Saved("save.dat"), save.Replace("\"gold\": 0", "\"gold\": 999"));
        output = host.Run(toContinue);
        Assert.Contains("SaveUtil - Validation error", output);
        Assert.Contains("scenes: Title (active: Title)", output);
        Assert.DoesNotContain("MainWorldMap", output);
    }

    [Fact]
    public void J06_ReturnToTitleResetsTheGameForANewStart()
    {
        using var host = new HostRun();
        string output = host.Run([.. ToWorldMap, "scene DemoEnd", "wait 1", "click Return to Title", "wait 3", "look", .. NewGame, "look"]);
        // The title has its music again after LateReset stopped every sound.
        Assert.Contains("sounds: overworld 1\nscenes: Title (active: Title)\ntext: New Game", output.Replace("\r", ""));
        Assert.EndsWith("text: Wake up, hero! / You carry the mark of the Dragonblood.\nplayer: position (0, 0) level 1 hp 50/50 mana 10/10 gold 0 xp 0\nquest: MainQuest_001_PC \"The Dragonblood\" step 0 DialogBlock\n", output.Replace("\r", ""));
        Assert.DoesNotContain("Exception", output);
    }
}
