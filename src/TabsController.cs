/*
 * Shows one serialized tab at a time, with its button, view, detail view and tab marker.
 * Initialize must be called once. It wires a press-then-release selection on each button and
 * selects tab 0. It also subscribes to page-left and page-right actions while the inventory is
 * open, and to inventory toggles that name a tab. Each of these paths goes through
 * HandleSelectTab, which raises OnTabSelected.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using ScriptableObjects;

public class TabsController : MonoBehaviour {
	[SerializeField]
	TabInfo[] m_TabInfos;
	
	TabInfo m_CurrentTabInfo;
	int m_CurrentTabIndex;

	/// <summary>
	/// Starts with an empty delegate so it can be invoked without a null check.
	/// </summary>
	public event Action<TabInfo> OnTabSelected = delegate {};

	public void Initialize () {
		var count = m_TabInfos.Length;

		// 버튼별로 클릭 등록 그리고 선택됬을 때 뷰 제공
		for (int i = 0; i < count; i++) {
			var button = m_TabInfos[i].button;
			// The button and i are passed as state, so each handler keeps its own index. A pointer
			// down plays the sound and arms a one-shot pointer-up subscription, and the selection
			// happens on release.
			button.OnPointerDownAsObservable().SubscribeWithState2( button, i, (e, btn, idx ) => {
				Game.instance.audioManager.PlayButtonPress();

				btn.OnPointerUpAsObservable().Take(1).Subscribe( e2 => {
					HandleSelectTab (idx);
				});
			});
		}

		m_CurrentTabIndex = 0;
		HandleSelectTab (0);

		Game.gameStream.EventsOfType<PlayerAction>().Where( a => a.type == PlayerAction.ActionType.UI_PAGE_LEFT ).Where( a => Game.instance.gameData.system.IsInventoryOpened ).Subscribe ( a => {
			// Clamped at 0, so paging left on the first tab does nothing and plays no sound.
			var newPageIndex = Mathf.Max ( m_CurrentTabIndex - 1, 0 );
			if ( newPageIndex != m_CurrentTabIndex ) {
				m_CurrentTabIndex = newPageIndex;
				HandleSelectTab (m_CurrentTabIndex);
				
				Game.instance.audioManager.PlayButtonPress();
			}
		});
		Game.gameStream.EventsOfType<PlayerAction>().Where( a => a.type == PlayerAction.ActionType.UI_PAGE_RIGHT ).Where( a => Game.instance.gameData.system.IsInventoryOpened ).Subscribe ( a => {
			// With 3 tabs at index 2, Min(3, 2) = 2, so nothing changes.
			var newPageIndex = Mathf.Min ( m_CurrentTabIndex + 1, count - 1 );
			if ( newPageIndex != m_CurrentTabIndex ) {
				m_CurrentTabIndex = newPageIndex;
				HandleSelectTab (m_CurrentTabIndex);
				
				Game.instance.audioManager.PlayButtonPress();
			}
		});

		Game.gameStream.EventsOfType<InventoryAction>().Where( a => a.type == InventoryAction.ActionType.TOGGLE ).Subscribe ( a => {
			if ( a.tab != InventoryWindow.TabType.None ) {
				// The TabType value is used directly as the array index, so the enum order must
				// match m_TabInfos.
				m_CurrentTabIndex = (int) a.tab;
				HandleSelectTab (m_CurrentTabIndex);
			}
		});
	}

	public TabInfo GetCurrentTabInfo () {
		return m_CurrentTabInfo;
	}

	/// <summary>
	/// index must be within m_TabInfos, or the final lookup throws; the selected button is made
	/// non-interactable so it can't be re-pressed.
	/// </summary>
	void HandleSelectTab (int index) {
		var count = m_TabInfos.Length;

		for (int i = 0; i < count; i++) {
			var selected = index == i;
			m_TabInfos[i].button.interactable = ! selected;
			m_TabInfos[i].view.gameObject.SetActive (selected);
			m_TabInfos[i].detailView.gameObject.SetActive (selected);
			if ( selected ) m_CurrentTabInfo = m_TabInfos[i];
			m_TabInfos[i].tab.selected = selected;
		}
		
		OnTabSelected (m_TabInfos[index]);
	}
}
