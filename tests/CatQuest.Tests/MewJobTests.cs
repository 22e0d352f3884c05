using System;
using System.IO;
using Steamworks;
using UnityEngine;
using Xunit;

// Issue 13: the Mew game, achievements and the development-build cheats.
public class MewJobTests
{
    internal static readonly string[] ToTitle = { "wait 4", "click English", "wait 2", "press enter", "wait 3" };
    internal static readonly string[] NewGame = { "click New Game", "wait 1", "press yes", "wait 2", "hold enter 1.5", "wait 9" };
    internal static readonly string[] ReadDialog = { "press enter", "wait 1", "press enter", "wait 1", "press enter", "wait 2" };

    // The first quest's two rats, the message and the reward; then MainQuest_002 and MainQuest_012 up to its objectives (step 8).
    internal static readonly string[] ToStep8 = { "press enter", "wait 3", "press enter", "wait 3", "press enter", "wait 1", "press enter", "wait 2",
        "press enter", "wait 3", "press enter", "wait 3", "press enter", "wait 1", "press enter", "wait 2", "press enter", "wait 1", "press enter", "wait 1", "press enter", "wait 3" };
    // From the catnap: nap, the goto, the cave (ENTER), gallery, item, shrine, messages, the last save and the reward.
    internal static readonly string[] StoryEnd = { "wait 1", "press interact", "wait 5", "move -0.45 1 0.95", "wait 2", "move 0.51 -0.86 2.55", "wait 1", "press interact", "wait 4",
        "press enter", "wait 2", "press enter", "wait 2", "press enter", "wait 3", "press enter", "wait 3", "press enter", "wait 3", "press enter", "wait 4", "look" };

    // A new game played through the data's main quests to the story's end.
    internal static readonly string[] Story = [.. ToTitle, .. NewGame, .. ReadDialog, "move 1 0 1.5", "wait 1", "move 1 0.5 0.5", "hold attack 2", "hold attack 2", "hold attack 2",
        .. ToStep8, "move -1 -0.12 2.8", .. StoryEnd];

    [Fact]
    public void J28_TheStorysEndUnlocksTheMewGameWhoseModifiersHoldUntilItsEndChestPaysTheReward()
    {
        using var host = new HostRun();
        string output = host.Run(Story);
        Assert.Contains("text: Mew Game unlocked!", output);
        Assert.Contains("\"unlocks\": 1", File.ReadAllText(host.Saved("player.dat")));

        output = host.Run("wait 4", "press enter", "wait 3", "press pageright", "wait 1", "click Mew Game", "wait 1", "click Level One", "click Nine Lives", "look",
            "press enter", "wait 1", "press yes", "wait 13", "press enter", "wait 2", "move 1 0 1.5", "wait 3", "look", "press enter", "wait 3");
        Assert.Contains("text: New Game +", output);
        Assert.Contains("text: Mew Blade\ntext: Modifiers x <size=60>2</size>", output);
        Assert.Contains("level 1 hp 50/50 mana 10/10 gold 300 xp 0", output);
        Assert.Contains("quest: MainQuest_001_Mew \"A New Life\" step 2 GOTO mq001_goto_trigger (complete)", output);
        Assert.Contains("\"livesLeft\": 9", File.ReadAllText(host.Saved("mewsave.dat")));

        output = host.Run(["wait 4", "press enter", "wait 3", "press pageright", "wait 1", "click Continue Mew Game", "wait 13", "look", .. ToStep8[2..], "move -1 0 0.95", .. StoryEnd,
            "move 0 1 0.7", "wait 1", "press interact", "wait 3", "press enter", "wait 3", "press enter", "wait 3", "look", "move 0 -1 1.4", "wait 1", "press interact", "wait 4", "look"]);
        Assert.Contains("gold 300 xp 0", output);
        Assert.Contains("scenes: MainWorldMap, Cave_01, MewGameEnd (active: MewGameEnd)", output);
        Assert.Contains("gold 1510 xp 470", output);
        Assert.Contains("Mew Blade level 1", output);
        Assert.Contains("scenes: Title (active: Title)", output);
        Assert.False(File.Exists(host.Saved("mewsave.dat")));
        Assert.Contains("\"gold\": 1510", File.ReadAllText(host.Saved("save.dat")));
    }

