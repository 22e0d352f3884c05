/*
 * Title-screen panel that offers the entries in listItems and starts a game after confirmation.
 * Mouse input arrives through the options' events and gamepad input through PlayerAction events;
 * both update vIndex and call UpdateSelection to highlight one option. Choosing an option asks
 * titleScript to show a confirmation panel, and confirming calls StartGame, which passes
 * titleScript a flag that is true when option 0 was chosen.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Cursor = UnityEngine.Cursor;
using Random = UnityEngine.Random;

public class NewGamePanel : UIPanel
{

	[SerializeField] private RectTransform scaleTransform = null;
	[SerializeField] private Title titleScript = null;
	[SerializeField] private TextMeshProUGUI title = null;
	[SerializeField] private Button newGameButton = null, newGamePlusButton = null, closeButton = null;

	private bool started = false;
	/// <summary>
	/// Set while a confirmation panel is open and cleared only by its cancel callback, so repeated
	/// choices do not open more panels.
	/// </summary>
	private bool pendingConfirmation = false;
	[SerializeField] private List<NewGamePanelOption> listItems = new List<NewGamePanelOption>();

	/// <summary>
	/// Index into listItems of the highlighted option, or -1 for none.
	/// </summary>
	int vIndex = -1;

	void Start()
	{
		for(int i = 0; i < listItems.Count; i++)
		{
			NewGamePanelOption li = listItems[i];
			li.OnMouseOver += ListItem_OnMouseOver;
			li.OnMouseOut += ListItem_OnMouseOut;
			li.OnMouseClick += ListItem_OnMouseClick;
		}

		// These two buttons get an endless 1.05 pulse, which OnDestroy kills.
		newGameButton.image.raycastTarget = false;
		newGamePlusButton.image.raycastTarget = false;
		newGameButton.transform.DOScale(1.05f, 0.5f).SetLoops(-1, LoopType.Yoyo);
		newGamePlusButton.transform.DOScale(1.05f, 0.5f).SetLoops(-1, LoopType.Yoyo);

		closeButton.OnClickAsObservable().Subscribe(e => { Hide(); Game.instance.audioManager.PlayButtonPress(); }).AddTo(this);

		SetupGamepadEvents();
		
		if (!Game.instance.gameData.system.IsSmallDevice)
		{
			// Multiplies the authored scale by uiScale.
			scaleTransform.localScale *= Game.instance.uiScale;
			closeButton.transform.localScale *= Game.instance.uiScale;
		}

		var normalGameName = LocalizationManager.instance.GetString(StringKey.TITLESCENE_01);
		title.text = $"{normalGameName} +";
	}

	void StartGame(bool plus)
	{
		// Guards against a second start if the confirm callback runs again.
		if (started) return;
		started = true;
		titleScript.StartNormalGame(plus);
	}

	public void Show()
	{
		var normalGameName = LocalizationManager.instance.GetString(StringKey.TITLESCENE_01);
		title.text = $"{normalGameName} +";
		
		listItems[0].SetName($"<color=#0092af>{normalGameName} +</color>");
		
		base.Show();
	}

	public void Hide()
	{
		vIndex = -1;
		UpdateSelection();
		base.Hide();
	}

	private void ListItem_OnMouseOver(NewGamePanelOption obj)
	{
		// With a controller connected and the cursor hidden, hover events are ignored, so the
		// gamepad highlight stays where it is.
		if (Game.instance.input.HasController.Value && !Cursor.visible) return;
		vIndex = listItems.IndexOf(obj);
		UpdateSelection();
		Game.instance.audioManager.PlayButtonSelect();
	}

	private void ListItem_OnMouseOut(NewGamePanelOption obj)
	{
		if (Game.instance.input.HasController.Value && !Cursor.visible) return;
		vIndex = -1;
		UpdateSelection();
		Game.instance.audioManager.PlayButtonSelect();
	}

	private void ListItem_OnMouseClick(NewGamePanelOption obj)
	{
		vIndex = listItems.IndexOf(obj);
		UpdateSelection();
		Game.instance.audioManager.PlayButtonPress();

		ShowStartGameConfirmation(vIndex == 0);
	}

	void UpdateSelection()
	{
		var nItems = listItems.Count;

		for (int i = 0; i < nItems; i++)
		{
			listItems[i].SetSelected(i == vIndex);
		}
	}

	void SetupGamepadEvents()
	{
		if (Game.instance.input.HasController.Value && listItems.Count > 0) {
			vIndex = 0;
			UpdateSelection();
		}
		// Gamepad actions apply only while cg.alpha is above 0.2.
		Game.gameStream.EventsOfType<PlayerAction>().Where(a => this.cg.alpha > 0.2f).Subscribe(a => {
			switch (a.type)
			{
				case PlayerAction.ActionType.UI_UP:
					// Clamping keeps vIndex in range: from -1, up or down both land on 0, and with
					// two options, down from 1 stays at 1.
					vIndex = Mathf.Clamp(vIndex - 1, 0, listItems.Count - 1);
					Game.instance.audioManager.PlayButtonSelect();
					UpdateSelection();
					break;

				case PlayerAction.ActionType.UI_DOWN:
					vIndex = Mathf.Clamp(vIndex + 1, 0, listItems.Count - 1);
					Game.instance.audioManager.PlayButtonSelect();
					UpdateSelection();
					break;
				
				case PlayerAction.ActionType.UI_CLOSE:
					Hide();
					Game.instance.audioManager.PlayButtonPress();
					break;
				
				case PlayerAction.ActionType.UI_NEXT:
					// vIndex 0 asks for the plus game; any other value, including -1, asks for the
					// plain one.
					ShowStartGameConfirmation(vIndex == 0);
					Game.instance.audioManager.PlayButtonPress();
					break;
			}

		}).AddTo(this);
	}
	
	    private void ShowStartGameConfirmation(bool plus)
        {
            if (pendingConfirmation) return;
            pendingConfirmation = true;

            var name = LocalizationManager.instance.GetString(StringKey.TITLESCENE_01);
            // The confirmation title is the localized game name, with " +" appended for the plus
            // game.
            var nameStr = plus ? $"{name} +" : name;

            titleScript.ShowConfirmationPanel(nameStr, LocalizationManager.instance.GetString(StringKey.GNR_CONFIRMATION),
                () =>
                {
                    StartGame(plus);
                }, () =>
                {
                    pendingConfirmation = false;
                    Game.instance.audioManager.PlayButtonPress();
                });
            
        }

	void OnDestroy()
	{
		newGameButton.transform.DOKill();
		newGamePlusButton.transform.DOKill();
	}
}
