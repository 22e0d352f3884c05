/*
 * Gives a UI Button press-and-hover feedback from two sources: pointer events subscribed in Start
 * and a Rewired action polled in Update. Awake swaps the image to a shared material with a black
 * tint. Pointer enter applies the highlight tint, and exit or release returns it to black, each
 * time copying in the alpha from GetAlpha so only the colour changes. Pointer down shrinks the
 * button to 90% of the scale captured in Start.
 */
using System;
using DG.Tweening;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class AnimatedButton : MonoBehaviour {
    [SerializeField]
    private string action;
    private Rewired.Player player;

    private Vector3 cachedScale;
    private Button button;

	private Vector3 normalScale = new Vector3(1.0f, 1.0f, 1.0f);
	private Vector3 pressedScale = new Vector3(0.9f, 0.9f, 1.0f);
    private float cachedAlpha;
    /// <summary>
    /// Starts false, so the controller action has no visual effect until SetEnabled(true) is
    /// called.
    /// </summary>
    private bool isEnabled;

    protected virtual void Awake() {
        player = ReInput.players.GetPlayer(0);
        button = GetComponent<Button>();
        Color color = Color.black;
        button.image.material = Game.instance.staticGameData.values.materials.enemyBodySpriteMaterial;
        button.image.color = color;
    }

    protected virtual void Start() {
        cachedScale = button.gameObject.transform.localScale;
        button.OnPointerEnterAsObservable().Subscribe(e => {
            button.gameObject.transform.localScale = cachedScale;
            Color color = Game.instance.staticGameData.values.tints.buttonHighlightTint;
            color.a = button.image.GetAlpha();
            button.image.color = color;
        }).AddTo(this);
        button.OnPointerExitAsObservable().Subscribe(e => {
			button.gameObject.transform.localScale = cachedScale;
            Color color = Color.black;
            color.a = button.image.GetAlpha();
            button.image.color = color;
        }).AddTo(this);
        button.OnPointerDownAsObservable().Subscribe(e => {
			// Example: a captured scale of (2,2,1) becomes (1.8,1.8,0.9) while held.
			button.gameObject.transform.localScale = cachedScale * 0.9f;
		}).AddTo(this);
        button.OnPointerUpAsObservable().Subscribe(e => {
			button.gameObject.transform.localScale = cachedScale;
            Color color = Color.black;
            color.a = button.image.GetAlpha();
            button.image.color = color;
        }).AddTo(this);
    }

    public void SetEnabled(bool value) {
        isEnabled = value;
    }

    protected virtual void Update() {
        // Acts only while the action is held or on its release frame, so release sets normalScale
        // once and idle frames leave the pointer-driven scale alone.
        if (!string.IsNullOrEmpty(action) && isEnabled && (player.GetButton(action) || player.GetButtonUp(action))) {
            button.gameObject.transform.localScale = player.GetButton(action) ? pressedScale : normalScale;
        }
    }
}
