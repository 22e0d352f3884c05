/*
 * Runs a yes/no confirmation dialog. Start wires a hover sound onto both buttons and turns their
 * clicks into UI_YES or UI_NO player actions published on the game stream, so callers learn the
 * answer from that stream rather than from a return value. SetData fills the title and message and
 * gives the message the current language's primary font.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx.Triggers;
using UniRx;
using System;
using DG.Tweening.Core;

public class ConfirmationPanel : UIPanel {

	public enum Buttons {
		YES_NO,
		YES,
		NO,
		OK,
	}

	[SerializeField] private TextMeshProUGUI title;
	[SerializeField] private TextMeshProUGUI confirmation;
	[SerializeField] private Button yesButton;
	[SerializeField] private Button noButton;

	void Start() {
		var stream = Game.gameStream;

		yesButton.OnPointerEnterAsObservable()
			.Subscribe(e => Game.instance.audioManager.PlayButtonSelect());
		
		noButton.OnPointerEnterAsObservable()
			.Subscribe(e => Game.instance.audioManager.PlayButtonSelect());

		yesButton.OnClickAsObservable()
			.Subscribe(_ => stream.Publish(new PlayerAction() { type = PlayerAction.ActionType.UI_YES }));

		noButton.OnClickAsObservable()
			.Subscribe(_ => stream.Publish(new PlayerAction() { type = PlayerAction.ActionType.UI_NO }));
	}

	public void SetData(string titleText, string confirmationText, Buttons buttons = Buttons.YES_NO) {

		// Reset runs first so that buttons left scaled by an earlier showing start again at unit
		// scale.
		Reset();

		title.text = titleText;
		confirmation.font = LocalizationManager.instance.GetPrimaryFont(LocalizationManager.instance.currentLanguage);
		confirmation.text = confirmationText;

		switch (buttons) {
			case Buttons.YES_NO:
				// The YES_NO choice is the only case that sets button state.
				yesButton.enabled = true;
				noButton.enabled = true;
				break;
			case Buttons.YES: break;
			case Buttons.NO: break;
			case Buttons.OK: break;
		}
	}

	public void Reset() {
		yesButton.transform.localScale = Vector3.one;
		noButton.transform.localScale = Vector3.one;
	}

}
