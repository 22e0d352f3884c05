/*
 * Plays the intro music and lets the player skip by holding the Rewired action or left mouse
 * button for pressDuration seconds, fading a hint group in on press and out on release. Skipping,
 * or an outside call to OnCutsceneEnd, stops the music over half a second and switches to the main
 * world map.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Rewired;
using UniRx;

public class Cutscene_Intro : MonoBehaviour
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
        Game.instance.audioManager.PlayMusic("drakoth"); 
        bottomCenterGroup.alpha = 0;
    }

    // Use this for initialization
    void Start ()
    {
        Game.instance.input.SetInputState(InputHandler.InputState.Window);

        // The gamepad hint is shown only while a controller is reported, and follows it as that
        // changes.
        Game.instance.input.HasController
            .Subscribe(v =>
            {
                buttonHint.gameObject.SetActive(v);
            }).AddTo(this);
	}
	
	// Update is called once per frame
	void Update ()
	{
        bool startPressed = ReInput.players.GetPlayer(0).GetButtonDown(BUTTON_ACTION) || Input.GetMouseButtonDown(0);
        bool startReleased = ReInput.players.GetPlayer(0).GetButtonUp(BUTTON_ACTION) || Input.GetMouseButtonUp(0);
        bool startHeld = ReInput.players.GetPlayer(0).GetButton(BUTTON_ACTION) || Input.GetMouseButton(0);

        if (startPressed)
        {
            skipping = true;
            pressTimeElapsed = 0;

            bottomCenterGroup.DOFade(1, 0.5f); 
        }

        if (startReleased)
        {
            skipping = false;
            pressTimeElapsed = 0;

            bottomCenterGroup.DOFade(0, 0.5f);
        }

        // The hold must be unbroken: with pressDuration 1, holding 0.6 s then releasing resets the
        // timer to 0. Once skipped is set counting stops, so the scene change is requested once.
        if (skipping && !skipped && startHeld)
        {
            pressTimeElapsed += Time.deltaTime;

            if (pressTimeElapsed >= pressDuration)
            {
                OnCutsceneEnd();
            }
        }
	}

    public void FadeMusic(float duration)
    {
        Game.instance.audioManager.StopMusic(duration);
    }

    public void OnCutsceneEnd()
    {
        skipped = true;
        Game.instance.audioManager.StopMusic(0.5f);
        Game.instance.sceneManager.ChangeScene(GardaroConstants.MainWorldMap, Color.white);        
    }
}
