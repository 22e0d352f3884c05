/*
 * Drives the equipment tab's detail panel for the selected inventory widget: name, level, nonzero
 * stats and an equip/unequip button. Button clicks and sort presses are not handled here; they are
 * published to the game event stream as EquipmentAction and PlayerAction events. Sprites for the
 * sort icon and the equip button are loaded once at wake-up and swapped later by SetSortType and
 * UpdateDescGroup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using UniRx;
using UniRx.Triggers;

using TMPro;
using CatQuest.Data.Static;

public class EquipmentTabView : InventoryTabView {
    [SerializeField]
    private GameObject descGroup;

    [SerializeField]
    private TextMeshProUGUI itemNameText;

    [SerializeField]
    private TextMeshProUGUI itemLevelText;

    [SerializeField]
    private GameObject bonusGroup;

    [SerializeField]
    private TextMeshProUGUI bonusText;

    [SerializeField]
    private Button equipButton;

    IconText[] iconTexts;

    InventoryEquipWidget widget;

    [SerializeField]
    private Button sortButton;

    [SerializeField]
    private Image sortButtonIcon;

    Sprite headIcon, bodyIcon, weaponIcon, okButtonSprite, noButtonSprite;

    [SerializeField]
    private GameObject nakedCatGroup;

    void Awake()
    {
        iconTexts = GetComponentsInChildren<IconText>(true);
        headIcon = SpriteLoader.Get("Sprites/ui", "UI_icon_head");
        bodyIcon = SpriteLoader.Get("Sprites/ui", "UI_icon_body");
        weaponIcon = SpriteLoader.Get("Sprites/ui", "UI_icon_weapon");
        okButtonSprite = SpriteLoader.Get("Sprites/ui", "UI_button_OK");
        noButtonSprite = SpriteLoader.Get("Sprites/ui", "UI_button_NO");
    }

    void Start()
    {
        // With no widget selected the click does nothing; otherwise it asks to unequip an equipped
        // item or to equip an unequipped one.
        equipButton.OnClickAsObservable().Subscribe(_ => {
            if (widget != null)
            {
                Game.gameStream.Publish(new EquipmentAction()
                {
                    type = widget.isEquipped ? EquipmentAction.ActionType.UNEQUIP : EquipmentAction.ActionType.EQUIP,
                    equipment = Game.instance.equipmentManager.GetEquipment(widget.data.typeId)
                });
            }
        });

        // Each press waits for its next release, and Take(1) keeps that to one SORT_EQUIP event
        // per press.
        sortButton.OnPointerDownAsObservable().SubscribeWithState(sortButton, (e, btn) => {
            btn.OnPointerUpAsObservable()
                .Take(1)
                .Subscribe(_ =>
                {
                    Game.gameStream.Publish(new PlayerAction() { type = PlayerAction.ActionType.SORT_EQUIP });
                });
        });
	}

    /// <summary>
    /// Passing null hides the detail panel.
    /// </summary>
    public void SetSelectedEquipWidget(InventoryEquipWidget widget)
    {
        this.widget = widget;
        UpdateDescGroup();
    }

    public void SetSortType(EquipData.PartType sortType)
    {
        // Part types without a case leave the current icon in place.
        switch (sortType)
        {
            case EquipData.PartType.Head:
                sortButtonIcon.sprite = headIcon;
                break;
            case EquipData.PartType.Body:
                sortButtonIcon.sprite = bodyIcon;
                break;
            case EquipData.PartType.Weapon:
                sortButtonIcon.sprite = weaponIcon;
                break;
        }

    }

    void UpdateDescGroup()
    {
        if (widget == null)
        {
            descGroup.SetActive(false);
            return;
        }

        descGroup.SetActive(true);

		var eq = Game.instance.equipmentManager.GetEquipment(widget.data.typeId);
		EquipData sd = eq.staticData;
		// The stat order here is defense, health, attack, magic, and it is matched by index to the
		// child IconText components.
		int[] stats = new int[] { sd.stats.defense, sd.stats.health, sd.stats.attack, sd.stats.magic };

        // The NO sprite marks the button as unequip for an item that is already equipped.
        equipButton.image.sprite = widget.isEquipped ? noButtonSprite : okButtonSprite;

		itemNameText.text = sd.name;
		itemLevelText.text = string.Format(LocalizationManager.instance.GetString(StringKey.GNR_LEVEL_FORMAT), eq.level);

        for (int i = 0; i < iconTexts.Length; i++)
        {
            iconTexts[i].gameObject.SetActive(stats[i] != 0);
            // The displayed value comes from Formula.GetStatValue using the base stat, the shared
            // equipment multiplier and the item's level; a base stat of zero hides its row.
            iconTexts[i].SetText(Formula.GetStatValue(stats[i], Game.instance.staticGameData.values.playerStats.equipmentStatMultiplier, eq.level.Value).ToString());
		}
    }
}
