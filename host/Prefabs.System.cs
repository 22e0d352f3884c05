// The pause panel prefab (and the title's settings panel): a main page, the settings and quit pages, a row per option.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Unity;
using Option = SystemPanel.Option;

public static partial class Prefabs
{
    public static GameObject SystemMenu(string name, bool settingsOnly)
    {
        var go = Prefab(name, With(Panel, typeof(SystemPanel)));
        var panel = go.GetComponent<SystemPanel>();
        Wire(panel, "cg", go.GetComponent<CanvasGroup>());
        var items = new List<SystemPanel.Item>();
        var main = Child(go, "Main", typeof(CanvasGroup));
        var pages = new List<UIPanel> { Page(go, "SettingsPage") };
        if (!settingsOnly)
        {
            pages.Add(Page(go, "QuitPage"));
            foreach (var o in new[] { Option.Resume, Option.Settings, Option.Quit }) items.Add(Row(main, -1, o, false));
            foreach (var o in new[] { Option.QuitYes, Option.QuitNo }) items.Add(Row(pages[1].gameObject, 1, o, false));
        }
        foreach (var o in new[] { Option.MusicVolume, Option.MusicMute, Option.SFXVolume, Option.SFXMute, Option.PowerSaving, Option.PerformanceMode, Option.WindowMode, Option.Resolution, Option.Language })
            items.Add(Row(pages[0].gameObject, 0, o, true));
        items.Add(Row(pages[0].gameObject, 0, Option.Back, false));
        Wire(panel, "m_Main", main.GetComponent<CanvasGroup>());
        Wire(panel, "m_Pages", pages.ToArray());
        Wire(panel, "m_Items", items.ToArray());
        Wire(panel, "m_SettingsOnly", settingsOnly);
        return go;
    }

    // The HUD's gold counter (gold in the smithy and the temple, the cave's level in caves) and side-quest title.
    static void SystemHud(GameObject hud)
    {
        var counter = Child(hud, "GoldCounter", typeof(WorldMapHUD_GoldCounter));
        var group = Child(counter, "GoldCounterGroup");
        Child(group, "Gold", typeof(IconText));
        Wire(counter.GetComponent<WorldMapHUD_GoldCounter>(), "m_GoldCounterGroup", group);
        Child(hud, "SideQuestTitle", typeof(WorldMapHUD_SideQuestTitle));
    }

    static UIPanel Page(GameObject parent, string name)
    {
        var page = Child(parent, name, typeof(CanvasGroup), typeof(UIPanel)).GetComponent<UIPanel>();
        Wire(page, "cg", page.GetComponent<CanvasGroup>());
        return page;
    }

    // A row: a button named after its option, its label and, for a setting, the value shown.
    static SystemPanel.Item Row(GameObject page, int index, Option option, bool value)
    {
        var row = Child(page, option.ToString(), typeof(Image), typeof(Button));
        return new SystemPanel.Item
        {
            option = option, page = index, button = row.GetComponent<Button>(),
            label = Child(row, "Label", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>(),
            value = value ? Child(row, "Value", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>() : null,
        };
    }
}
