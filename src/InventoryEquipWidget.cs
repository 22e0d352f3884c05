/*
 * An inventory slot for one piece of equipment: it shows the item's sprite scaled by body part, a
 * per-part equipped badge and a level label. Selection is shown by swapping the base button sprite
 * between normal and gold, and SetState records both selection and equipped status.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using UniRx;
using UniRx.Triggers;
using CatQuest.Data.Static;


public class InventoryEquipWidget : InventoryItemWidget
{
    [SerializeField]
    TextMeshProUGUI m_LevelText;

    [SerializeField]
    Image equippedPartIconImage;

    Sprite m_NormalButtonSprite;
	Sprite m_SelectedButtonSprite;
	Sprite m_EquippedButtonSprite;

    public bool isSelected { get; private set; }

    public bool isEquipped { get; private set; }

    public override void Initialize(InventoryItemData data)
    {
        base.Initialize(data);
		if (data == null)
			return;

		// Looks up the live equipment by the item's type id to reach its static data.
		var eq = Game.instance.equipmentManager.GetEquipment(data.typeId);
		EquipData sd = eq.staticData;
		Sprite s = SpriteLoader.Get("Sprites/player", sd.GetFirstSpriteName());

		float scale = 1;

		// Heads are drawn at 0.8 and bodies at 1.1 of native size, and the badge sprite also
		// depends on the part.
		switch (sd.partType)
		{
			case EquipData.PartType.Head:
				scale = 0.8f;
				equippedPartIconImage.sprite = SpriteLoader.Get("Sprites/ui", "UI_equipped_head");
				break;
			case EquipData.PartType.Body:
				scale = 1.1f;
				equippedPartIconImage.sprite = SpriteLoader.Get("Sprites/ui", "UI_equipped");
				break;
			case EquipData.PartType.Weapon:
				scale = 1f;
				equippedPartIconImage.sprite = SpriteLoader.Get("Sprites/ui", "UI_equipped_weapon");
				break;
			default:
                scale = 1;
				break;
		}

		SetItemSprite(s, true, scale);

		m_NormalButtonSprite = SpriteLoader.Get("Sprites/ui", "UI_button");
		m_SelectedButtonSprite = SpriteLoader.Get("Sprites/ui", "UI_button_gold");
		m_EquippedButtonSprite = null;
    }

    public override void HandleClick()
    {
        // The selected look is set before listeners receive OnSelected.
        SetSelected(true);
        base.HandleClick();
    }

    public override void SetSelected(bool value)
    {
        if(null == baseImage)
        {
            base.SetSelected(value);
            return;
        }

        // Only the sprite changes here; the isSelected property is written only by SetState.
        baseImage.sprite = value ? m_SelectedButtonSprite : m_NormalButtonSprite;
    }

    public override void Reset()
    {
        var eq = Game.instance.equipmentManager.GetEquipment(data.typeId);
		m_LevelText.text = string.Format("Lv {0}", eq.level);

        // Reset clears both the selection and the equipped badge.
        SetState(false,false);
    }

    public void SetState(bool isSelected, bool isEquipped)
    {
        this.isSelected = isSelected;
        this.isEquipped = isEquipped;
        baseImage.sprite = isSelected ? m_SelectedButtonSprite : m_NormalButtonSprite;
        equippedPartIconImage.enabled = isEquipped;
    }
}
