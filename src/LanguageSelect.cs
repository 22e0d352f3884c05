/*
 * Start puts input into window mode, shows the cursor, and wires each button's click to Choose
 * with its own index. It routes pad actions to Select or Choose and highlights the current
 * language. Select only moves the highlight; Choose commits.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

// The first-run language choice: the pad moves through the languages and UI_NEXT (or a click) picks one, which is
// set and saved (LocalizationManager.SetLanguage); then the prologue follows.
public class LanguageSelect : MonoBehaviour
{
    // One per LocalizationManager.SupportedLanguages entry, in the same order.
    [SerializeField] private List<Button> options;

    /// <summary>
    /// -1 until the first Select, which therefore plays no sound; Choose ignores -1.
    /// </summary>
    private int selection = -1;
    private bool chosen;

    private void Start()
    {
        Game.instance.input.SetInputState(InputHandler.InputState.Window);
        Game.instance.EnableCursor();

        for (int i = 0; i < options.Count; i++) {
            // Copied on each iteration so that each listener keeps its own index, not the loop's
            // final value.
            int index = i;
            options[i].onClick.AddListener(() => Choose(index));
        }

        // The subscription is disposed with this component's GameObject.
        Game.gameStream.EventsOfType<PlayerAction>().Subscribe(a => {
            switch (a.type) {
                case PlayerAction.ActionType.UI_UP:
                case PlayerAction.ActionType.UI_LEFT:
                    // Up and left step back with wrap-around: with four options, 0 goes to 3,
                    // since (0 + 4 - 1) % 4 = 3. Down and right go forward, so 3 goes to 0.
                    Select((selection + options.Count - 1) % options.Count);
                    break;
                case PlayerAction.ActionType.UI_DOWN:
                case PlayerAction.ActionType.UI_RIGHT:
                    Select((selection + 1) % options.Count);
                    break;
                case PlayerAction.ActionType.UI_NEXT:
                    Choose(selection);
                    break;
            }
        }).AddTo(this);

        var languages = LocalizationManager.instance.SupportedLanguages;
        // IndexOf gives -1 for a language not in the list, so the highlight falls back to the
        // first option.
        Select(Mathf.Max(0, languages.IndexOf(LocalizationManager.instance.currentLanguage)));
    }

    private void Select(int index)
    {
        if (selection >= 0 && index != selection) {
            Game.instance.audioManager.PlayButtonSelect();
        }
        selection = index;
        for (int i = 0; i < options.Count; i++) {
            // The selected button is drawn at 1.25 times its size, and the rest at normal size.
            options[i].transform.localScale = i == selection ? Vector3.one * 1.25f : Vector3.one;
        }
    }

    private void Choose(int index)
    {
        // chosen makes the first choice final, so later clicks or presses are ignored.
        if (chosen || index < 0) return;
        chosen = true;
        Game.instance.audioManager.PlayButtonPress();
        Game.instance.DisableCursor();
        LocalizationManager.instance.SetLanguage(LocalizationManager.instance.SupportedLanguages[index]);
        Game.instance.sceneManager.ChangeScene("Cutscene_Prologue", Color.black);
    }
}
