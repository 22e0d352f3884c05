/*
 * An inventory slot for a skill: it shows the skill icon and a level label, or a localized max
 * label at the top level, and swaps the base sprite between normal and gold for selection.
 * Equipped status is not stored but looked up from the player's equipped skill list on every read.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using System;

using TMPro;

using UniRx;
using UniRx.Triggers;


public class InventorySkillWidget : InventoryItemWidget
{
    [SerializeField]
    TextMeshProUGUI m_LevelText;

    Sprite m_NormalButtonSprite;
    Sprite m_SelectedButtonSprite;
    Sprite m_EquippedButtonSprite;

    StringBuilder sb = new StringBuilder();

    public bool isSelected { get; private set; }

    public bool isEquipped
    {
        get
        {
            // True when the skill object for this item's id appears in the equipped list.
            return Game.instance.gameData.player.skills.equipped.IndexOf(
                Game.instance.skillManager.GetSkill(data.id)) != -1;
        }
    }

    public override void Initialize(InventoryItemData data)
    {
        base.Initialize(data);
        if (data == null)
            return;

        var skillManager = Game.instance.skillManager;
        var s = skillManager.GetSkill(data.id);
        Sprite icon = skillManager.GetSkillIcon(s.data.id);

        float scale = 1;
        SetItemSprite(icon, false, scale);

        m_NormalButtonSprite = SpriteLoader.Get("Sprites/ui", "UI_button");
        m_SelectedButtonSprite = SpriteLoader.Get("Sprites/ui", "UI_button_gold");
        m_EquippedButtonSprite = null;
    }

    public override void HandleClick()
    {
        SetSelected(true);
        base.HandleClick();
    }

    public override void SetSelected(bool value)
    {
        if (null == baseImage)
        {
            base.SetSelected(value);
            return;
        }

        baseImage.sprite = value ? m_SelectedButtonSprite : m_NormalButtonSprite;
    }

    public override void Reset()
    {
        var s = Game.instance.skillManager.GetSkill(data.id);

        // The shared StringBuilder is cleared and reused on each Reset.
        sb.Length = 0;

        // A skill at its max level shows the max label instead of a number.
        if (s.level == s.data.maxLevel)
        {
            sb.Append(LocalizationManager.instance.GetString(StringKey.GNR_MAX));
        } else {
            sb.AppendFormat(LocalizationManager.instance.GetString(StringKey.GNR_LEVEL_FORMAT), s.level);
        }

        m_LevelText.SetText(sb);
        // Reset also clears the selection.
        SetState(false);
    }

    public void SetState(bool isSelected)
    {
        this.isSelected = isSelected;
        baseImage.sprite = isSelected ? m_SelectedButtonSprite : m_NormalButtonSprite;
    }
}
