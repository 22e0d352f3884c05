/*
 * Shows equipped items on the player sprite and records which EquipData is worn in each part slot.
 * Equip stores the data for the part and then sets sprites on the renderers linked to that part.
 * Head sets two renderers, Body sets eight, and Weapon sets two with one shared sprite. UnEquip
 * does not clear a slot; it equips a fixed id for the part. Every sprite write goes through
 * SetPartSprite, which looks up the renderer by the byte value of the PartRenderType.
 */
using System.Collections.Generic;
using UnityEngine;
using CollectionExtensions;
using CatQuest.Data.Static;

/// <summary>
/// Player sprite skin parts
/// </summary>
public class PlayerEquip : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Indexed by the byte value of PartRenderType, so element order must match that enum.
    /// </summary>
    [SerializeField]
    private SpriteRenderer[] m_Parts = new SpriteRenderer[12];

    private Dictionary<EquipData.PartType, EquipData> m_PartMap = new Dictionary<EquipData.PartType, EquipData>();

    /// <summary>
    /// Get data for currently equipped item in part type
    /// </summary>
    /// <param name="part"></param>
    /// <returns></returns>
    public EquipData GetEquippedPartData(EquipData.PartType part)
    {
        EquipData data = null;

        // Returns null when nothing has been recorded for the part.
        if (!m_PartMap.TryGetValue(part, out data))
        {
            return null;
        }

        return data;
    }
    #endregion

    #region Private Methods

    public void Equip(EquipData.PartType part, int partId)
    {
        EquipData data = EquipData.Get(partId);

        // Stored even when data is null, so a later lookup returns null rather than the previous
        // item.
        m_PartMap[ part ] = data;

        switch (part)
        {
            case EquipData.PartType.Head:
                SetPartRender(data, EquipData.PartRenderType.Head);
                SetPartRender(data, EquipData.PartRenderType.HeadBack);
                break;
            case EquipData.PartType.Body:
                SetPartRender(data, EquipData.PartRenderType.Body);
                SetPartRender(data, EquipData.PartRenderType.BodyBack);
                SetPartRender(data, EquipData.PartRenderType.BackShoulder);
                SetPartRender(data, EquipData.PartRenderType.FrontShoulder);
                SetPartRender(data, EquipData.PartRenderType.BackUpperArm);
                SetPartRender(data, EquipData.PartRenderType.BackLowerArm);
                SetPartRender(data, EquipData.PartRenderType.FrontUpperArm);
                SetPartRender(data, EquipData.PartRenderType.FrontLowerArm);
                break;
            case EquipData.PartType.Weapon:
                // Null data clears both weapon renderers.
                if (data == null)
                {
                    SetPartSprite(EquipData.PartRenderType.Weapon, null);
                    SetPartSprite(EquipData.PartRenderType.WeaponHand, null);
                }
                else
                {
                    // Both weapon renderers take the sprite named for the Weapon render type.
                    string spriteName = data.GetSpriteName(EquipData.PartRenderType.Weapon);
                    Sprite sprite = SpriteLoader.Get("Sprites/player", spriteName);

                    SetPartSprite(EquipData.PartRenderType.Weapon, sprite);
                    SetPartSprite(EquipData.PartRenderType.WeaponHand, sprite);
                }
                break;
            // Any other part type is only recorded in the map, with no visual change.
            default:
                break;
        }
    }

    public void UnEquip(EquipData.PartType part)
    {
        // Replaces the item with a fixed id, so the map still holds an entry for the part after
        // unequipping.
        switch (part)
        {
            case EquipData.PartType.Head:
                Equip(part, 0);
                break;
            case EquipData.PartType.Body:
                Equip(part, 1);
                break;
            case EquipData.PartType.Weapon:
                Equip(part, 2);
                break;
            // Any other part is left as it is, and its map entry stays.
            default:
                break;
        }
    }
    void SetPartRender(EquipData equipData, EquipData.PartRenderType renderType)
    {
        // Null data clears the slot instead of loading a sprite.
        if (equipData == null)
        {
            SetPartSprite(renderType, null);
        }
        else
        {
            string spriteName = equipData.GetSpriteName(renderType);
            Sprite sprite = SpriteLoader.Get("Sprites/player", spriteName);

            SetPartSprite(renderType, sprite);
        }
    }
    void SetPartSprite(EquipData.PartRenderType type, Sprite sprite)
    {
        SpriteRenderer renderer = null;
        // If the index is outside m_Parts, a warning is logged and no renderer changes.
        if (!m_Parts.TryGetElementAt((byte)type, out renderer)) {
            Debug.LogWarning("Part type index out of range.");

            return;
        }
        renderer.sprite = sprite;
    }
    #endregion

}
