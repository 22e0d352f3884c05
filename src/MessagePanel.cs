/*
 * Shows a dialog box that scales in and out with DOTween and types out the lines of a MessageBlock
 * one at a time. Update publishes a UI_NEXT player action on every left mouse press, and Next
 * moves the text along. SetData(MessageBlock) must run before Next, because Next reads the block
 * and the typing tween it sets up. isShowing becomes true only when the show animation finishes,
 * and Hide clears it at once. Showing, hiding and each new line publish PanelSystemEvent messages
 * on the game stream.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using static IGameStreamEvent;
using TMPro;


public class MessagePanel : MonoBehaviour
{
	[SerializeField]
	private Image panel;

	[SerializeField]
	private Image arrow;

	[SerializeField]
	private RectTransform messageBoxTransform;
	public TextMeshProUGUI message;
	private bool isShowing;

	private Tween tween;

	private MessageBlock block;

	private int index;

	private bool ended;

	private Vector2 cachedArrowPosition;

    private Vector3 desiredScale = Vector3.one;

	private void Awake()
	{
        if (Game.instance.gameData.system.IsSmallDevice) {
            // On small devices the box grows to 1.25 times its normal size, and Show scales it up
            // to this value.
            desiredScale = new Vector3(1.25f, 1.25f, 1f);
        } 
		// Show puts the arrow back at this stored position before it starts a new bob, because
		// killing the yoyo loop would leave the arrow wherever it stopped.
		cachedArrowPosition = arrow.rectTransform.anchoredPosition;
	}

	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			Game.gameStream.Publish(new PlayerAction
			{
				type = PlayerAction.ActionType.UI_NEXT
			});
		}
	}

	public void Show(System.Action onShow = null)
	{
		arrow.rectTransform.DOKill();
		arrow.rectTransform.anchoredPosition = cachedArrowPosition;
		arrow.rectTransform.DOLocalMoveY(-15f, 0.2f).SetLoops(-1, LoopType.Yoyo);
		// The box starts at zero scale so the OutBack ease makes it pop in.
		messageBoxTransform.localScale = Vector3.zero;
		messageBoxTransform.DOKill();
        messageBoxTransform.DOScale(desiredScale, Game.instance.staticGameData.values.panelSystem.messagePanelShowTime).SetEase(Ease.OutBack).OnComplete(delegate
		{
			if (onShow != null)
			{
				onShow();
			}
			// Next does nothing until this point, so clicks made while the box pops in are
			// ignored.
			isShowing = true;
		});
	}

	public void Hide(System.Action onHide = null)
	{
		// The flag is cleared before the shrink animation runs, and MESSAGE_HIDDEN is published
		// right away, not when the animation completes.
		isShowing = false;
		messageBoxTransform.DOKill();
		messageBoxTransform.DOScale(Vector3.zero, Game.instance.staticGameData.values.panelSystem.messagePanelHideTime).SetEase(Ease.InCubic).OnComplete(delegate
		{
			if (onHide != null)
			{
				onHide();
			}
		});
		Game.gameStream.Publish(new PanelSystemEvent
		{
			type = PanelSystemEvent.EventType.MESSAGE_HIDDEN
		});
	}

	public void SetData(MessageBlock block)
	{
		this.block = block;
		index = 0;
		ended = false;
		SetData(block.lines[index].ToString());
		Game.gameStream.Publish(new PanelSystemEvent
		{
			type = PanelSystemEvent.EventType.MESSAGE_SHOWN
		});
	}

	public void SetString(string message) {
		this.message.font = LocalizationManager.instance.GetPrimaryFont(LocalizationManager.instance.currentLanguage);
		this.message.alignment = TextAlignmentOptions.Center;
		this.message.text = message;
		this.message.DOKill();
		// The large cap shows all characters at once with no typing, so ended is set true straight
		// away.
		this.message.maxVisibleCharacters = 99999;
		ended = true;
		Game.gameStream.Publish(new PanelSystemEvent
		{
			type = PanelSystemEvent.EventType.MESSAGE_SHOWN
		});
	}

	private void SetData(string message)
	{
        this.message.font = LocalizationManager.instance.GetPrimaryFont(LocalizationManager.instance.currentLanguage);
        this.message.alignment = TextAlignmentOptions.Left;
		// Escaped "\n" sequences in the line data become real line breaks.
		this.message.text = message.Replace("\\n", "\n");
        this.message.maxVisibleCharacters = 0;
		// Animates maxVisibleCharacters from 0 up to the character count over
		// messagePanelDisplayTime, which types the text out.
		tween = this.message.DOMaxVisibleCharacters(this.message.GetTextInfo(this.message.text).characterCount, Game.instance.staticGameData.values.panelSystem.messagePanelDisplayTime).SetEase(Ease.Linear);
		tween.OnComplete(delegate
		{
			ended = (index == block.lines.Length - 1);
		});
	}

	public void Next()
	{
		if (!isShowing)
		{
			return;
		}
		// The first press while text is typing shows the whole line, and a second press moves on.
		// For example, with 3 lines the index goes 0, 1, 2, and at index 2 ended becomes true, so
		// further presses do nothing.
		if (tween.IsPlaying() && tween.ElapsedPercentage() < 1f)
		{
			tween.Complete();
			return;
		}
		ended = (index == block.lines.Length - 1);
		if (!ended)
		{
			index++;
			SetData(block.lines[index].ToString());
			Game.gameStream.Publish(new PanelSystemEvent
			{
				type = PanelSystemEvent.EventType.MESSAGE_SHOWN
			});
		}
	}

	public bool HasEnded()
	{
		return ended;
	}

	private void OnDestroy()
	{
		arrow.rectTransform.DOKill();
	}
}
