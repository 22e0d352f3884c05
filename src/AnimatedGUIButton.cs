/*
 * Scales a UI Button down while it is pressed, either by pointer or by the Rewired action polled
 * each frame, and restores its image to white on pointer exit or release.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class AnimatedGUIButton : MonoBehaviour {
	[SerializeField] private string action;

    private Rewired.Player player;
	private Button button;
	private Vector3 cachedScale;

    protected virtual void Awake() {
        player = ReInput.players.GetPlayer(0);
        button = GetComponent<Button>();
	}

    protected virtual void Start() {
        // Pointer handlers scale relative to the scale in place at Start, for example 90% of it on
        // press.
        cachedScale = button.gameObject.transform.localScale;
		button.OnPointerExitAsObservable().Subscribe(e => {
			button.gameObject.transform.localScale = cachedScale;
            button.image.color = Color.white;
		}).AddTo(this);
		button.OnPointerDownAsObservable().Subscribe(e => {
			button.gameObject.transform.localScale = cachedScale * 0.9f;
		}).AddTo(this);
		button.OnPointerUpAsObservable().Subscribe(e => {
			button.gameObject.transform.localScale = cachedScale;
            button.image.color = Color.white;
		}).AddTo(this);
	}

	protected virtual void Update() {
		if (!string.IsNullOrEmpty(action)) {
			// The controller path uses fixed values rather than cachedScale: (0.9,0.9,1) on the
			// press frame and Vector3.one on the release frame, with no colour change.
			if (player.GetButtonDown(action)) {
                button.gameObject.transform.localScale = new Vector3(0.9f, 0.9f, 1.0f);
            }
			if (player.GetButtonUp(action)) {
                button.gameObject.transform.localScale = Vector3.one;
            }
        }
    }
    
}
