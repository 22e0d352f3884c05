/*
 * Clicks and navigation input both end in Choose, and Refresh then repaints the highlights and
 * value texts. Choose either moves between pages and returns, or changes one setting and then
 * saves, applies and pushes the volumes to the audio manager. Current works out anew, on each
 * call, which items are live from the pages shown. m_Selection is an index into that list, and
 * Open resets it to 0 on each page switch.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

// The pause panel: resume, the settings SystemSettings holds (saved to PlayerPrefs and applied at once) and quit to title.
// From its main page it closes at once; with one of its pages open (settings, quit confirmation) the pause button closes
// that page first. The title's copy (m_SettingsOnly) is the settings page alone.
public class SystemPanel : UIPanel
{
    public enum Option { Resume, Settings, Quit, MusicVolume, MusicMute, SFXVolume, SFXMute, PowerSaving, PerformanceMode, WindowMode, Resolution, Language, Back, QuitYes, QuitNo }

    [Serializable]
    public class Item
    {
        public Option option;
        public int page = -1;
        public Button button;
        public TextMeshProUGUI label;
        public TextMeshProUGUI value;
    }

    [SerializeField] private CanvasGroup m_Main;
    [SerializeField] private UIPanel[] m_Pages = new UIPanel[0];
    [SerializeField] private Item[] m_Items = new Item[0];
    [SerializeField] private bool m_SettingsOnly;

    private int m_Selection;

    /// <summary>
    /// True when no page is shown; a null entry counts as hidden, and with no pages this is always
    /// true. Main-page items are live only while it holds.
    /// </summary>
    public bool canClose
    {
        get {
            foreach (var page in m_Pages) {
                if (IsShown(page)) return false;
            }
            return true;
        }
    }

    private void Start()
    {
        foreach (var item in m_Items) {
            var it = item;
            // The key is SYS_ plus the option name in capitals: MusicVolume gives SYS_MUSICVOLUME.
            it.label.BindText("SYS_" + it.option.ToString().ToUpperInvariant(), FontType.Primary);
            // A click first makes the clicked item the selection (its index in Current()), so the
            // highlight follows the pointer. It then acts and repaints.
            it.button.onClick.AddListener(() => { m_Selection = Array.IndexOf(Current(), it); Choose(it.option); Refresh(); });
        }
        // Refreshing on a language change re-reads every localised value text; OnDestroy removes
        // this handler.
        LocalizationManager.instance.OnLanguageChanged += Refresh;
        if (m_SettingsOnly) {
            m_Main.alpha = 0f;
            m_Pages[0].Show();
        }
        Refresh();

        // Input counts only while the object is active in the hierarchy and cg.alpha is above
        // zero.
        Game.gameStream.EventsOfType<PlayerAction>().Where(a => gameObject.activeInHierarchy && cg.alpha > 0f).Subscribe(a => {
            var items = Current();
            if (items.Length == 0) return;
            // The pause copy answers only UI_SYSTEM_ actions; the title copy also takes the plain
            // UI_ ones. The selection wraps: with 5 items, up from 0 gives (0+5-1)%5 = 4.
            if (a.type == PlayerAction.ActionType.UI_SYSTEM_UP || m_SettingsOnly && a.type == PlayerAction.ActionType.UI_UP) {
                m_Selection = (m_Selection + items.Length - 1) % items.Length;
            } else if (a.type == PlayerAction.ActionType.UI_SYSTEM_DOWN || m_SettingsOnly && a.type == PlayerAction.ActionType.UI_DOWN) {
                m_Selection = (m_Selection + 1) % items.Length;
            } else if (a.type == PlayerAction.ActionType.UI_SYSTEM_ENTER || m_SettingsOnly && a.type == PlayerAction.ActionType.UI_NEXT) {
                // The clamp keeps a selection of -1, left by a click, in range; it picks item 0.
                Choose(items[Mathf.Clamp(m_Selection, 0, items.Length - 1)].option);
            } else if (m_SettingsOnly && a.type == PlayerAction.ActionType.UI_CLOSE) {
                Choose(Option.Back);
            } else {
                return;
            }
            Game.instance.audioManager.PlayButtonSelect();
            Refresh();
        }).AddTo(this);
    }

    private void OnDestroy()
    {
        if (LocalizationManager.instance != null) LocalizationManager.instance.OnLanguageChanged -= Refresh;
    }

    public void Close()
    {
        foreach (var page in m_Pages) {
            if (IsShown(page)) page.Hide();
        }
        // Open(-1) shows the main page and resets the selection but hides no page, so the loop
        // above must run first.
        Open(-1);
    }

    // The items of the page shown (item.page: -1 the main page, else its index in m_Pages).
    private Item[] Current()
    {
        var list = new List<Item>();
        foreach (var item in m_Items) {
            if (item.page < 0 ? canClose : IsShown(m_Pages[item.page])) list.Add(item);
        }
        return list.ToArray();
    }

    private void Open(int page)
    {
        if (page >= 0) m_Pages[page].Show();
        m_Main.alpha = page >= 0 ? 0f : 1f;
        m_Selection = 0;
    }

    private void Choose(Option option)
    {
        var settings = Game.instance.settings;
        switch (option) {
            case Option.Resume:
                // Resume publishes the same pause toggle as the pause button. Like every
                // navigation option, it returns before anything is saved.
                Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_SYSTEM_PAUSE });
                return;
            // Page indices are fixed: m_Pages[0] must be the settings page and m_Pages[1] the quit
            // confirmation.
            case Option.Settings: Open(0); return;
            case Option.Quit: Open(1); return;
            case Option.QuitNo: Close(); return;
            case Option.Back:
                // The title copy hides the whole panel; the pause copy goes back to its main page.
                if (m_SettingsOnly) Hide(); else Close();
                return;
            case Option.QuitYes:
                // Every page needs a CanvasGroup here, as IsShown also assumes. The game is then
                // unpaused and reset, and the panel is hidden at once. Its main group is restored
                // for the next opening, and LateReset goes to ChangeScene as its callback.
                foreach (var page in m_Pages) HideNow(page.GetComponent<CanvasGroup>());
                Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_SYSTEM_PAUSE });
                Game.instance.Reset();
                HideNow(cg);
                m_Main.alpha = 1f;
                Game.instance.sceneManager.ChangeScene("Title", () => Game.instance.LateReset());
                return;
            case Option.MusicVolume: settings.MusicVolume = Step(settings.MusicVolume); break;
            case Option.SFXVolume: settings.SFXVolume = Step(settings.SFXVolume); break;
            case Option.MusicMute: settings.IsMusicMuted = !settings.IsMusicMuted; break;
            case Option.SFXMute: settings.IsSFXMuted = !settings.IsSFXMuted; break;
            case Option.PowerSaving: settings.IsPowerSaving = !settings.IsPowerSaving; break;
            case Option.PerformanceMode: settings.IsPerformanceModeOn = !settings.IsPerformanceModeOn; break;
            case Option.WindowMode: settings.IsFullScreen = !settings.IsFullScreen; break;
            case Option.Resolution:
                var resolutions = Screen.resolutions;
                // Only width and height are matched, and the last match is taken. The next entry
                // wraps: with 3 resolutions, the last gives index 0. A resolution not in the list
                // gives r = -1, and so the first one.
                int r = Array.FindLastIndex(resolutions, x => x.width == settings.Resolution.width && x.height == settings.Resolution.height);
                settings.Resolution = resolutions[(r + 1) % resolutions.Length];
                break;
            case Option.Language:
                var languages = LocalizationManager.instance.SupportedLanguages;
                // Languages cycle the same way; a current language missing from the list moves to
                // the first.
                LocalizationManager.instance.SetLanguage(languages[(languages.IndexOf(LocalizationManager.instance.currentLanguage) + 1) % languages.Count]);
                break;
        }
        // Only setting options reach this point: save first, then apply.
        settings.SaveSettings();
        settings.ApplySettings();
        if (option == Option.PowerSaving) Game.instance.UpdateFPS();
        var audio = Game.instance.audioManager;
        // Muting sends 0 to the audio manager but keeps the stored volume, so unmuting brings it
        // back.
        audio.musicVolume.Value = settings.IsMusicMuted ? 0f : settings.MusicVolume;
        audio.effectsVolume.Value = settings.IsSFXMuted ? 0f : settings.SFXVolume;
    }

    // A volume goes down a tenth a press, from silent back to full.
    private static float Step(float volume)
    {
        // 0.7 gives Round(6)/10 = 0.6, and 0 gives -0.1, so 1. Rounding to tenths also clears
        // float drift: 0.30000001 gives 0.2.
        volume = Mathf.Round(volume * 10f - 1f) / 10f;
        return volume < 0f ? 1f : volume;
    }

    private void Refresh()
    {
        var settings = Game.instance.settings;
        var current = Current();
        foreach (var item in m_Items) {
            // The item whose index in Current() equals m_Selection turns gold; all others turn
            // white.
            item.label.color = Array.IndexOf(current, item) == m_Selection ? Game.instance.staticGameData.values.typography.goldTextColor : Color.white;
            if (item.value == null) continue;
            switch (item.option) {
                case Option.MusicVolume: item.value.text = Mathf.RoundToInt(settings.MusicVolume * 100f) + "%"; break;
                case Option.SFXVolume: item.value.text = Mathf.RoundToInt(settings.SFXVolume * 100f) + "%"; break;
                case Option.MusicMute: item.value.text = OnOff(settings.IsMusicMuted); break;
                case Option.SFXMute: item.value.text = OnOff(settings.IsSFXMuted); break;
                case Option.PowerSaving: item.value.text = OnOff(settings.IsPowerSaving); break;
                case Option.PerformanceMode: item.value.text = OnOff(settings.IsPerformanceModeOn); break;
                case Option.WindowMode: item.value.text = LocalizationManager.instance.GetString(settings.IsFullScreen ? "SYS_FULLSCREEN" : "SYS_WINDOWED"); break;
                case Option.Resolution: item.value.text = settings.Resolution.width + "x" + settings.Resolution.height; break;
                case Option.Language: item.value.text = LocalizationManager.instance.GetString("SYS_LANGUAGE_NAME"); break;
            }
        }
    }

    private static string OnOff(bool on)
    {
        return LocalizationManager.instance.GetString(on ? "SYS_ON" : "SYS_OFF");
    }

    private static void HideNow(CanvasGroup group)
    {
        // Killing the group's tweens first keeps a running fade from changing alpha after it is
        // set to 0.
        group.DOKill();
        group.alpha = 0f;
        group.gameObject.SetActive(false);
    }

    private static bool IsShown(UIPanel page)
    {
        // A page partway through a fade to 0 still counts as shown until its alpha reaches 0.
        return page != null && page.gameObject.activeInHierarchy && page.GetComponent<CanvasGroup>().alpha > 0f;
    }
}
