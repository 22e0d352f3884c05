using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UniRx;
using UnityEngine;
using Xunit;
using static Script;

// Issue 13: the Mew game, achievements and the development-build cheats.
public class MewJobTests
{
    // On the way to the story's end (J29, J30): the gallery shows, the quest's teleport pushes the shrine and pops it again.
    [Fact]
    public void J28_J29_TheStorysEndPastItsShrineUnlocksTheMewGameWhoseModifiersHoldUntilItsEndChestPaysTheReward()
    {
        using var host = new HostRun();
        // Story runs from the title to the end of the main story.
        string output = host.Run(Story).Replace("\r", "");
        Assert.Contains("scenes: MainWorldMap, Cave_01 (active: Cave_01)\n" + Fps + "text: The dragon falls.", output);
        Assert.Contains("scenes: MainWorldMap, Cave_01, Subscene_Shrine (active: Subscene_Shrine)\n" + Fps + "text: The old shrine glows.", output);
        // Only the text after the last look is checked: by then the shrine subscene has been
        // popped.
        Assert.DoesNotContain("Subscene_Shrine", output[output.LastIndexOf("> look")..]);
        Assert.Contains("text: Mew Game unlocked!", output);
        // The story's end is recorded as main quest index 19.
        Assert.Contains("\"mainQuestIndex\": 19", File.ReadAllText(host.Saved("save.dat")));
        // The Mew game unlock is kept in the player file, not in the save.
        Assert.Contains("\"unlocks\": 1", File.ReadAllText(host.Saved("player.dat")));

        // The right arrow turns to the Mew page; Level One and Nine Lives are the two modifiers
        // chosen before starting.
        output = host.Run([.. ToTitleAgain, "click rightArrow", "wait 1", "click Mew Game", "wait 1", "click Level One", "click Nine Lives", "look",
            "press enter", "wait 1", "press yes", "wait 13", "press enter", "wait 2", "move 1 0 1.5", "wait 3", "look", "press enter", "wait 3"]);
        Assert.Contains("text: New Game +", output);
        // Two modifiers chosen, so the counter reads 2.
        Assert.Contains("text: Mew Blade\ntext: Modifiers x <size=60>2</size>", output);
        // A Mew run starts at level 1 with 300 gold.
        Assert.Contains("level 1 hp 50/50 mana 10/10 gold 300 xp 0", output);
        Assert.Contains("quest: MainQuest_001_Mew \"A New Life\" step 2 GOTO mq001_goto_trigger (complete)", output);
        // The Mew run is saved apart from save.dat, with all nine lives left.
        Assert.Contains("\"livesLeft\": 9", File.ReadAllText(host.Saved("mewsave.dat")));

        // J03 on a phone: the title holds the mobile menu, which opens on the Mew page after the Mew save; its arrow turns it back.
        host.Options = "--platform Android";
        // Split on "> look": element 0 is what came before the first look, 1 the first look, 2 the
        // second.
        var looks = host.Run([.. ToTitleAgain, "look", "click leftArrow", "wait 1", "look"]).Split("> look");
        Assert.Contains("title: Mew page", looks[1]);
        Assert.DoesNotContain("title: Mew page", looks[2]);
        host.Options = "";

        // ToStep8 without its first two commands, since Continue already stands past them.
        output = host.Run([.. ToTitleAgain, "press pageright", "wait 1", "click Continue Mew Game", "wait 13", "look", .. ToStep8[2..], "move -1 0 0.95", .. StoryEnd,
            "move 0 1 0.7", "wait 1", "press interact", "wait 3", "press enter", "wait 3", "press enter", "wait 3", "look", "move 0 -1 1.4", "wait 1", "press interact", "wait 4", "look",
            "click New Game +", "wait 1", "look"]);
        Assert.Contains("gold 300 xp 0", output);
        Assert.Contains("scenes: MainWorldMap, Cave_01, MewGameEnd (active: MewGameEnd)", output);
        // The end chest raises 300 gold to 1500 and grants 450 xp.
        Assert.Contains("gold 1500 xp 450", output);
        Assert.Contains("Mew Blade level 1", output);
        Assert.Contains("scenes: Title (active: Title)", output);
        // Finishing the Mew run deletes its save, and its gold carries into save.dat.
        Assert.False(File.Exists(host.Saved("mewsave.dat")));
        Assert.Contains("\"gold\": 1500", File.ReadAllText(host.Saved("save.dat")));
        // The unlocked title's New Game + opens its panel, whose hidden option of that name a click does not find.
        Assert.Contains("text: <color=#0092af>New Game +</color>", output);

        // The pad's Continue, turned to the Mew page that has no save, falls back to Mew Game, which enter opens.
        output = host.Run(["connect xbox", .. ToTitleAgain, "press pageleft", "wait 1", "press enter", "wait 1", "look"]);
        Assert.Contains("text: Level One", output);
    }

