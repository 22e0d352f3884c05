/*
 * Drives the mew-game setup panel on the title screen: one toggleable list item per modifier flag,
 * a reward preview, and start and close controls. Mouse and gamepad both move a shared selection
 * index; toggling a list item sets or clears its bit in the modifiers mask, then refreshes the
 * reward preview. Starting asks for confirmation through the title script, and confirming hands
 * the mask to MewGameManager and starts the game. Show clears all choices each time the panel
 * opens.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class MewGamePanel : UIPanel {
	[SerializeField]
	RectTransform scaleTransform;
	[SerializeField]
	ScrollRect scrollRect;
	[SerializeField]
	Transform contentTransform;
	[SerializeField]
	GameObject modifierListItemPrefab;
	[SerializeField]
	Button startButton;
	[SerializeField]
	Button closeButton;
	[SerializeField]
	Image rewardIcon;
	[SerializeField]
	TMPro.TextMeshProUGUI rewardName;
	[SerializeField]
	Title titleScript;

	List<ModifierScrollListItem> listItems = new List<ModifierScrollListItem>();
	bool started;
	bool pendingConfirmation;
	/// <summary>
	/// Bit mask of the currently checked modifiers; it mirrors the list items' checkboxes.
	/// </summary>
	MewGameModifiers modifiers;
	/// <summary>
	/// Index of the selected list item, or -1 when nothing is selected.
	/// </summary>
	int vIndex = -1;

	[SerializeField]
	TMPro.TextMeshProUGUI modCountRewardLabel;
	#region Unity methods
	private void Start() {
		// Same bound as MewGameManager's count: bits 0 to 4, one list item each.
		int highest = ( int ) Mathf.Log( 31, 2 );
		for ( int i = 0; i <= highest; i++ ) {
			ModifierScrollListItem item = Instantiate( modifierListItemPrefab, contentTransform ).GetComponent<ModifierScrollListItem>();
			item.OnMouseOver += ListItem_OnMouseOver;
			item.OnMouseOut += ListItem_OnMouseOut;
			item.OnMouseClick += ListItem_OnMouseClick;
			MewGameModifiers mod = ( MewGameModifiers ) ( 1 << i );
			item.SetData( mod );
			listItems.Add( item );
		}
		startButton.OnClickAsObservable()
			.Subscribe( e => {
				ShowStartGameConfirmation();
				Game.instance.audioManager.PlayButtonPress();
			} )
			.AddTo( this );
		closeButton.OnClickAsObservable()
			.Subscribe( e => {
				Hide();
				Game.instance.audioManager.PlayButtonPress();
			} )
			.AddTo( this );

		SetupGamepadEvents();

		// Only larger devices get the extra UI scale.
		if ( !Game.instance.gameData.system.IsSmallDevice ) {
			scaleTransform.localScale *= Game.instance.uiScale;
			closeButton.transform.localScale *= Game.instance.uiScale;
		}
	}
	#endregion

	#region Private Methods
	private void ListItem_OnMouseOver( ModifierScrollListItem obj ) {
		// While a controller is in use and the cursor is hidden, hover events are ignored so they
		// cannot steal the gamepad selection.
		if ( Game.instance.input.HasController.Value && !Cursor.visible ) {
			return;
		}
		vIndex = listItems.IndexOf( obj );
		UpdateSelection();
		Game.instance.audioManager.PlayButtonSelect();
	}

	private void ListItem_OnMouseOut( ModifierScrollListItem obj ) {
		if ( Game.instance.input.HasController.Value && !Cursor.visible ) {
			return;
		}
		vIndex = -1;
		UpdateSelection();
		Game.instance.audioManager.PlayButtonSelect();
	}

	private void ListItem_OnMouseClick( ModifierScrollListItem obj ) {
		vIndex = listItems.IndexOf( obj );
		UpdateSelection();
		Game.instance.audioManager.PlayButtonPress();
		ToggleListItem( obj );
	}

	/// <summary>
	/// Highlights the item at vIndex; with scroll set, also moves the content so that item is in
	/// view.
	/// </summary>
	private void UpdateSelection( bool scroll = false ) {
		int count = listItems.Count;
		for ( int i = 0; i < count; i++ ) {
			listItems[i].SetSelected( i == vIndex );
		}
		if ( vIndex == -1 ) {
			return;
		}
		// Keep currently selected element in view
		float hidden = scrollRect.viewport.rect.height - scrollRect.viewport.sizeDelta.y;
		float totalHeight = 0;
		var currentPos = scrollRect.content.anchoredPosition;
		float currentSize = 0;
		float previousHeights = 0;
		for ( int i = 0; i < count; i++ ) {
			float size = listItems[i].GetSizeDelta().y;
			if ( i < vIndex ) {
				previousHeights += size;
			}
			if ( i == vIndex ) {
				currentSize = size;
			}
			totalHeight += size;
		}
		if ( scroll ) {
			// An item above the current offset is scrolled to the top: with 100-high items, vIndex
			// 3 gives previousHeights 300.
			if ( previousHeights <= currentPos.y ) {
				scrollRect.content.anchoredPosition = new Vector2( currentPos.x, previousHeights );
			}
			else {
				// If the item's bottom already fits within the view, nothing moves.
				if ( previousHeights + currentSize <= currentPos.y + hidden ) {
					return;
				}
				// Otherwise the item's bottom is aligned with the view's bottom: 300 + 100 - 250
				// gives an offset of 150.
				if ( previousHeights + currentSize > hidden ) {
					scrollRect.content.anchoredPosition = new Vector2( currentPos.x, previousHeights + currentSize - hidden );
				}
			}
		}
	}

	private void UpdateReward() {
		// No checked modifiers, or FurryArmored among them, shows the no-rewards text with no
		// icon.
		if ( modifiers == 0 ||
			MewGameManager.Instance.IsModifierEnabled( modifiers, MewGameModifiers.FurryArmored ) ) {
			rewardIcon.sprite = null;
			rewardName.text = LocalizationManager.instance.GetString( StringKey.MEW_NO_REWARDS );
		}
		else {
			Sprite reward = null;
			string name = null;
			MewGameManager.Instance.GetReward( modifiers, ref reward, ref name );
			rewardIcon.sprite = reward;
			rewardName.text = name;
		}

		int modifierCount = MewGameManager.Instance.GetNumberOfEnabledModifiers( modifiers );
		modCountRewardLabel.font = LocalizationManager.instance.GetPrimaryFont( LocalizationManager.instance.currentLanguage );
		// The five listed languages show the count in a size-60 tag; other languages get the plain
		// format.
		if ( string.Equals( LocalizationManager.instance.currentLanguage, LanguageCode.English )
			|| string.Equals( LocalizationManager.instance.currentLanguage, LanguageCode.French )
			|| string.Equals( LocalizationManager.instance.currentLanguage, LanguageCode.Italian )
			|| string.Equals( LocalizationManager.instance.currentLanguage, LanguageCode.German )
			|| string.Equals( LocalizationManager.instance.currentLanguage, LanguageCode.Spanish )
		) {
			modCountRewardLabel.text = string.Format( "{0} x <size=60>{1}</size>", LocalizationManager.instance.GetString( StringKey.MEW_PANEL_TITLE ), modifierCount );
		}
		else {
			modCountRewardLabel.text = string.Format( "{0} x {1}", LocalizationManager.instance.GetString( StringKey.MEW_PANEL_TITLE ), modifierCount );
		}
	}

	/// <summary>
	/// The checkbox is toggled first, and its new state decides whether the item's bit is set or
	/// cleared, keeping the mask in sync.
	/// </summary>
	private void ToggleListItem( ModifierScrollListItem item ) {
		item.ToggleCheckbox();
		if ( item.IsChecked() ) {
			modifiers |= item.modifier;
		}
		else {
			modifiers &= ~item.modifier;
		}
		UpdateReward();
	}

	private void StartGame() {
		// started makes starting happen once per panel instance, even if confirmation is accepted
		// again.
		if ( started ) {
			return;
		}
		started = true;
		MewGameManager.Instance.StartMewGame( modifiers );
		titleScript.StartGame( true );
	}
	#endregion

	#region Public Methods
	public void Show() {
		// Clears the mask and unchecks every item so each opening starts with no modifiers.
		modifiers = MewGameModifiers.None;
		for ( int count = listItems.Count, i = 0; i < count; i++ ) {
			ModifierScrollListItem item = listItems[i];
			item.SetData( item.modifier );
			if ( item.IsChecked() ) {
				item.ToggleCheckbox();
			}
		}
		base.Show();
		UpdateReward();
	}

	public void Hide() {
		base.Hide();
	}
	#endregion

	#region Gamepad Support
	void SetupGamepadEvents() {
		// With a controller present, the first item starts selected.
		if ( Game.instance.input.HasController.Value && listItems.Count > 0 ) {
			vIndex = 0;
			UpdateSelection();
		}
		Game.gameStream.EventsOfType<PlayerAction>()
			.Where( a => cg.alpha > 0.2f )
			.Subscribe( a => {
				switch ( a.type ) {
					case PlayerAction.ActionType.UI_UP: {
							// Clamping turns -1 into 0, so the first press from no selection lands
							// on the first item.
							vIndex = Mathf.Clamp( vIndex - 1, 0, listItems.Count - 1 );
							Game.instance.audioManager.PlayButtonSelect();
							UpdateSelection( true );
							break;
						}
					case PlayerAction.ActionType.UI_DOWN: {
							vIndex = Mathf.Clamp( vIndex + 1, 0, listItems.Count - 1 );
							Game.instance.audioManager.PlayButtonSelect();
							UpdateSelection( true );
							break;
						}
					case PlayerAction.ActionType.UI_CLOSE: {
							Hide();
							Game.instance.audioManager.PlayButtonPress();
							break;
						}
					case PlayerAction.ActionType.UI_SQUARE: {
							// Toggling needs a selection; with none, the press is ignored.
							if ( vIndex == -1 ) {
								break;
							}
							ToggleListItem( listItems[vIndex] );
							Game.instance.audioManager.PlayButtonPress();
							break;
						}
					case PlayerAction.ActionType.UI_NEXT: {
							ShowStartGameConfirmation();
							Game.instance.audioManager.PlayButtonPress();
							break;
						}
				}
			} )
			.AddTo( this );
	}

	void ShowStartGameConfirmation() {
		// pendingConfirmation blocks a second dialog; only cancelling clears it.
		if ( pendingConfirmation ) {
			return;
		}
		pendingConfirmation = true;
		titleScript.ShowMewConfirmationPanel( LocalizationManager.instance.GetString( StringKey.MEW_TITLE ), modifiers, LocalizationManager.instance.GetString( StringKey.GNR_CONFIRMATION ), () => {
			StartGame();
		}, () => {
			pendingConfirmation = false;
			Game.instance.audioManager.PlayButtonPress();
		} );
	}
	#endregion
}
