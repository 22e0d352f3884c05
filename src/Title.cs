/*
 * Both menus raise the same five callbacks, but only the console menu is fed player actions from
 * the game stream, and only while nothing else is up. Confirm shows a panel, waits for the first
 * UI_YES or UI_NO and runs the chosen callback. ChangeScene sets m_Started, after which continues
 * and console input are ignored.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;

// The title scene: wires the menu's choices to new game, continue, the Mew game and the settings.
public class Title : MonoBehaviour
{
    [SerializeField] private Title_Menu_Console m_ConsoleMenu;
    [SerializeField] private Title_Menu_Mobile m_MobileMenu;
    [SerializeField] private NewGamePanel m_NewGamePanel;
    [SerializeField] private MewGamePanel m_MewGamePanel;
    [SerializeField] private ConfirmationPanel m_ConfirmationPanel;
    [SerializeField] private MewConfirmationPanel m_MewConfirmationPanel;
    [SerializeField] private SystemPanel m_SettingsPanel;

    /// <summary>
    /// Set by ChangeScene and never cleared here, so input or a second continue after a scene
    /// change has begun is dropped.
    /// </summary>
    private bool m_Started;
    /// <summary>
    /// True from Confirm until its yes or no arrives; the console menu gets no input meanwhile.
    /// </summary>
    private bool m_Confirming;

    private void Start()
    {
        Game.instance.input.SetInputState(InputHandler.InputState.Window);
        Game.instance.EnableCursor();

        // An assigned console menu wins; otherwise m_MobileMenu must be set, or the first +=
        // throws.
        if (m_ConsoleMenu != null) {
            m_ConsoleMenu.OnNormalNewGameSelect += NormalNewGame;
            m_ConsoleMenu.OnNormalContinueSelect += NormalContinue;
            m_ConsoleMenu.OnMewNewGameSelect += MewNewGame;
            m_ConsoleMenu.OnMewContinueSelect += MewContinue;
            m_ConsoleMenu.OnSettingsSelect += Settings;
            m_ConsoleMenu.Init();
            // The filter is checked on each action, so input flows only while no scene change has
            // begun, no confirmation is open and IsShown finds all three panels hidden.
            Game.gameStream.EventsOfType<PlayerAction>()
                .Where(a => !m_Started && !m_Confirming && !IsShown(m_NewGamePanel) && !IsShown(m_MewGamePanel) && !IsShown(m_SettingsPanel))
                .Subscribe(m_ConsoleMenu.HandlePlayerAction)
                .AddTo(this);
        }
        else {
            m_MobileMenu.OnNormalNewGameSelect += NormalNewGame;
            m_MobileMenu.OnNormalContinueSelect += NormalContinue;
            m_MobileMenu.OnMewNewGameSelect += MewNewGame;
            m_MobileMenu.OnMewContinueSelect += MewContinue;
            m_MobileMenu.OnSettingsSelect += Settings;
            m_MobileMenu.Init();
        }
        StartCoroutine(Music());
    }

    // The title's music: the prologue's plays on; after a quit or a demo end, whose LateReset stops every sound, it starts again.
    private IEnumerator Music()
    {
        while (Game.instance.sceneManager.IsInTransition) yield return null;
        Game.instance.audioManager.PlayMusic(SoundEffect.OverworldMusic);
    }

    private void OnDestroy()
    {
        if (m_ConsoleMenu != null) m_ConsoleMenu.Dispose();
        if (m_MobileMenu != null) m_MobileMenu.Dispose();
    }

    // What "New Game +" carries over is not in the game's code: both start from SaveManager.Reset.
    public void StartNormalGame(bool plus)
    {
        Game.instance.saveManager.Reset();
        StartGame(false);
    }

    // A Mew game was set up by MewGameManager.StartMewGame; a normal one begins with the intro cutscene.
    public void StartGame(bool isMew)
    {
        ChangeScene(isMew ? GardaroConstants.MainWorldMap : "Cutscene_Intro");
    }

    public void ShowConfirmationPanel(string title, string message, Action onYes, Action onNo)
    {
        m_ConfirmationPanel.SetData(title, message, ConfirmationPanel.Buttons.YES_NO);
        Confirm(m_ConfirmationPanel, onYes, onNo);
    }

    public void ShowMewConfirmationPanel(string title, MewGameModifiers modifiers, string message, Action onYes, Action onNo)
    {
        m_MewConfirmationPanel.SetData(title, modifiers, message);
        Confirm(m_MewConfirmationPanel, onYes, onNo);
    }

    private void Confirm(ConfirmationPanel panel, Action onYes, Action onNo)
    {
        var stream = Game.gameStream;
        // Set before the panel shows, so console menu input stops while the question is open.
        m_Confirming = true;
        panel.Show();
        stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_OPENED });

        // Take(1) keeps only the first yes or no, then the subscription ends; if Title is
        // destroyed first, AddTo drops it and neither callback runs.
        stream.EventsOfType<PlayerAction>()
            .Where(a => a.type == PlayerAction.ActionType.UI_YES || a.type == PlayerAction.ActionType.UI_NO)
            .Take(1)
            .Subscribe(a => {
                // Cleared before the answer runs, so an answer that opens another confirmation
                // sets the flag again instead of having it undone.
                m_Confirming = false;
                panel.Hide();
                stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_CLOSED });
                var answer = a.type == PlayerAction.ActionType.UI_YES ? onYes : onNo;
                // A null callback, like the no that NormalNewGame passes, just closes the panel.
                if (answer != null) answer();
            })
            .AddTo(this);
    }

    private void NormalNewGame()
    {
        // With the Mew game unlocked, the new-game panel replaces the plain confirmation.
        if (Game.instance.gameData.mew.isUnlocked.Value) {
            m_NewGamePanel.Show();
            return;
        }
        ShowConfirmationPanel(LocalizationManager.instance.GetString(StringKey.TITLESCENE_01),
            LocalizationManager.instance.GetString(StringKey.GNR_CONFIRMATION), () => StartNormalGame(false), null);
    }

    private void NormalContinue()
    {
        if (Game.instance.saveManager.HasSavedGame()) {
            Continue(SaveManager.SAVE_FILE_NAME);
        }
    }

    private void MewNewGame()
    {
        m_MewGamePanel.Show();
    }

    private void MewContinue()
    {
        if (Game.instance.saveManager.HasSavedMewGame()) {
            Continue(SaveManager.MEW_SAVE_FILE_NAME);
        }
    }

    private void Continue(string fileName)
    {
        // A second load is refused once a scene change has started.
        if (m_Started) return;
        Game.instance.saveManager.LoadSavedGame(fileName);
        ChangeScene(GardaroConstants.MainWorldMap);
    }

    private void ChangeScene(string sceneName)
    {
        m_Started = true;
        Game.instance.DisableCursor();
        Game.instance.sceneManager.ChangeScene(sceneName);
    }

    private void Settings()
    {
        if (m_SettingsPanel != null) m_SettingsPanel.Show();
    }

    private static bool IsShown(UIPanel panel)
    {
        // Shown means active with CanvasGroup alpha above 0.2, so a panel fading at 0.1 already
        // counts as hidden; a null panel is hidden, but a panel without a CanvasGroup makes this
        // throw.
        return panel != null && panel.gameObject.activeInHierarchy && panel.GetComponent<CanvasGroup>().alpha > 0.2f;
    }
}
