/*
 * Lays out the equipped-skill slots and runs the two-step equip flow in the inventory. An
 * INVENTORY_EQUIP_SKILL action stores the chosen skill and turns on equip mode. Clicking a pulsing
 * slot then publishes INVENTORY_EQUIP_SLOT with its index, which is turned into an EQUIP action
 * carrying the stored skill. An EQUIPPED event, closing the inventory, a cancel action or a second
 * equip request clears the selection and leaves equip mode. Slot contents follow replacements in
 * the player's equipped collection.
 */
using CatQuest.Data.Static;
using DG.Tweening;
using System;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

public class SkillDetailView : MonoBehaviour {

    [SerializeField] private RectTransform[] pcSlotTransforms;
    [SerializeField] private RectTransform[] mobileSlotTransforms;
    [SerializeField] private SkillDetailSlotWidget[] slots;
    [SerializeField] private Image tabHintL;
    [SerializeField] private Image tabHintR;

    /// <summary>
    /// Shared with player data. UpdateSlots reads equipped[i] for every slot, so it must hold at
    /// least as many entries as there are slots.
    /// </summary>
    private ReactiveCollection<Skill> equipped;
    [SerializeField] private TextMeshProUGUI instruction;

    private Skill selectedSkill;
    private bool isEquipMode;

    void Awake()
    {
        equipped = Game.instance.gameData.player.skills.equipped;
        // Only replacements are observed; adds or removes in the collection do not refresh the
        // slots.
        Observable.Merge(
            equipped.ObserveReplace().AsUnitObservable()
        ).Subscribe(e => 
        {
            UpdateSlots();
        }).AddTo(this);

    }

    void Start()
    {
        GameStream stream = Game.gameStream;

        // With a controller the slots move to the PC anchor positions, otherwise to the mobile
        // ones; both anchor arrays must be at least as long as slots.
        Game.instance.input.HasController.Subscribe(v => 
        {
            if (v) {
                for (int i = 0; i < slots.Length; i++) {
                    slots[i].transform.position = pcSlotTransforms[i].transform.position;
                }
            } else {
                for (int i = 0; i < slots.Length; i++) {
                    slots[i].transform.position = mobileSlotTransforms[i].transform.position;
                }
            }
        }).AddTo(this);

        for (int i = 0; i < slots.Length; i++) {
            slots[i].OnSelect += OnSelect;
        }
        Game.gameStream.EventsOfType<SkillAction>().Where(a => a.type == SkillAction.ActionType.INVENTORY_EQUIP_SKILL).Subscribe(a => 
        {
            // The same action works as a toggle: a second request while in equip mode backs out
            // instead of picking a new skill.
            if (isEquipMode) {
                selectedSkill = null;
                DisableEquipMode();
            } else {
                selectedSkill = a.skill;
                EnableEquipMode();
            }
        }).AddTo(this);

        Game.gameStream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.CLOSE_INVENTORY).Subscribe(a => 
        {
            selectedSkill = null;
            DisableEquipMode();
        }).AddTo(this);

        Game.gameStream.EventsOfType<SkillEvent>().Where(e => e.type == SkillEvent.EventType.EQUIPPED).Subscribe(a => 
        {
            selectedSkill = null;
            DisableEquipMode();
        }).AddTo(this);

        Game.gameStream.EventsOfType<SkillAction>().Where(a => a.type == SkillAction.ActionType.INVENTORY_EQUIP_SLOT).Subscribe(a => 
        {
            // Pairs the slot index from the click with the skill stored when equip mode began.
            Game.gameStream.Publish(new SkillAction(){type = SkillAction.ActionType.EQUIP, skill = this.selectedSkill, slot = a.slot});
        }).AddTo(this);

        Game.gameStream.EventsOfType<SkillAction>().Where(a => a.type == SkillAction.ActionType.INVENTORY_EQUIP_CANCEL).Subscribe(a => 
        {
            selectedSkill = null;
            DisableEquipMode();
        }).AddTo(this);


        // Sets the initial slot contents and the non-equip look.
        UpdateSlots();
        DisableEquipMode();
    }

    private void UpdateSlots()
    {
        for (int i = 0; i < slots.Length; i++) {
            slots[i].SetData(equipped[i]);
        }
    }

    private void OnSelect(SkillDetailSlotWidget widget) 
    {
        
        // In equip mode every slot is selectable, so all are switched off and the index of the
        // clicked one is published. Outside equip mode, clicking a filled slot just selects its
        // skill.
        if (widget.isSelectable) {
            for (int i = 0; i < slots.Length; i++) {
                slots[i].SetSelectable(false);
                if (slots[i] == widget) {
                    Game.gameStream.Publish(new SkillAction(){type = SkillAction.ActionType.INVENTORY_EQUIP_SLOT, slot = i});
                }
            }

        } else if (widget.skill != null) {
            Game.gameStream.Publish(new SkillAction(){type = SkillAction.ActionType.INVENTORY_SELECT_SKILL, skill = widget.skill});
        }
    }

    private void EnableEquipMode()
    {
        isEquipMode = true;
        this.instruction.DOKill();
        // Assigning the full color restores the alpha that DisableEquipMode faded to 0, before the
        // color pulse starts.
        this.instruction.color = Game.instance.staticGameData.values.typography.brownTextColor;
        this.instruction.DOScale(1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
        this.instruction.DOColor(new Color32(174, 110, 0, 255), 0.5f).SetLoops(-1, LoopType.Yoyo);
        this.tabHintL.DOKill();
        this.tabHintL.DOFade(0.4f, 0.25f);

        this.tabHintR.DOKill();
        this.tabHintR.DOFade(0.4f, 0.25f);        

        for (int i = 0; i < slots.Length; i++) {
            slots[i].SetSelectable(true);
        }

        // The input state only changes when it is Inventory, so any other state is left untouched;
        // DisableEquipMode mirrors this.
        if (Game.instance.input.IsInputState(InputHandler.InputState.Inventory)) {
            Game.instance.input.SetInputState(InputHandler.InputState.InventorySkillEquip);
        }

    }

    private void DisableEquipMode()
    {
        this.instruction.DOKill();
        this.instruction.DOFade(0f, 0.5f).SetEase(Ease.InSine);
        this.tabHintL.DOKill();
        this.tabHintL.DOFade(1f, 0.25f);

        this.tabHintR.DOKill();
        this.tabHintR.DOFade(1f, 0.25f);
        for (int i = 0; i < slots.Length; i++) {
            slots[i].SetSelectable(false);
        }

        isEquipMode = false;

        if (Game.instance.input.IsInputState(InputHandler.InputState.InventorySkillEquip)) {
            Game.instance.input.SetInputState(InputHandler.InputState.Inventory);
        }
    }
}