    // A release build ignores the debug keys.
    [Fact]
    public void J43_F10IsACheatOfDevelopmentBuildsOnly()
    {
        using var release = new HostRun();
        // With no debug build, F10 leaves gold at 0 (compare 999999 in the Steam test).
        Assert.Contains("level 1 hp 50/50 mana 10/10 gold 0 xp 0", release.Run([.. ToWorldMap, "key F10", "wait 1", "look"]));
    }
}

// The achievements: in this test process, the game boots on Windows (with the Razer keyboard) with the Steam platform,
// which a test's own call lets pass.
[CollectionDefinition("Steam", DisableParallelization = true)]
public class SteamCollection { }

/// <summary>
/// These tests set a process-wide environment variable, static platform flags and Steam state, so
/// they must not run alongside others.
/// </summary>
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
        // Set before Boot.Start so the boot picks the Steam platform.
        SteamAPI.StartedThroughSteam = true;
        Application.platform = RuntimePlatform.WindowsPlayer;
        UnityEngine.Random.InitState(0); // as in a fresh process: the walks below are tuned to the host's runs
        Boot.Start();
        // The social manager is added after the boot, onto the game's own object.
        Game.instance.gameObject.AddComponent<GBSocialManager>();
        var levelUps = new List<(int, int, int)>();
        // The subscription is disposed right after the story, so the F10 jump to level 98 is never
        // recorded.
        using (Game.gameStream.EventsOfType<PlayerEvent>().Where(e => e.type == PlayerEvent.EventType.LEVELED_UP)
            .Subscribe(e => levelUps.Add((e.levelUpInfo.newLevel, e.levelUpInfo.oldHealth, e.levelUpInfo.newHealth))))
            Play(Story);
        // Health goes 50 to 55 at level 2, then 55 to 61 at level 3.
        Assert.Equal(new[] { (2, 50, 55), (3, 55, 61) }, levelUps); // each level-up tells the health before it
        Assert.True(ChromaSDK.UnityNativeChromaSDK.IsPlaying("RazerGreen_Keyboard.chroma"));
        Assert.False(Application.quitRequested);
        Assert.True(SteamUserStats.GetStat("player_level", out int level) && level == 3);
        Assert.True(SteamUserStats.GetStat("mainquests_completed", out int quests) && quests == 3);
        Assert.True(SteamUserStats.GetStat("skills_learned", out int skills) && skills == 2);
        // The story alone does not unlock the Level One achievement.
        Assert.True(SteamUserStats.GetAchievement("com.thegardaro.catquest.mew_03", out bool levelOne) && !levelOne);
        // Progress for an achievement past the list's empty slot, one without progress stats, changes nothing.
        GBSocialManager.instance.ReportProgress(AchievementId.MewLevelOne, 50);
        GBSocialManager.instance.ReportUIntProgress(AchievementId.MewLevelOne, 1, 1);
        Assert.True(SteamUserStats.GetStat("skills_learned", out skills) && skills == 2);

        // This continues from the state the story left in this process; no reload in between.
        Play(["press enter", "wait 2", "press enter", "wait 2", "scene DemoEnd", "wait 1", "click Return to Title", "wait 3", "press pageright", "wait 1", "click Mew Game", "wait 1",
            "click Level One", "press enter", "wait 1", "press yes", "wait 13", "press enter", "wait 2", "move 1 0 1.5", "wait 3", "press enter", "wait 3",
            .. ToStep8[2..], "move -1 0 2.45", .. StoryEnd]);
        // A Level One Mew run to its end unlocks mew_03; mew_04 stays locked.
        Assert.True(SteamUserStats.GetAchievement("com.thegardaro.catquest.mew_03", out levelOne) && levelOne);
        Assert.True(SteamUserStats.GetAchievement("com.thegardaro.catquest.mew_04", out bool nakedCat) && !nakedCat);

        // F10 works only with the debug flag. It is cleared again after F12 so later tests see a
        // release build.
        Debug.isDebugBuild = true;
        Play("key F10", "wait 1");
        // F10 sets level 98, 999999 gold and 7 learned skills, and unlocks mew_04.
        Assert.Equal(98, Game.instance.gameData.player.progression.level.Value);
        Assert.Equal(999999, Game.instance.gameData.player.currency.gold.Value);
        Assert.True(SteamUserStats.GetAchievement("com.thegardaro.catquest.mew_04", out nakedCat) && nakedCat);
        Assert.True(SteamUserStats.GetStat("skills_learned", out skills) && skills == 7);
        Play("key F12", "wait 1");
        Debug.isDebugBuild = false;
        // F12 clears both the achievements and the stats.
        Assert.True(SteamUserStats.GetAchievement("com.thegardaro.catquest.mew_03", out levelOne) && !levelOne);
        Assert.True(SteamUserStats.GetStat("skills_learned", out skills) && skills == 0);
        Directory.Delete(data, true);
    }
}
