/*
 * The first test loads the scene, quest, skill, town, message and cave data with XMLUtils and the
 * equipment CSV through EquipData. It checks that the named ids exist and that each listed skill's
 * Chroma animation is among Chroma's composites. The second test writes a throwaway CSV with empty
 * type columns, loads it and checks the row. The third gives LocalizationManager English and
 * French settings and checks that every _FORMAT string in each language holds a {0} placeholder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CatQuest.Data.Static;
using UnityEngine;
using Xunit;

// The data files load through the game's own loaders and hold the ids that the code names.
public class DataTests
{
    [Fact]
    public void DatabasesHoldTheIdsTheCodeNames()
    {
        // ToDictionary throws on a repeated filename, so a scene listed twice fails the test
        // before any assert runs.
        var scenes = XMLUtils.LoadFromText<SceneStackManager.SceneDefinitions>(Resources.Load<TextAsset>("Database/Scenes").text)
            .scenes.ToDictionary(s => s.filename, s => s.type);
        Assert.Equal(SceneType.Menu, scenes["Title"]);
        Assert.Equal(SceneType.Temple, scenes["ArcaneTemple"]);
        Assert.Equal(SceneType.KitCat, scenes["Kitcat_smithy"]);
        Assert.Equal(SceneType.MewGameEnd, scenes["MewGameEnd"]);

        var quests = XMLUtils.LoadDatabase<Quest>("Database/Quests");
        Assert.Contains("MainQuest_001_PC", quests.Keys);
        Assert.Contains("MainQuest_001_Mew", quests.Keys);
        var skills = XMLUtils.LoadDatabase<StaticSkillData_v2>("Database/Skills");
        Assert.Contains("cattrap", skills.Keys);
        Assert.Contains("cattrap_enemy", skills.Keys);
        // A cast lights the keyboard with the composite its data names, one of those Chroma plays (on an object that never wakes).
        var chroma = new GameObject("Chroma");
        chroma.SetActive(false);
        // The object never wakes, so the list read here is whatever the component holds right
        // after AddComponent.
        var composites = (System.Collections.Generic.List<string>)typeof(Chroma).GetField("compositeAnims", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chroma.AddComponent<Chroma>());
        foreach (var id in new[] { "flamepurr", "lightnyan", "freezepaw", "healing_paw", "purrserk", "astropaw", "cattrap" })
            Assert.Contains(skills[id].chromaAnimationName, composites);
        Assert.NotEmpty(XMLUtils.LoadDatabase<StaticTownData>("Database/Towns"));
        Assert.NotEmpty(XMLUtils.LoadDatabase<StaticMessageData>("Database/Messages"));
        // Only the first cave is checked, and an id that is not a scene filename throws from the
        // dictionary lookup.
        var cave = XMLUtils.LoadFromText<StaticCaveData>(Resources.Load<TextAsset>("Database/Caves").text).caves[0];
        Assert.Equal(SceneType.Cave, scenes[cave.id]);

        EquipData.Load("Data/CSV/equipments");
        foreach (var id in new[] { 0, 1, 2, 70, 71, 72 })
            Assert.NotNull(EquipData.Get(id));
    }

    // A part without its type columns loads, its type and sprite under Invalid.
    [Fact]
    public void AnEquipmentRowWithEmptyTypesLoads()
    {
        // The file is written where the Load path below resolves, in the Resources folder beside
        // the test binaries.
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "CSV", "equipments_untyped.csv");
        File.WriteAllText(file, "part_id,part_name,part_type,sprite_type,sprite_name,health,damage,magic,armor\n90,bare,,,bare_sprite,1,0,0,0\n");
        EquipData.Load("Data/CSV/equipments_untyped");
        // The file is deleted right after loading, so the asserts read only what EquipData has
        // kept.
        File.Delete(file);
        Assert.Equal(EquipData.PartType.Invalid, EquipData.Get(90).partType);
        Assert.Equal("bare_sprite", EquipData.Get(90).GetSpriteName(EquipData.PartRenderType.Invalid));
    }

    [Fact]
    public void EveryLanguageHasTheFormatStrings()
    {
        var settings = ScriptableObject.CreateInstance<LocalizationSettings>();
        settings.LanguageCodes.AddRange(new[] { "en", "fr" });
        settings.TextData.AddRange(new[] { "Data/CSV/strings.en", "Data/CSV/strings.fr" });
        // Every public field of StringKey is read as a static string, and only the keys ending in
        // _FORMAT are kept.
        var formats = typeof(StringKey).GetFields().Select(f => (string)f.GetValue(null)).Where(k => k.EndsWith("_FORMAT")).ToList();
        Assert.NotEmpty(formats);
        // The manager's own loader, on an object that never wakes: no PlayerPrefs, no LocalizationManager.instance.
        var go = new GameObject("Localization");
        go.SetActive(false);
        var manager = go.AddComponent<LocalizationManager>();
        // Awake never runs, so the settings are put into the non-public field by hand.
        typeof(LocalizationManager).GetField("defaultLocalizationSettings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, settings);
        foreach (var language in settings.LanguageCodes)
        {
            // Each language is loaded in turn, and GetString is checked right away against that
            // language's strings.
            typeof(LocalizationManager).GetMethod("LoadStrings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, new object[] { language });
            foreach (var key in formats)
                Assert.Contains("{0}", manager.GetString(key));
        }
    }
}
