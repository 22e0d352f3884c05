/*
 * Shows an image with an optional caption in a message box. SetData swaps the sprite, fades in the
 * image and caption and publishes MESSAGE_SHOWN. Show scales the box in, and Hide scales it out
 * and publishes MESSAGE_HIDDEN. Clicks publish UI_NEXT only while isShowing, which becomes true
 * after the show animation finishes and false as soon as Hide begins.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;
using UniRx.Triggers;

public class GalleryPanel : MonoBehaviour {

	public Image image;
	public TextMeshProUGUI caption;

	[SerializeField] private Image panel;
	[SerializeField] private Image arrow;
	[SerializeField] private RectTransform messageBoxTransform;

	private bool isShowing;
	private Vector3 desiredScale = Vector3.one;

	private Tween tween;
	private Vector2 cachedArrowPosition;

	void Awake() {
		// Small devices show the message box at 1.25 scale instead of unit scale.
		if (Game.instance.gameData.system.IsSmallDevice) {
			desiredScale = new Vector3(1.25f, 1.25f, 1f);
		}

		cachedArrowPosition = arrow.rectTransform.anchoredPosition;
	}

	void Update() {
		if(Input.GetMouseButtonDown(0)) {
			if (!isShowing) {
				return;
			}
			Game.gameStream.Publish(new PlayerAction() { type = PlayerAction.ActionType.UI_NEXT });
		}
	}

	public void Show(Action onShow = null) {

		arrow.rectTransform.DOKill();
		arrow.rectTransform.anchoredPosition = cachedArrowPosition;
		arrow.rectTransform.DOLocalMoveY(-15, 0.2f)
			.SetLoops(-1, LoopType.Yoyo);

		messageBoxTransform.localScale = Vector3.zero;
		messageBoxTransform.DOKill();
		messageBoxTransform.DOScale(desiredScale, Game.instance.staticGameData.values.panelSystem.messagePanelShowTime)
			.SetEase(Ease.OutBack)
		    .OnComplete(() => {
		        if(onShow != null) {
					onShow();
				}
				isShowing = true;
		    });
	}

	public void Hide(Action onHide = null) {
		isShowing = false;
		messageBoxTransform.DOKill();
		messageBoxTransform.DOScale(Vector3.zero, Game.instance.staticGameData.values.panelSystem.messagePanelHideTime)
		             .SetEase(Ease.InCubic)
		             .OnComplete(()=> {
		             	if(onHide != null) {
							onHide();
						}
		             });

		// Published immediately, not when the hide animation completes.
		Game.gameStream.Publish(new PanelSystemEvent() { type = PanelSystemEvent.EventType.MESSAGE_HIDDEN });
	}

	public void SetData(string image, string caption) {

		this.caption.font = LocalizationManager.instance.GetPrimaryFont(LocalizationManager.instance.currentLanguage);

		Sprite newSprite = SpriteLoader.Get("Sprites/ui", image);

		// The image fades in only when the sprite actually changes, so consecutive pages with the
		// same picture stay steady.
		if (newSprite != this.image.sprite) {
			this.image.sprite = newSprite;
			this.image.SetAlpha(0.0f);
			this.image.DOFade(1.0f, 0.5f);
		}

		// A null or empty caption hides the caption object and clears its text.
		this.caption.gameObject.SetActive(!string.IsNullOrEmpty(caption));
		this.caption.text = string.IsNullOrEmpty(caption) ? string.Empty : caption.Replace("\\n", "\n");
		this.caption.alpha = 0.0f;
		this.caption.DOFade(1.0f, 0.5f);

		Game.gameStream.Publish(new PanelSystemEvent() { type = PanelSystemEvent.EventType.MESSAGE_SHOWN });
	}

}
