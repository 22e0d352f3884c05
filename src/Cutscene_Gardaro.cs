/*
 * Blocks input while the cutscene plays; when it ends, goes to language selection if no language
 * was ever saved, otherwise applies the saved language and moves on to the prologue.
 */
using UnityEngine;

public class Cutscene_Gardaro : MonoBehaviour
{
    private void Start()
    {
        Game.instance.input.SetInputState(InputHandler.InputState.None);

    }

    public void OnCutsceneEnd()
    {
        string lang = PlayerPrefs.GetString("Language");

        if (string.IsNullOrEmpty(lang))
        {
            Game.instance.sceneManager.ChangeScene("LanguageSelect", Color.black);
        }
        else
        {
            LocalizationManager.instance.SetLanguage(lang);
            Game.instance.sceneManager.ChangeScene("Cutscene_Prologue", Color.black);
        }
    }
}
