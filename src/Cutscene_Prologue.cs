/*
 * Starts the overworld music and leaves for the title scene on the first press of the Rewired
 * action or left mouse button, with a teleport sound, or when OnCutsceneEnd is called from
 * elsewhere.
 */
using UnityEngine;
using Rewired;

public class Cutscene_Prologue : MonoBehaviour
{
    private const int BUTTON_ACTION = 22;

    private bool skipping = false;
    private bool skipped = false;
    private float pressTimeElapsed = 0;

    [SerializeField]
    private CanvasGroup bottomCenterGroup;

    [SerializeField]
    private GamepadButton buttonHint;

    public float pressDuration = 1;

    private void Awake()
    {
        bottomCenterGroup.alpha = 0;
    }

    // Use this for initialization
    void Start()
    {
        Game.instance.input.SetInputState(InputHandler.InputState.Window);

        // Records the value returned by PlayMusicImmediate as the current music in shared game
        // data.
        Game.instance.gameData.system.currentMusic = Game.instance.audioManager.PlayMusicImmediate(SoundEffect.OverworldMusic);
    }

    // Update is called once per frame
    void Update()
    {
        bool startPressed = ReInput.players.GetPlayer(0).GetButtonDown(BUTTON_ACTION) || Input.GetMouseButtonDown(0);
        bool startReleased = ReInput.players.GetPlayer(0).GetButtonUp(BUTTON_ACTION) || Input.GetMouseButtonUp(0);
        bool startHeld = ReInput.players.GetPlayer(0).GetButton(BUTTON_ACTION) || Input.GetMouseButton(0);        

        if (!skipped && startPressed)
        {
            // Disabling the component stops further Update calls, so the press is acted on once.
            enabled = false;
            Game.instance.audioManager.PlayEffect(SoundEffect.Teleport);
            OnCutsceneEnd();
        }
    }

    public void OnCutsceneEnd()
    {
        // Keeps a second scene change from being requested when a press and an outside call both
        // arrive.
        if (skipped) return;

        skipped = true;
        Game.instance.sceneManager.ChangeScene("Title", Color.white);
    }
}
