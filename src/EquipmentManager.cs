/*
 * Keeps the player's obtained equipment and the equipped id of each slot in game data. It applies
 * equip, unequip and swap requests to that data and to the player's equip component, publishing an
 * EquipmentEvent for each change. Initialize must run first: it binds the shared collections,
 * marks every slot empty with -1 and mirrors each newly obtained piece into the inventory. Parts
 * with ids 0 to 2 count as defaults and are never looked up as obtained equipment.
 */
using CatQuest.Data.Static;
using System;
using UniRx;
using UnityEngine;

public class EquipmentManager : MonoBehaviour
{
    private ReactiveDictionary<int, Equipment> obtained;
    private int[] equipped;

    // constructor
    public EquipmentManager()
    {
    }

    // methods
    public void Initialize()
    {
        obtained = Game.instance.gameData.player.equipment.obtained;
        equipped = Game.instance.gameData.player.equipment.equipped;
        for (int i = 0; i < equipped.Length; i++)
        {
            equipped[i] = -1;
        }

        var inventory = Game.instance.gameData.player.inventory.items;

        // Equipments have no item Cat Equipment needs to write their own to the inventory
        obtained.ObserveAdd().Subscribe(e =>
        {
            // Each new key added to obtained makes one inventory entry with count 1. Upgrading an
            // existing piece changes only its level, so it adds no entry.
            inventory.Add(new InventoryItemData(InventoryItemData.Category.Equipment, e.Key, 1));
        });
    }

    public void LoadData()
    {
        CatQuest.Data.Static.EquipData.Load("Data/CSV/equipments");
    }

    public void Equip(int id, CatQuest.Data.Static.EquipData.PartType partType)
    {
        CatQuest.Data.Static.EquipData currentData = Game.instance.playerEquip.GetEquippedPartData(partType);
        // A non-default piece already in the slot is swapped through ChangeEquip, which unequips
        // it and clamps current health and defence.
        if (currentData != null && !IsDefaultEquip(currentData.partId))
        {
            ChangeEquip(id, partType);
            return;
        }

        Equipment newEquipment = GetEquipment(id);

        newEquipment.Equip();
        Game.instance.playerEquip.Equip(partType, id);
        // equipped is indexed by the part type's byte value and holds the equipment id, or -1 when
        // empty.
        equipped[(byte)partType] = id;
        Game.gameStream.Publish(new EquipmentEvent()
        {
            type = EquipmentEvent.EventType.Equipped,
            equipment = newEquipment
        });
    }

    public void UnEquip(CatQuest.Data.Static.EquipData.PartType partType)
    {
        CatQuest.Data.Static.EquipData currentData = Game.instance.playerEquip.GetEquippedPartData(partType);
        if (currentData != null && !IsDefaultEquip(currentData.partId))
        {
            Equipment currentEquipment = GetEquipment(currentData.partId);
            currentEquipment.UnEquip();
            equipped[(byte)partType] = -1;
            Game.gameStream.Publish(new EquipmentEvent()
            {
                type = EquipmentEvent.EventType.Unequipped,
                equipment = currentEquipment
            });
        }

        // The player's equip component is told to unequip even when the slot held only a default
        // part, though no event is published then.
        Game.instance.playerEquip.UnEquip(partType);
    }

    public void ChangeEquip(int id, CatQuest.Data.Static.EquipData.PartType partType)
    {
        Equipment currentEquipment = null;
        CatQuest.Data.Static.EquipData currentData = Game.instance.playerEquip.GetEquippedPartData(partType);
        if (currentData != null && !IsDefaultEquip(currentData.partId))
        {
            currentEquipment = GetEquipment(currentData.partId);
        }

        Equipment newEquipment = GetEquipment(id);

        if (currentEquipment != null)
        {
            // Current defence and health are saved before the swap and clamped to the new maxima
            // afterwards. Example: 80 health with a new maximum of 60 becomes 60; health never
            // falls below 1, and defence never below 0.
            CombatData combat = Game.instance.gameData.player.combat;
            int defence = combat.currentDefence.Value;
            int hp = combat.currentHealth.Value;
            currentEquipment.UnEquip();
            newEquipment.Equip();

            equipped[(byte)partType] = id;

            Game.gameStream.Publish(new EquipmentEvent()
            {
                type = EquipmentEvent.EventType.Equipped,
                equipment = newEquipment
            });

            combat.currentDefence.Value = Mathf.Clamp(defence, 0, combat.defence.Value);
            combat.currentHealth.Value = Mathf.Clamp(hp, 1, combat.hp.Value);
        }
        else
        {
            newEquipment.Equip();
            equipped[(byte)partType] = id;

            Game.gameStream.Publish(new EquipmentEvent()
            {
                type = EquipmentEvent.EventType.Equipped,
                equipment = newEquipment
            });
        }

        Game.instance.playerEquip.Equip(partType, id);
    }

    public Equipment AddEquipment(int id, int level = 1)
    {
        // only add if we don't already have this piece of equipment
        Equipment result;
        if (obtained.TryGetValue(id, out result))
        {
            // An owned piece is upgraded instead, and the level is capped. Example: level 3,
            // adding 2 with a cap of 4 gives 4, with prevLevel 3.
            result.prevLevel = result.level.Value;
            result.level.Value = Mathf.Min(result.level.Value + level, Game.instance.staticGameData.values.config.equipmentLevelCap);

            Game.gameStream.Publish(new EquipmentEvent()
            {
                type = EquipmentEvent.EventType.Upgraded,
                equipment = result
            });

            return result;
        }

        result = new Equipment(id);

        result.prevLevel = level;
        result.level.Value = level;

        // Adding to obtained fires the inventory subscription set up in Initialize.
        obtained.Add(id, result);

        Game.gameStream.Publish(new EquipmentEvent()
        {
            type = EquipmentEvent.EventType.Obtained,
            equipment = result
        });

        return result;
    }

    public bool HasEquipment(int id)
    {
        return obtained.ContainsKey(id);
    }

    public Equipment GetEquipment(int id)
    {
        Equipment result;
        if (obtained.TryGetValue(id, out result))
        {
            return result;
        }

        // Returns null for any id that is not in obtained.
        return null;
    }

    private bool IsDefaultEquip(int partId)
    {
        //DefaultPartId 0~2
        return partId < 3;
    }
}
