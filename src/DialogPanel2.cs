/*
 * Plays a DialogBlock as a speech bubble that types out one line at a time. SetData loads the
 * first line, and Show scales the bubble in. OnShow then reveals the characters with periodic
 * speech beeps. Each click publishes UI_NEXT, and Next either completes the current reveal at once
 * or moves on to the following line. When the speaker or side changes, OnNext re-pops the bubble.
 * The isDialogBoxAppearing and isDialogPlaying flags decide what Next does during animations.
 * HasEnded turns true once the last speaker's last line has fully appeared, and a RESET system
 * event kills the tweens and collapses the bubble.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;
using CatQuest.Data;
using CatQuest.Characters;

public class DialogPanel2 : MonoBehaviour {

	[SerializeField] private Image panel;
	[SerializeField] private RectTransform dialogBoxTransform;
	[SerializeField] private TextMeshProUGUI message;
	[SerializeField] private Image arrow;
	[SerializeField] private LayoutElement bubbleLayoutElement;
	[SerializeField] private RectTransform leftNpcContainer;
	[SerializeField] private RectTransform rightNpcContainer;
	[SerializeField] private VerticalLayoutGroup verticalLayoutGroup;
	[SerializeField] private LayoutElement layoutElement;

	private Tween tween;
	private string textToShow;
	private DialogBlock block;
	/// <summary>
	/// Cursor into the block: speakers[speakerIndex].lines[lineIndex] is the line on screen.
	/// </summary>
	private int speakerIndex;
	private int lineIndex;
	private bool ended;
	/// <summary>
	/// Vertical anchored position chosen in Awake, reused each time the bubble is placed on the
	/// left or right.
	/// </summary>
	private float bubbleYPos;

	private readonly Vector3 desiredScale = Vector3.one;

	private bool isDialogBoxAppearing;
	private bool isDialogPlaying;

	/// <summary>
	/// Last speaker name and side shown; OnNext compares against these to decide whether the bubble
	/// must animate in again.
	/// </summary>
	private string previousSpeaker;
	private DialogBlock.Speaker.Side previousSide;

	private Vector2 cachedArrowPosition;

	void Awake() {

		var pos = dialogBoxTransform.anchoredPosition;

		// Small devices scale the whole panel by 1.25 and place the bubble at y 140; other devices
		// use y 250.
		if (Game.instance.gameData.system.IsSmallDevice) {
			transform.localScale = new Vector3(1.25f, 1.25f, 1f);
			pos.y = 140.0f;
		} else {
			pos.y = 250.0f;
		}

		dialogBoxTransform.anchoredPosition = pos;

		bubbleYPos = dialogBoxTransform.anchoredPosition.y;
		cachedArrowPosition = arrow.rectTransform.anchoredPosition;
	}

	void Start() {
		Game.gameStream.EventsOfType<SystemEvent>()
			.Where(e => e.type == SystemEvent.EventType.RESET)
			.Subscribe(Reset).AddTo(this);
	}

	void Update() {
		if(Input.GetMouseButtonDown(0)) {
			Game.gameStream.Publish(new PlayerAction() { type = PlayerAction.ActionType.UI_NEXT });
		}
	}

	public void Show(Action onShow = null) {

		// The arrow's tween is killed and its rest position restored first, so repeated Show calls
		// do not stack bobbing tweens or bob from a shifted start.
		arrow.rectTransform.DOKill();
		arrow.rectTransform.anchoredPosition = cachedArrowPosition;
		arrow.rectTransform
			.DOAnchorPosY(10, 0.2f)
			.SetLoops(-1, LoopType.Yoyo);

		dialogBoxTransform.localScale = Vector3.zero;
		// While the bubble scales in, the appearing flag makes Next ignore input. The caller's
		// onShow runs before OnShow starts typing.
		dialogBoxTransform.DOScale(desiredScale, Game.instance.staticGameData.values.panelSystem.dialogPanelShowTime)
		             .SetEase(Ease.OutBack)
		             .OnStart(() => isDialogBoxAppearing = true)
		             .OnComplete(()=> {
							isDialogBoxAppearing = false;

							if (onShow != null) {
								onShow();
							}

							OnShow();
						});
	}

	public void Hide(Action onHide = null) {
		Game.instance.audioManager.PlayButtonPress(false);
		dialogBoxTransform.DOScale(Vector3.zero, Game.instance.staticGameData.values.panelSystem.dialogPanelHideTime)
					 .SetEase(Ease.InCubic)
					 .OnComplete(()=> {
					 	if(onHide != null) {
							onHide();
						}
					 });
	}

	public void SetData(DialogBlock block) {

		// Reads index 0 without checks, so the block needs at least one speaker with at least one
		// line. Seeding the previous speaker from it means the next line by the same speaker will
		// not re-pop the bubble.
		previousSide = block.speakers[0].side;
		previousSpeaker = block.speakers[0].name;

		this.block = block;
		speakerIndex = 0;
		lineIndex = 0;
		ended = false;
		SetData(block.speakers[0].name, block.speakers[0].side, block.speakers[0].lines[0].ToString());
	}

	private void SetData(string npcId, DialogBlock.Speaker.Side side, string messageText) {

		message.DOKill();
		message.font = LocalizationManager.instance.GetPrimaryFont(LocalizationManager.instance.currentLanguage);

		// Portraits in both containers are deactivated and moved back under the panel system's
		// transform before the new speaker's NPC is parented into the left or right container.
		for (var i = 0; i < leftNpcContainer.childCount; i++) {
			var child = leftNpcContainer.GetChild(i);
			child.gameObject.SetActive(false);
			child.transform.SetParent(Game.instance.guiSystem.panelSystem.transform, false);
		}
		for (var i = 0; i < rightNpcContainer.childCount; i++) {
			var child = rightNpcContainer.GetChild(i);
			child.gameObject.SetActive(false);
			child.transform.SetParent(Game.instance.guiSystem.panelSystem.transform, false);
		}

		bool isLeft = side == DialogBlock.Speaker.Side.Left;

		// A literal backslash-n in the line data becomes a real line break.
		textToShow = messageText.Replace("\\n", "\n");
		message.text = textToShow;
		// Zero visible characters leaves the text hidden until OnShow tweens maxVisibleCharacters
		// up.
		message.maxVisibleCharacters = 0;

		GameObject npc = Game.instance.npcManager.GetNPC(npcId);
		npc.transform.SetParent(isLeft ? leftNpcContainer : rightNpcContainer, false);
		npc.transform.localPosition = Vector3.zero;

		// Measures the text at the layout element's preferred width with unbounded height; that
		// height plus the bottom padding becomes the bubble height.
		var size = message.GetPreferredValues(textToShow, layoutElement.preferredWidth, Mathf.Infinity);

		layoutElement.preferredHeight = size.y + verticalLayoutGroup.padding.bottom;
		// Left speakers pivot the bubble at bottom-left and right speakers at bottom-right. The x
		// offset is half the bubble width with the sign set by side, so a 600-wide bubble sits at
		// -300 on the left and 300 on the right.
		dialogBoxTransform.pivot = new Vector2(isLeft ? 0 : 1, 0);
		dialogBoxTransform.anchoredPosition = new Vector2(bubbleLayoutElement.preferredWidth * 0.5f * (isLeft ? -1 : 1), bubbleYPos);
	}

	public void Next() {

		// Input is ignored while the bubble is scaling in.
		if (isDialogBoxAppearing) return;

		if (isDialogPlaying) {
			if (tween.IsPlaying() && tween.ElapsedPercentage() < 1.0f) {
				// Kill(true) completes the tween, which shows the full text and runs OnComplete.
				// That clears isDialogPlaying, so the next call advances.
				tween.Kill(true);

			}
		} else {

			// False only on the last line of the last speaker; then nothing advances and only the
			// press sound plays.
			bool hasNext = !(speakerIndex == block.speakers.Length - 1 &&
				lineIndex == block.speakers[speakerIndex].lines.Length - 1);

			if (hasNext) {

				// At a speaker's last line the cursor moves to the next speaker's first line. With
				// speakers of 2 and 1 lines it goes (0,0) to (0,1) to (1,0), after which hasNext
				// is false.
				if (lineIndex == block.speakers[speakerIndex].lines.Length - 1) {
					lineIndex = 0;
					speakerIndex++;
				} else {
					lineIndex++;
				}

				SetData(block.speakers[speakerIndex].name,
						block.speakers[speakerIndex].side,
						block.speakers[speakerIndex].lines[lineIndex].ToString());

				OnNext();
			}

			Game.instance.audioManager.PlayButtonPress(false);
		}
	}

	public bool HasEnded() => ended;

	void OnShow() {

		message.DOKill();
		var data = message.GetTextInfo(textToShow);

		float beepRate     = Game.instance.staticGameData.values.panelSystem.dialogBeepInterval;
		float charsPerBeep = Game.instance.staticGameData.values.panelSystem.dialogCharsPerBeep;
		// Duration is the beep interval times the beep count. For example, 45 characters at 10
		// chars per beep give 5 beeps, and at a 0.1 interval the reveal takes 0.5 seconds.
		int   beeps        = Mathf.CeilToInt(data.characterCount / charsPerBeep);

		float elapsed   = 0.0f;
		int   beepCount = 0;

		tween = message
			.DOMaxVisibleCharacters(data.characterCount, beepRate * beeps)
			.SetEase(Ease.Linear)
			.OnStart(() => {
				// The first beep plays at start. OnUpdate adds one each time the accumulated time
				// passes the interval, never exceeding the beep count.
				elapsed = 0;
				Game.instance.audioManager.PlayEffect(SoundEffect.Speech);
				beepCount = 1;
				isDialogPlaying = true;
			}).OnUpdate(() => {
				elapsed += Time.deltaTime;
				if (elapsed > beepRate && beepCount < beeps) {
					Game.instance.audioManager.PlayEffect(SoundEffect.Speech);
					elapsed -= beepRate;
					beepCount++;
				}
			}).OnComplete(() => {
				// Ended is set only when a reveal completes, so HasEnded stays false while the
				// final line is still typing.
				ended = speakerIndex == block.speakers.Length - 1 &&
						lineIndex == block.speakers[speakerIndex].lines.Length - 1;
				isDialogPlaying = false;
			});
	}

	void OnNext() {

		var side = block.speakers[speakerIndex].side;
		var name = block.speakers[speakerIndex].name;

		// A change of speaker or side repositions the bubble and scales it in from zero before
		// typing. Otherwise typing starts straight away.
		if (side != previousSide || name != previousSpeaker) {

			previousSide = side;
			previousSpeaker = name;

			bool isLeft = side == DialogBlock.Speaker.Side.Left;

			dialogBoxTransform.pivot = new Vector2(isLeft ? 0 : 1, 0);
			dialogBoxTransform.anchoredPosition = new Vector2(bubbleLayoutElement.preferredWidth * 0.5f * (isLeft ? -1 : 1), bubbleYPos);

			dialogBoxTransform.localScale = Vector2.zero;
			dialogBoxTransform.DOScale(desiredScale, Game.instance.staticGameData.values.panelSystem.dialogPanelShowTime)
						 .SetEase(Ease.OutBack)
						 .OnStart(()=> isDialogBoxAppearing = true)
						 .OnComplete(()=> {
							isDialogBoxAppearing = false;
							OnShow();
						 });
		} else {
			OnShow();
		}
	}

	void Reset(SystemEvent e) {
		// Clearing both flags keeps Next from staying blocked. The bubble stays at zero scale
		// until Show runs again.
		isDialogBoxAppearing = false;
		isDialogPlaying = false;
		if (tween != null && tween.IsActive()) {
			tween.Kill();
		}
		dialogBoxTransform.DOKill();
		dialogBoxTransform.localScale = Vector2.zero;
	}

}
