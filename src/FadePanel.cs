/*
 * Manages the fade overlay, its game-over text group and its nine-lives group. SetData and Reset
 * both zero all three alphas, and SetData also sets the text component found in Awake under the
 * game-over group.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FadePanel : MonoBehaviour {

	public CanvasGroup panel;
	public Image background;
	public CanvasGroup gameOverTextGroup;

	private TextMeshProUGUI fadeText;

	public CanvasGroup nineLivesGroup;
	public TextMeshProUGUI lifeCounter;

	void Awake() {
		fadeText = gameOverTextGroup.GetComponentInChildren<TextMeshProUGUI>();
	}

	public void SetData(string text) {
		panel.alpha = 0.0f;
		gameOverTextGroup.alpha = 0.0f;
		nineLivesGroup.alpha = 0.0f;
		fadeText.text = text;
	}

	public void Reset() {
		panel.alpha = 0.0f;
		gameOverTextGroup.alpha = 0.0f;
		nineLivesGroup.alpha = 0.0f;
	}

}