    // A release build ignores the debug keys.
    [Fact]
    public void J43_F10IsACheatOfDevelopmentBuildsOnly()
    {
        using var release = new HostRun();
        Assert.Contains("level 1 hp 50/50 mana 10/10 gold 0 xp 0", release.Run([.. ToTitle, .. NewGame, .. ReadDialog, "key F10", "wait 1", "look"]));
    }
}

// The achievements: in this test process, the game boots on Windows (with the Razer keyboard) with the Steam platform,
// which a test's own call lets pass.
[CollectionDefinition("Steam", DisableParallelization = true)]
public class SteamCollection { }

[Collection("Steam")]
public class SteamAchievementJobTests
{
    static void Play(params string[] commands)
    {
        foreach (var line in commands)
        {
            Program.Run(line);
            EngineLoop.RunFrame();
        }
    }

    // The story, back to the title, then a Mew run with Level One to its end: the Steam store holds the progress and the unlock.
    [Fact]
    public void J33_PlayReportsProgressAndUnlocksToSteamAndF12ResetsThem()
    {
        string data = Path.Combine(Path.GetTempPath(), "catquest-steam-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("CATQUEST_DATA_PATH", data);
        SteamAPI.StartedThroughSteam = true;
        Application.platform = RuntimePlatform.WindowsPlayer;
        Boot.Start();
        Game.instance.gameObject.AddComponent<GBSocialManager>();
        Play(MewJobTests.Story);
        Assert.True(ChromaSDK.UnityNativeChromaSDK.IsPlaying("RazerGreen_Keyboard.chroma"));
        Assert.False(Application.quitRequested);
        Assert.True(SteamUserStats.GetStat("player_level", out int level) && level == 3);
        Assert.True(SteamUserStats.GetStat("mainquests_completed", out int quests) && quests == 3);
        Assert.True(SteamUserStats.GetStat("skills_learned", out int skills) && skills == 2);
        Assert.True(SteamUserStats.GetAchievement("com.thegardaro.catquest.mew_03", out bool levelOne) && !levelOne);

        Play(["press enter", "wait 2", "press enter", "wait 2", "scene DemoEnd", "wait 1", "click Return to Title", "wait 3", "press pageright", "wait 1", "click Mew Game", "wait 1",
            "click Level One", "press enter", "wait 1", "press yes", "wait 13", "press enter", "wait 2", "move 1 0 1.5", "wait 3", "press enter", "wait 3",
            .. MewJobTests.ToStep8[2..], "move -1 0 2.45", .. MewJobTests.StoryEnd]);
        Assert.True(SteamUserStats.GetAchievement("com.thegardaro.catquest.mew_03", out levelOne) && levelOne);
        Assert.True(SteamUserStats.GetAchievement("com.thegardaro.catquest.mew_04", out bool nakedCat) && !nakedCat);

        Debug.isDebugBuild = true;
        Play("key F10", "wait 1");
        Assert.Equal(98, Game.instance.gameData.player.progression.level.Value);
        Assert.Equal(999999, Game.instance.gameData.player.currency.gold.Value);
        Assert.True(SteamUserStats.GetAchievement("com.thegardaro.catquest.mew_04", out nakedCat) && nakedCat);
        Assert.True(SteamUserStats.GetStat("skills_learned", out skills) && skills == 7);
        Play("key F12", "wait 1");
        Debug.isDebugBuild = false;
        Assert.True(SteamUserStats.GetAchievement("com.thegardaro.catquest.mew_03", out levelOne) && !levelOne);
        Assert.True(SteamUserStats.GetStat("skills_learned", out skills) && skills == 0);
        Directory.Delete(data, true);
    }
}
