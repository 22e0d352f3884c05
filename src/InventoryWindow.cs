/*
 * Runs the inventory screen: an equipment tab and a skill tab, each a paged grid of 12 slots, plus
 * player stat readouts, fade-in and fade-out, and gamepad navigation. Initialize wires reactive
 * subscriptions to inventory changes, combat stats, currency and game-stream events. Refresh
 * rebuilds the current tab's item list and widgets from InventoryData and then re-marks the
 * selected and equipped widgets. Clicks and gamepad confirm publish TryEquip/TryUnequip actions;
 * handlers here call the equipment manager, and the resulting Equipped/Unequipped events update
 * PlayerEquip before widget states are redrawn. Per-tab page indexes, selectionIndex and
 * selectedWidget are shared by paging, navigation and refresh code. Initialize must run before
 * Show or Hide, because it caches the CanvasGroup they fade.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using CatQuest.Data.Static;

public class InventoryWindow : MonoBehaviour {

    /// <summary>
    /// Pairs an inventory item with its equipment record so the list can be ordered by
    /// tupleComparer and the page then built from the item data.
    /// </summary>
    public class Tuple {
        public InventoryItemData data;
        public Equipment equipment;
    }

    /// <summary>
    /// Equip is 0 and Skill is 1; Max sizes the per-tab page arrays and is the modulus Refresh
    /// applies to tab button ids; None lies past Max and so has no page slot.
    /// </summary>
    public enum TabType {
        Equip, Skill, Max, None
    }

    [SerializeField] private TabsController m_TabsController;
    [SerializeField] private Button m_PrevButton;
    [SerializeField] private Button m_NextButton;
    [SerializeField] private PlayerEquip m_PlayerEquip;
    [SerializeField] private Button m_WorldMapButton;
    [SerializeField] private TextMeshProUGUI playerNameText;

    [SerializeField] private TextMeshProUGUI hpText;
    [SerializeField] private TextMeshProUGUI atkText;
    [SerializeField] private TextMeshProUGUI magText;

    private InventoryData m_Data;
    private List<InventoryItemData> m_ItemList = new List<InventoryItemData>();
    private List<InventoryItemWidget> m_ItemWidgets = new List<InventoryItemWidget>();
    private TabType m_CurrentTabType;
    /// <summary>
    /// Current page per tab, indexed by (int)TabType; both start at 0.
    /// </summary>
    private int[] m_PageIndexes = new int[(int)TabType.Max];
    /// <summary>
    /// Last valid page per tab, recomputed by the populate methods; for example, 25 equipment items
    /// give (25 - 1) / 12 = 2, so pages 0 to 2.
    /// </summary>
    private int[] m_MaxPageIndexes = new int[(int)TabType.Max];

    [Header("Stats")]
    [SerializeField] private IconText goldIconText;
    [SerializeField] private IconText defIconText;

    [SerializeField] private ResourceBar currentHpBar;
    [SerializeField] private ResourceBar currentManaBar;

    [SerializeField] private GameObject player;
    [SerializeField] private SpriteRenderer[] playerSprites;
    private InventoryItemWidget selectedWidget;
    private EquipmentDetailView equipDetailView;
    [SerializeField] private EquipmentTabView equipmentTabView;
    [SerializeField] private SkillTabView skillTabView;

    private CanvasGroup cg;
    /// <summary>
    /// Slot index into m_ItemWidgets used by gamepad navigation, where the grid is read as 4
    /// columns by 3 rows; -1 means no slot.
    /// </summary>
    private int selectionIndex = -1;
    private EquipData.PartType sortType;
    /// <summary>
    /// Orders equipment tuples; its key is changed through SetSortType whenever SORT_EQUIP cycles
    /// sortType.
    /// </summary>
    private TupleComparer tupleComparer = new TupleComparer(EquipData.PartType.Head);
    /// <summary>
    /// Reused buffer, cleared and refilled on every PopulateEquipItems.
    /// </summary>
    private List<Tuple> tuples = new List<Tuple>();

    /// <summary>
    /// Caches the detail view and CanvasGroup, registers subscriptions that live as long as this
    /// object, and leaves the window transparent and non-interactive until Show.
    /// </summary>
    public void Initialize(InventoryData data) {
        equipDetailView = GetComponentInChildren<EquipmentDetailView>();
        m_Data = data;

        var animator = m_PlayerEquip.GetComponent<Animator>();

        if (animator) {
        }

        m_TabsController.Initialize();
        m_TabsController.OnTabSelected += HandleTabsController_OnTabSelected;

        m_CurrentTabType = TabType.Equip;

        // The first Refresh reads the tab controller's current tab, so the tab type set just above
        // is recomputed there.
        Refresh();

        // Any add, move or remove in the inventory rebuilds the current tab; replacements are not
        // merged in, so they do not trigger a rebuild.
        Observable.Merge(m_Data.items.ObserveAdd().AsUnitObservable(), m_Data.items.ObserveMove().AsUnitObservable(), m_Data.items.ObserveRemove().AsUnitObservable()).Subscribe(e => {
            Refresh();
        });

        //gamestream events
        m_WorldMapButton.OnPointerDownAsObservable().SubscribeWithState(m_WorldMapButton, (e, btn) => {
            // Closing needs a press followed by a release: each pointer-down adds a one-shot
            // listener for the next pointer-up, which then publishes CLOSE_INVENTORY.
            btn.OnPointerUpAsObservable().Take(1).Subscribe(_ => {
                Game.gameStream.Publish(new PlayerAction() { type = PlayerAction.ActionType.CLOSE_INVENTORY });
            });
        });

        var cData = Game.instance.gameData.player.combat;
        cData.hp.Subscribe(v => hpText.text = v.ToString());
        // Current and maximum are merged so the bar redraws when either changes; the lambda reads
        // both Values instead of v, so the bar always gets the latest pair.
        cData.currentHealth.Merge(cData.hp).Subscribe(v => currentHpBar.UpdateBar(cData.currentHealth.Value, cData.hp.Value));
        cData.currentMana.Merge(cData.maxMana).Subscribe(v => currentManaBar.UpdateBar(cData.currentMana.Value, cData.maxMana.Value));
        // Shows current over base defence, for example "3/5".
        cData.currentDefence.Merge(cData.defence).Subscribe(v => defIconText.SetText($"{cData.currentDefence.Value}/{cData.defence.Value}"));
        cData.attack.Subscribe(v => atkText.text = v.ToString());
        cData.magic.Subscribe(v => magText.text = v.ToString());

        Game.instance.gameData.player.currency.gold.Subscribe(v => {
            goldIconText.SetText(v.ToString());
        });

        // Only asks the equipment manager to equip; the sprite change on PlayerEquip happens
        // later, when the Equipped event arrives.
        Game.gameStream.EventsOfType<EquipmentAction>().Where(a => a.type == EquipmentAction.ActionType.TryEquip).Subscribe(a => {
            var equip = a.equipment.staticData;
            Game.instance.equipmentManager.Equip(equip.partId, equip.partType);
            RefreshEquipWidgetsSelection();
        });

        Game.gameStream.EventsOfType<EquipmentAction>().Where(a => a.type == EquipmentAction.ActionType.TryUnequip).Subscribe(a => {
            var equip = a.equipment.staticData;
            Game.instance.equipmentManager.UnEquip(equip.partType);
            RefreshEquipWidgetsSelection();
        });

        //Listen to equipment actions done by other parts of the system to update input tabs
        Game.gameStream.EventsOfType<EquipmentEvent>().Where(a => a.type == EquipmentEvent.EventType.Equipped).Subscribe(a => {
            // PlayerEquip must be updated before the refresh, because RefreshEquipWidgetsSelection
            // reads its equipped parts to mark widgets.
            var equip = a.equipment.staticData;
            m_PlayerEquip.Equip(equip.partType, equip.partId);
            RefreshEquipWidgetsSelection();
        });

        Game.gameStream.EventsOfType<EquipmentEvent>().Where(a => a.type == EquipmentEvent.EventType.Unequipped).Subscribe(a => {
            var equip = a.equipment.staticData;
            m_PlayerEquip.UnEquip(equip.partType);
            RefreshEquipWidgetsSelection();
        });

        // Skill selection is redrawn only while the Skill tab is showing, the only time
        // m_ItemWidgets holds skill widgets.
        Game.gameStream.EventsOfType<SkillEvent>().Where(_ => m_CurrentTabType == TabType.Skill).Where(e => e.type == SkillEvent.EventType.EQUIPPED || e.type == SkillEvent.EventType.UNEQUIPPED).Subscribe(a => {
            RefreshSkillWidgetsSelection();
        });

        var equipped = Game.instance.gameData.player.skills.equipped;
        // A replaced entry in the equipped-skill collection redraws the skill grid the same way.
        equipped.ObserveReplace().Where(_ => m_CurrentTabType == TabType.Skill).Subscribe(e => {
            RefreshSkillWidgetsSelection();
        });

        Game.gameStream.EventsOfType<SkillAction>().Where(a => a.type == SkillAction.ActionType.INVENTORY_SELECT_SKILL).Subscribe(a => {
            // Selects the grid widget whose skill id matches; if several match, the last one wins,
            // and if none match, selectedWidget keeps its old value.
            for (var i = 0; i < m_ItemWidgets.Count; i++) {
                var widget = m_ItemWidgets[i] as InventorySkillWidget;
                if (widget.data.id == a.skill.data.id) {
                    selectedWidget = widget;
                }
            }
            RefreshSkillWidgetsSelection();
        });

        // A toggle is ignored when the inventory may not open, a scene transition is running, or a
        // fade is still in progress; otherwise the open or close request depends on
        // IsInventoryOpened.
        Game.gameStream.EventsOfType<InventoryAction>().Where(a => a.type == InventoryAction.ActionType.TOGGLE).Where(e => Game.instance.gameData.system.CanOpenInventory && !Game.instance.sceneManager.IsInTransition).Subscribe(a => {
            if (Game.instance.gameData.system.IsInventoryOpening || Game.instance.gameData.system.IsInventoryClosing) {
                return;
            }

            var opened = Game.instance.gameData.system.IsInventoryOpened;
            Game.gameStream.Publish(new PlayerAction() { type = opened ? PlayerAction.ActionType.CLOSE_INVENTORY : PlayerAction.ActionType.OPEN_INVENTORY });
        });

        SetupGamepadEvents();

        // Player sprites start transparent; Show fades them in and Hide fades them out.
        foreach (var v in playerSprites) {
            v.SetAlpha(0);
        }

        cg = GetComponent<CanvasGroup>();
        cg.alpha = 0;
        cg.interactable = false;

        Game.gameStream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.SORT_EQUIP).Where(a => m_CurrentTabType == TabType.Equip).Subscribe(a => {
            // Cycles through part types and wraps back to 0 after the last one before Max; the
            // page resets to 0 so the new order starts from the top.
            sortType = (EquipData.PartType)((byte)(sortType + 1) % (byte)EquipData.PartType.Max);

            tupleComparer.SetSortType(sortType);
            equipmentTabView.SetSortType(sortType);

            m_PageIndexes[(int)m_CurrentTabType] = 0;

            Refresh();
        });
    }

    /// <summary>
    /// Under the NakedCat modifier the equipment grid, description and sort button are hidden. The
    /// window refreshes, then fades in over 0.5 s. The opening flag is set when the tween starts.
    /// Input is enabled, the opened flag is set and OPENED_INVENTORY is published only when the
    /// tween completes.
    /// </summary>
    public void Show() {
        bool isNakedCat = MewGameManager.Instance.IsModifierActive(MewGameModifiers.NakedCat);
        nakedCatGroup.SetActive(isNakedCat);
        equipmentTabGridContainer.SetActive(!isNakedCat);
        equipmentTabDescGroup.SetActive(!isNakedCat);
        equipmentTabSortButton.SetActive(!isNakedCat);

        Game.instance.EnableCursor();

        gameObject.SetActive(true);
        // Rebuilds before fading in, so the grid is up to date when it becomes visible.
        Refresh();

        var alphaTweener = cg.DOFade(1, 0.5f)
        .OnStart(() => {
            gameObject.SetActive(true);
            Game.instance.gameData.system.IsInventoryOpening = true;
        });

        alphaTweener.OnComplete(() => {
            cg.interactable = true;
            Game.instance.gameData.system.IsInventoryOpening = false;
            Game.instance.gameData.system.IsInventoryOpened = true;
            Game.gameStream.Publish(new PlayerEvent() { type = PlayerEvent.EventType.OPENED_INVENTORY });
        });

        var len = playerSprites.Length;
        for (var i = 0; i < len; i++) {
            // Each sprite waits 0.125 s, then fades in over 0.125 s.
            playerSprites[i].DOFade(1, 0.125f).SetDelay(0.125f);
        }
    }

    /// <summary>
    /// Waits one frame, then either just activates the window when there is no animator or fires
    /// the animator's "show" trigger and fades the sprites in.
    /// </summary>
    IEnumerator<YieldInstruction> ShowCoroutine(Animator animator) {
        yield return null;

        if (null == animator) {
            gameObject.SetActive(true);
            yield break;
        }

        animator.SetTrigger("show");

        var len = playerSprites.Length;
        for (var i = 0; i < len; i++)
            playerSprites[i].DOFade(1, 0.125f).SetDelay(0.125f);
    }

    /// <summary>
    /// Input is disabled as soon as the fade starts, so nothing can be clicked while the window
    /// fades. The object is deactivated, the flags cleared and CLOSED_INVENTORY published only
    /// after the 0.5 s fade ends. Sprites fade out with no delay.
    /// </summary>
    public void Hide() {
        Game.instance.DisableCursor();

        cg.DOFade(0, 0.5f)
        .OnStart(() => {
            cg.interactable = false;
            Game.instance.gameData.system.IsInventoryClosing = true;
        })
        .OnComplete(() => {
            gameObject.SetActive(false);
            Game.instance.gameData.system.IsInventoryClosing = false;
            Game.instance.gameData.system.IsInventoryOpened = false;

            Game.gameStream.Publish(new PlayerEvent() { type = PlayerEvent.EventType.CLOSED_INVENTORY });
        });

        var len = playerSprites.Length;
        for (var i = 0; i < len; i++) {
            playerSprites[i].DOFade(0, 0.125f);
        }
    }

    /// <summary>
    /// Clears the selection and takes the tab type from the tab controller's button id, wrapped by
    /// Max: id 3 gives 3 % 2 = 1, so Skill. If the view is missing it logs a warning and leaves the
    /// previous item list untouched.
    /// </summary>
    public void Refresh() {
        selectedWidget = null;

        var info = m_TabsController.GetCurrentTabInfo();

        if (null == info.view) {
            Debug.LogWarning("Missing tab view.");
            return;
        }

        m_ItemList.Clear();

        m_CurrentTabType = (TabType)(info.buttonId % (int)TabType.Max);

        switch (m_CurrentTabType) {
            case TabType.Equip: {
                // Switching to the equipment tab cancels any skill-equip mode in progress.
                Game.gameStream.Publish(new SkillAction() { type = SkillAction.ActionType.INVENTORY_EQUIP_CANCEL });

                // Under NakedCat the grid is not filled and the paging buttons are not updated;
                // the refresh below then clears the selection and detail view.
                if (!MewGameManager.Instance.IsModifierActive(MewGameModifiers.NakedCat)) {
                    PopulateEquipItems(info.view);
                    ShowGridPagingButtons(true);
                }

                RefreshEquipWidgetsSelection();
            }
            break;

            case TabType.Skill: {
                PopulateSkillItems(info.view);

                ShowGridPagingButtons(true);
                RefreshSkillWidgetsSelection();
            }
            break;

            default:
                break;
        }
    }

    /// <summary>
    /// Returns false for a null item or a typeId with no EquipData; otherwise compares the item's
    /// part type with the one given.
    /// </summary>
    private bool IsEquipPartType(InventoryItemData item, EquipData.PartType partType) {
        if (item == null) {
            return false;
        }

        EquipData equip = EquipData.Get(item.typeId);

        if (equip == null) {
            return false;
        }

        return partType == equip.partType;
    }


    /// <summary>
    /// The select sound plays only when the selection changes, so hovering the same widget again
    /// stays silent.
    /// </summary>
    private void HandleWidgetSelected(InventoryItemWidget target) {
        if (selectedWidget != target) {
            Game.instance.audioManager.PlayButtonSelect();
        }

        selectedWidget = target;

        switch (m_CurrentTabType) {
            case TabType.Equip:
                RefreshEquipWidgetsSelection();
                break;

            case TabType.Skill:
                RefreshSkillWidgetsSelection();
                break;
        }
    }

    /// <summary>
    /// Fills the widgets found under the view in hierarchy order: slot i gets m_ItemList[i] and any
    /// extra slots are emptied. Only filled widgets go into m_ItemWidgets, so its indexes line up
    /// with m_ItemList and selectionIndex.
    /// </summary>
    private void PopulateGridView<T>(RectTransform view) where T : InventoryItemWidget {
        T[] widgets = view.GetComponentsInChildren<T>();

        int countData = m_ItemList.Count;
        int countViews = widgets.Length;

        m_ItemWidgets.Clear();

        for (int i = 0; i < countViews; ++i) {
            if (countData <= i) {
                widgets[i].SetEmpty();
            } else {
                widgets[i].Initialize(m_ItemList[i]);

                // Each handler is removed before it is added, so repeated refreshes never stack
                // duplicate subscriptions on a reused widget. A widget's OnSelected is routed to
                // the click handler.
                widgets[i].OnSelected -= OnMouseClick;
                widgets[i].OnSelected += OnMouseClick;
                widgets[i].OnMouseOver -= OnMouseOver;
                widgets[i].OnMouseOver += OnMouseOver;
                widgets[i].OnMouseOut -= OnMouseOut;
                widgets[i].OnMouseOut += OnMouseOut;

                m_ItemWidgets.Add(widgets[i]);
            }
        }
    }

    /// <summary>
    /// Each equipment widget is marked as selected and, when its part id matches the part
    /// PlayerEquip holds for the same slot, as equipped. It does nothing without a PlayerEquip, and
    /// under NakedCat it clears the selection and detail view.
    /// </summary>
    private void RefreshEquipWidgetsSelection() {
        if (null == m_PlayerEquip) {
            return;
        }

        if (MewGameManager.Instance.IsModifierActive(MewGameModifiers.NakedCat)) {
            equipmentTabView.SetSelectedEquipWidget(null);
            equipDetailView.SetData(null);
            return;
        }

        m_ItemWidgets
            .OfType<InventoryEquipWidget>()
            .ToObservable()
            .Subscribe(w => {
                w.Reset();
                var equip = Game.instance.equipmentManager.GetEquipment(w.data.typeId);
                var staticData = equip.staticData;
                var equippedPart = m_PlayerEquip.GetEquippedPartData(staticData.partType);
                w.SetState(w == selectedWidget, equippedPart != null && staticData.partId == equippedPart.partId);
            });

        equipmentTabView.SetSelectedEquipWidget(selectedWidget as InventoryEquipWidget);
        // The detail panel shows the selected equipment, or is cleared when nothing is selected.
        equipDetailView.SetData(selectedWidget == null ? null : Game.instance.equipmentManager.GetEquipment(selectedWidget.data.typeId));
    }

    /// <summary>
    /// Skill widgets carry only a selected flag; their equipped look is not set here.
    /// </summary>
    private void RefreshSkillWidgetsSelection() {
        m_ItemWidgets
            .OfType<InventorySkillWidget>()
            .ToObservable()
            .Subscribe(w => {
                w.Reset();
                w.SetState(w == selectedWidget);
            });

        skillTabView.SetSelectedEquipWidget(selectedWidget as InventorySkillWidget);
    }


    /// <summary>
    /// Collects equipment items, sorts them, then keeps one 12-item page; page 1, for example,
    /// keeps sorted indexes 12 to 23.
    /// </summary>
    private void PopulateEquipItems(RectTransform view) {
        tuples.Clear();

        for (var i = 0; i < m_Data.items.Count; i++) {
            var item = m_Data.items[i];

            if (item.category == InventoryItemData.Category.Equipment) {
                tuples.Add(new Tuple() { data = item, equipment = Game.instance.equipmentManager.GetEquipment(item.typeId) });
            }
        }

        tuples.Sort(tupleComparer);

        var page_index = m_PageIndexes[(int)m_CurrentTabType];
        // With no items, (0 - 1) / 12 truncates toward zero to 0, so there is always at least page
        // 0.
        m_MaxPageIndexes[(int)m_CurrentTabType] = (tuples.Count - 1) / 12;

        for (var i = 0; i < tuples.Count; i++) {
            if (i >= page_index * 12 && i < (page_index + 1) * 12) {
                m_ItemList.Add(tuples[i].data);
            }
        }

        PopulateGridView<InventoryEquipWidget>(view);

        // With a controller connected, the first slot is preselected and selectionIndex reset to
        // 0, so navigation starts at the top left; with a mouse, the selection stays null after
        // Refresh.
        if (Game.instance.input.HasController.Value && m_ItemWidgets.Count > 0) {
            selectionIndex = 0;
            selectedWidget = m_ItemWidgets[selectionIndex];
        }

        RefreshEquipWidgetsSelection();
    }

    /// <summary>
    /// Same 12-per-page slicing as equipment, but skills keep their inventory order. The query is
    /// lazy, so Count and AddRange each enumerate m_Data.items again.
    /// </summary>
    private void PopulateSkillItems(RectTransform view) {
        var query = from x in m_Data.items
                    where InventoryItemData.Category.Skill == x.category
                    select x;

        int pageIndex = m_PageIndexes[(int)m_CurrentTabType];
        m_MaxPageIndexes[(int)m_CurrentTabType] = (query.Count() - 1) / 12;

        query = query.Where((item, index) => {
            return (pageIndex * 12 <= index) && (index < (pageIndex + 1) * 12);
        });

        m_ItemList.AddRange(query);

        PopulateGridView<InventorySkillWidget>(view);

        if (Game.instance.input.HasController.Value && m_ItemWidgets.Count > 0) {
            selectionIndex = 0;
            selectedWidget = m_ItemWidgets[selectionIndex];
        }

        RefreshSkillWidgetsSelection();
    }

    /// <summary>
    /// Collectibles page the same way, but the last page is Count / 12, so exactly 12 items give a
    /// last page of 1.
    /// </summary>
    private void PopulateCollectionItems(RectTransform view) {
        var query = from x in m_Data.items
                    where InventoryItemData.Category.Collectible == x.category
                    select x;

        int pageIndex = m_PageIndexes[(int)m_CurrentTabType];
        m_MaxPageIndexes[(int)m_CurrentTabType] = query.Count() / 12;

        query = query.Where((item, index) => {
            return (pageIndex * 12 <= index) && (index < (pageIndex + 1) * 12);
        });

        m_ItemList.AddRange(query);

        PopulateGridView<InventoryItemWidget>(view);
    }

    private void HandleTabsController_OnTabSelected(TabInfo info) {
        Refresh();
    }

    /// <summary>
    /// Prev appears only after the first page and Next only before the last one; passing false
    /// hides both.
    /// </summary>
    public void ShowGridPagingButtons(bool value) {
        int pageIndex = m_PageIndexes[(int)m_CurrentTabType];
        int maxPageIndex = m_MaxPageIndexes[(int)m_CurrentTabType];

        m_PrevButton.gameObject.SetActive(value && (pageIndex > 0));
        m_NextButton.gameObject.SetActive(value && (pageIndex < maxPageIndex));
    }

    /// <summary>
    /// Clamps at the last page and rebuilds; the sound plays only if the page actually changed.
    /// </summary>
    public void Next() {
        int pageIndex = m_PageIndexes[(int)m_CurrentTabType];
        int maxPageIndex = m_MaxPageIndexes[(int)m_CurrentTabType];
        int newPageIndex = Mathf.Min(pageIndex + 1, maxPageIndex);
        m_PageIndexes[(int)m_CurrentTabType] = newPageIndex;

        Refresh();

        // play sfx
        if (newPageIndex != pageIndex) {
            Game.instance.audioManager.PlayButtonPress(false);
        }
    }

    /// <summary>
    /// Clamps at page 0; otherwise behaves like Next.
    /// </summary>
    public void Prev() {
        int pageIndex = m_PageIndexes[(int)m_CurrentTabType];
        int newPageIndex = Mathf.Max(pageIndex - 1, 0);
        m_PageIndexes[(int)m_CurrentTabType] = newPageIndex;

        Refresh();

        // play sfx
        if (newPageIndex != pageIndex) {
            Game.instance.audioManager.PlayButtonPress(false);
        }
    }

    private void SetupGamepadEvents() {
        // Handles input only while the input handler is in the Inventory state. A move that would
        // leave the grid keeps the old selectionIndex, and the current slot is then reselected if
        // it is within range.
        Game.gameStream.EventsOfType<PlayerAction>().Where(a => Game.instance.input.IsInputState(InputHandler.InputState.Inventory)).Subscribe(a => {
            var index = -1;

            switch (a.type) {
                case PlayerAction.ActionType.UI_UP:
                    // Moves up one row: from 5 to 1; from 2 the target is -2, so the selection
                    // stays.
                    index = selectionIndex - 4;

                    if (index >= 0) {
                        selectionIndex = index;
                    }

                    if (selectionIndex >= 0 && selectionIndex < m_ItemList.Count) {
                        HandleWidgetSelected(m_ItemWidgets[selectionIndex]);
                    }

                    break;


                case PlayerAction.ActionType.UI_RIGHT:
                    index = selectionIndex + 1;

                    // Stepping right from the last column (3, 7 or 11) turns the page, when a
                    // later page exists, and lands on the first column of the same row. From 7:
                    // index 8, Next, then Min(4, Count - 1). On the last page the selection stays.
                    if (index == 4 || index == 8 || index == 12) {
                        if (m_PageIndexes[(int)m_CurrentTabType] < m_MaxPageIndexes[(int)m_CurrentTabType]) {
                            Next();
                            selectionIndex = Mathf.Min(index - 4, m_ItemWidgets.Count - 1);
                        }
                    } else if (index < m_ItemWidgets.Count) {
                        selectionIndex = index;
                    }

                    if (selectionIndex >= 0 && selectionIndex < m_ItemList.Count) {
                        HandleWidgetSelected(m_ItemWidgets[selectionIndex]);
                    }

                    break;

                case PlayerAction.ActionType.UI_DOWN:
                    index = selectionIndex + 4;

                    // Moves down one row, only if a filled widget exists there.
                    if (index < m_ItemWidgets.Count) {
                        selectionIndex = index;
                    }

                    if (selectionIndex >= 0 && selectionIndex < m_ItemList.Count) {
                        HandleWidgetSelected(m_ItemWidgets[selectionIndex]);
                    }

                    break;

                case PlayerAction.ActionType.UI_LEFT:
                    index = selectionIndex - 1;

                    // Stepping left from the first column (0, 4 or 8) turns back a page and lands
                    // on the last column of the same row. From 4: index 3, Prev, then
                    // selectionIndex 7.
                    if (index == -1 || index == 3 || index == 7) {
                        if (m_PageIndexes[(int)m_CurrentTabType] > 0) {
                            Prev();
                            selectionIndex = index + 4;
                        }
                    } else if (index >= 0) {
                        selectionIndex = index;
                    }

                    if (selectionIndex >= 0 && selectionIndex < m_ItemList.Count) {
                        HandleWidgetSelected(m_ItemWidgets[selectionIndex]);
                    }

                    break;

                case PlayerAction.ActionType.UI_PAGE_LEFT2:
                    Prev();
                    break;

                case PlayerAction.ActionType.UI_PAGE_RIGHT2:
                    Next();
                    break;

                // Confirm toggles the selected widget's equip state, just as a click does; under
                // NakedCat the return ends the whole handler.
                case PlayerAction.ActionType.UI_NEXT:

                    if (TabType.Equip == m_CurrentTabType) {
                        if (MewGameManager.Instance.IsModifierActive(MewGameModifiers.NakedCat)) {
                            return;
                        }

                        var target = selectedWidget as InventoryEquipWidget;

                        if (target != null) {
                            Game.gameStream.Publish(new EquipmentAction() { type = (target.isEquipped ? EquipmentAction.ActionType.TryUnequip : EquipmentAction.ActionType.TryEquip), equipment = Game.instance.equipmentManager.GetEquipment(target.data.typeId) });
                        }
                    } else if (TabType.Skill == m_CurrentTabType) {
                        var target = selectedWidget as InventorySkillWidget;

                        if (target != null) {
                            Game.gameStream.Publish(new SkillAction() { type = (target.isEquipped ? SkillAction.ActionType.TryUnequip : SkillAction.ActionType.TryEquip), skill = Game.instance.skillManager.GetSkill(target.data.id) });
                        }
                    }

                    break;
            }
        });
    }

    public void OnMouseOver(InventoryItemWidget widget) {
        // Keeps the gamepad index in step with the mouse; IndexOf gives -1 for a widget not in the
        // list, which the range checks skip.
        selectionIndex = m_ItemWidgets.IndexOf(widget);
        HandleWidgetSelected(widget);
    }

    public void OnMouseOut(InventoryItemWidget widget) {
        // Leaving a widget rebuilds the tab, which clears selectedWidget.
        Refresh();
    }

    /// <summary>
    /// Publishes an unequip or equip request, depending on the widget's current state and on
    /// whether it is an equipment or a skill widget.
    /// </summary>
    public void OnMouseClick(InventoryItemWidget widget) {
        var target = widget as InventoryEquipWidget;

        if (target != null) {
            Game.gameStream.Publish(new EquipmentAction() { type = (target.isEquipped ? EquipmentAction.ActionType.TryUnequip : EquipmentAction.ActionType.TryEquip), equipment = Game.instance.equipmentManager.GetEquipment(target.data.typeId) });
        }

        var skillTarget = widget as InventorySkillWidget;

        if (skillTarget != null) {
            Game.gameStream.Publish(new SkillAction() { type = (skillTarget.isEquipped ? SkillAction.ActionType.TryUnequip : SkillAction.ActionType.TryEquip), skill = Game.instance.skillManager.GetSkill(skillTarget.data.id) });
        }
    }

    /// <summary>
    /// Shown by Show only while the NakedCat modifier is active; the three fields below are hidden
    /// then.
    /// </summary>
    [SerializeField] private GameObject nakedCatGroup;
    [SerializeField] private GameObject equipmentTabGridContainer;
    [SerializeField] private GameObject equipmentTabDescGroup;
    [SerializeField] private GameObject equipmentTabSortButton;
}
