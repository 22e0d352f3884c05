/*
 * Lists a town's unlocked quests on a scrolling board, or shows an abandon-quest or
 * all-quests-done screen instead. SetData pulls pooled QuestListItem2 objects, fills them in town
 * order and keeps them in listItems. The selection is an index into that list, shared by gamepad
 * navigation, mouse hover and UpdateSelection. Player actions from the game stream move or confirm
 * the selection, or abandon the current side quest while one is active. Each change of
 * isOnSideQuest switches the layout. ScrollToNextQuest and UpdateSelection both find positions by
 * summing item heights from the top of the content.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using TMPro;

using Ply = Player;
using Evt = SystemEvent;

public class TownPanel : MonoBehaviour {

    public ScrollRect scrollRect;
    public RectTransform contentTransform;

    /// Serialize fields

    // Background Layout
    [SerializeField] private GameObject backgroundLayout;
    [SerializeField] private TextMeshProUGUI backgroundText;
    [SerializeField] private TextMeshProUGUI backgroundTextParagraph;
    [SerializeField] private Button backgroundButton;

    // Foreground Layout
    [SerializeField] private GameObject foregroundLayout;

    // Quest List
    [SerializeField] private GameObject questList;
    [SerializeField] private GameObject questListItemPrefab;

    public Image closeAction;

    /// <summary>
    /// Gap, in layout units, left above the target quest when ScrollToNextQuest scrolls to it.
    /// </summary>
    [SerializeField] private float scrollOffset = 25f;

    /// Private variables
    
    private List<QuestListItem2> listItems = new List<QuestListItem2>();
    /// <summary>
    /// Index into listItems, or -1 when nothing is selected.
    /// </summary>
    private int selectionIndex = -1;

    private ObjectPool questListItemPool;

    /// MonoBehaviour implementation

    void Awake() {
        // Each pooled item is parented under the content, starts inactive and gets its hover
        // handlers wired when it is created, so reused items need no new subscriptions.
        questListItemPool = ObjectPool.Create(questListItemPrefab, new ObjectPool.Settings {
            initialSize = 8,
            canGrow = true,
            OnCreate = (obj) => {
                obj.transform.SetParent(contentTransform, false);
                obj.SetActive(false);

                var uiItem =  obj.GetComponent<QuestListItem2>();
                uiItem.OnMouseOver += this.OnMouseOver;
                uiItem.OnMouseOut += this.OnMouseOut;
            },
            IsActive = (obj) => obj.activeSelf,
            OnReset = (obj) => obj.SetActive(false)
        });
    }

    void Start() {
        var stream = Game.gameStream;

        closeAction.OnPointerClickAsObservable().Subscribe(_ => {
            stream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_CLOSE });
        });

        // Rebuilds the layout whenever the side-quest flag changes.
        Game.instance.gameData.player.quest.isOnSideQuest.Subscribe(
                 isOnSideQuest => { UpdatePanel(isOnSideQuest); }).AddTo(this); 

        backgroundButton.OnClickAsObservable().Subscribe(_ => {
            AbandonQuest();
        });

        // Make sure our button is a full size again once a window closes
        stream.EventsOfType<Evt>()
            .Where(e => e.type == Evt.EventType.CONFIRMATION_WINDOW_OPENED)
            .Subscribe(e => {
            backgroundButton.gameObject.transform.localScale = Vector3.one;
        }).AddTo(this);

        stream.EventsOfType<Evt>()
            .Where(e => e.type == Evt.EventType.CONFIRMATION_WINDOW_CLOSED)
            .Subscribe(e => {
                backgroundButton.gameObject.transform.localScale = Vector3.one;
        }).AddTo(this);

        SetupGamepadEvents();
    }

    /// Class implementation

    public void SetData(StaticTownData data) {
        // Old entries are dropped, the pool is reset and the scroll returns to the top before the
        // list is refilled.
        listItems.Clear();

        contentTransform.anchoredPosition = Vector2.zero; // reset previous view
        questListItemPool.Reset(); // reset pool

        // Populate our ui items
        for (int i=0; i < data.questIds.Length; i++) {
            var questId = data.questIds[i];
            var quest = Game.instance.questManager.GetQuest(questId);

            // Skip any quest that has not been unlocked
            if (!quest.isUnlocked) {
                continue;
            }

            var go = questListItemPool.Get();
            go.SetActive(true);

            var item = go.GetComponent<QuestListItem2>();
            item.SetData(quest);

            // Only unlocked quests are added, so listItems indexes differ from data.questIds
            // indexes whenever some quests are skipped.
            listItems.Add(item);
        }

        var isOnSideQuest = Game.instance.gameData.player.quest.isOnSideQuest.Value;
        // Runs UpdatePanel with the current flag so the layout matches it now, without waiting for
        // a change.
        UpdatePanel(isOnSideQuest);

        // Select fist available quest if user is on gamepad and there are more than 0 items
        if (Game.instance.input.HasController.Value && listItems.Count > 0) {
            // Gamepad users start on the first item, whether or not that quest can be taken.
            selectionIndex = 0;

            UpdateSelection();
        }
    }

    private void UpdatePanel(bool isOnSideQuest) {
        // The abandon texts are written first; the empty-list branch below overwrites them with
        // the all-complete texts.
        backgroundText.text = LocalizationManager.instance.GetString(StringKey.QST_ABANDON_QUEST);
        backgroundTextParagraph.text = LocalizationManager.instance.GetString(StringKey.QST_ABANDON_QUEST_NOTICE);
        
        foregroundLayout.SetActive(!isOnSideQuest);
        backgroundLayout.SetActive(isOnSideQuest);
        questList.SetActive(!isOnSideQuest);
        backgroundButton.gameObject.SetActive(isOnSideQuest);

        // During a side quest only the abandon screen shows, and the list is not scrolled.
        if (isOnSideQuest) {
            return;
        }

        // With no unlocked quests, the background screen shows the all-complete texts, and its
        // button stays hidden because there is nothing to abandon.
        if (listItems.Count == 0) {
            backgroundText.text = LocalizationManager.instance.GetString(StringKey.QST_QUESTS_COMPLETED);
            backgroundTextParagraph.text = LocalizationManager.instance.GetString(StringKey.QST_QUESTS_COMPLETED_NOTICE);

            foregroundLayout.SetActive(false);
            backgroundLayout.SetActive(true);
            questList.SetActive(false);
            backgroundButton.gameObject.SetActive(false);
            return;
        }

        ScrollToNextQuest();
    }

    private void AbandonQuest() {
        Game.gameStream.Publish(new TownAction {
            type = TownAction.ActionType.ABANDON_QUEST
        });
    }

    private void SetupGamepadEvents() {
        // Clamped movement stops dragging and wheel scrolling from going past the content edges.
        scrollRect.movementType = ScrollRect.MovementType.Clamped;
        
        var stream = Game.gameStream;
        // Actions are ignored while the panel is inactive in the hierarchy.
        stream.EventsOfType<PlayerAction>().Where(a => gameObject.activeInHierarchy).Subscribe((a) => {
            // delegate events if on side quest
            if (Game.instance.gameData.player.quest.isOnSideQuest.Value) {
                // During a side quest only UI_NEXT does anything, and it abandons the quest; every
                // other action is dropped.
                switch (a.type) {
                    case PlayerAction.ActionType.UI_NEXT:
                        AbandonQuest();
                        Game.instance.audioManager.PlayButtonPress();
                        break;
                }

                return;
            }

            var hasItems = listItems.Count > 0;
            if (!hasItems) return;

            switch (a.type) {
                case PlayerAction.ActionType.UI_UP:
                    // Adding Count before the modulo keeps the index non-negative and makes it
                    // wrap. With 5 items, moving up from 0 gives (5+0-1)%5 = 4, and from -1 (no
                    // selection) it gives 3.
                    selectionIndex = (listItems.Count + selectionIndex - 1) % listItems.Count;
                    UpdateSelection();
                    Game.instance.audioManager.PlayButtonSelect();
                    break;

                case PlayerAction.ActionType.UI_DOWN:
                    // Down wraps the same way: with 5 items, 4 goes to (5+4+1)%5 = 0, and no
                    // selection (-1) goes to 0.
                    selectionIndex = (listItems.Count + selectionIndex + 1) % listItems.Count;
                    UpdateSelection();
                    Game.instance.audioManager.PlayButtonSelect();
                    break;

                case PlayerAction.ActionType.UI_NEXT:
                    // The press sound plays even when SelectQuest ignores a locked or complete
                    // quest.
                    SelectQuest();
                    Game.instance.audioManager.PlayButtonPress();
                    break;
                default:
                    break;
            }
        }).AddTo(this);
    }

    private void UpdateSelection(bool scroll = true) {
        // no selection
        if (selectionIndex == -1) {
            return;
        }

        // Calculate the scroll ratio as the quests are dynamic in height
        var viewportHeight = scrollRect.viewport.rect.height - scrollRect.viewport.sizeDelta.y;
        var maxContentHeight = 0f;

        var scrollPosition = scrollRect.content.anchoredPosition;

        // Stores where our item currently is 
        float selectedItemHeight = 0f;
        float itemY = 0f;

        // variables for total height
        for (int i=0; i<listItems.Count; i++) {
            var item = listItems[i];
            item.SetSelected(false);

            var height = item.GetSizeDelta().y;

            if (i < selectionIndex) {
                itemY += height;
            }

            if (i == selectionIndex) {
                selectedItemHeight = height;
            }

            maxContentHeight += height;
        }
        
        listItems[selectionIndex].SetSelected(true);
        
        // Mouse hover passes false, so the item is highlighted without the list jumping under the
        // pointer.
        if (!scroll) return;

        // Bring the next visible item as the first possible item
        if (itemY <= scrollPosition.y) {
            // When the item's top is at or above the current scroll position, the content is moved
            // so that top sits at the viewport top.
            scrollRect.content.anchoredPosition = new Vector2(scrollPosition.x, itemY);
        // Check if next item is within view, fits within position
        } else if (itemY+selectedItemHeight > scrollPosition.y + viewportHeight){
            // We scroll at the top
            if (itemY+selectedItemHeight <= viewportHeight) {
                // An item whose bottom already fits within the first screen of content needs no
                // scroll.
                return;
            }

            if (itemY+selectedItemHeight > viewportHeight) {
                // Otherwise the content scrolls so the item's bottom meets the viewport bottom.
                // For example, an itemY of 220, a height of 80 and a viewport of 250 give a
                // position of 50.
                scrollRect.content.anchoredPosition = new Vector2(scrollPosition.x, itemY+selectedItemHeight - viewportHeight);
            }
        }
    }

    private void SelectQuest() {
        if (selectionIndex == -1) {
            return;
        }

        // Checks again for locked or complete quests, matching the item's own click handler.
        var quest = listItems[selectionIndex].quest;
        if (quest.isComplete || !quest.isUnlocked) return;

        Game.gameStream.Publish(new TownAction {
            type = TownAction.ActionType.SELECT_QUEST,
            questId = quest.questId
        });
    }

    private void OnMouseOver(QuestListItem2 item) {
        // We're on gamepad controls, ignore mouse over
        if (Game.instance.input.HasController.Value) {
            return;
        }

        // IndexOf gives -1 for an item not in the current list, and UpdateSelection treats -1 as
        // no selection.
        selectionIndex = listItems.IndexOf(item);
        UpdateSelection(false);

        Game.instance.audioManager.PlayButtonSelect();
    }

    private void OnMouseOut(QuestListItem2 item) {
        // We're on gamepad controls, ignore mouse over
        if (Game.instance.input.HasController.Value) {
            return;
        }

        // The item is cleared directly, because UpdateSelection returns early on -1 without
        // touching any item.
        item.SetSelected(false);
        selectionIndex = -1;
        UpdateSelection(false);
    }

    private void ScrollToNextQuest() {
        // Forces a layout pass so the item sizes read below reflect the data just set.
        Canvas.ForceUpdateCanvases();

        float maxContentHeight = 0f;
        float nextAvailableItemY = 0f;

        // nextAvailableItemY ends up as the top offset of the last unlocked, incomplete quest in
        // the list, because each match overwrites the one before it.
        for (int i=0; i<listItems.Count; i++) {
            var item = listItems[i];
            // Find the next available quest
            if (item.quest.isUnlocked && !item.quest.isComplete) {
                nextAvailableItemY = maxContentHeight;
            }
            
            var height = item.GetSizeDelta().y;
            maxContentHeight += height;
        }

        var viewportHeight = scrollRect.viewport.rect.height - scrollRect.viewport.sizeDelta.y;

        // Scrolls only when the content overflows the viewport and the target is at least
        // scrollOffset down. The position is the target minus scrollOffset, capped at the furthest
        // scroll. For example, with content 1000, viewport 400 and offset 25, a target of 300
        // gives 275, and a target of 700 gives the cap of 600.
        if (maxContentHeight > viewportHeight && nextAvailableItemY >= scrollOffset) {
            if (maxContentHeight - viewportHeight < nextAvailableItemY) {
                scrollRect.content.anchoredPosition = new Vector2(scrollRect.content.anchoredPosition.x, maxContentHeight-viewportHeight);
            } else {
                scrollRect.content.anchoredPosition = new Vector2(scrollRect.content.anchoredPosition.x, nextAvailableItemY - scrollOffset);
            }
        } else {
            // Otherwise the list goes back to the top.
            scrollRect.content.anchoredPosition = new Vector2(scrollRect.content.anchoredPosition.x, 0f);
        }
    }
}
