/*
 * Opens chests and pays out their loot. LoadData fills the pools, and it must run before any chest
 * opens, or every pool lookup fails. Initialize subscribes to the game stream: in the Kit Cat
 * scene an inspected chest becomes a purchase request, and elsewhere it opens at once. A confirmed
 * purchase opens the chest once it is paid for, and on scene activation chest triggers already
 * collected are deactivated. Open checks the gold-chest unlock, rolls an item from the trigger's
 * pool, grants it, records world chests as collected, and publishes the opened and save events.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

// Chests: the loot pools, opening a world chest, buying one at Kit Cat's, and the chests already opened.
public class ChestManager : MonoBehaviour
{
    private Dictionary<string, ChestPool> m_Pools = new Dictionary<string, ChestPool>();

    public void LoadData()
    {
        m_Pools = XMLUtils.LoadDatabase<ChestPool>("Database/Chests");
    }

    public void Initialize()
    {
        var stream = Game.gameStream;

        stream.EventsOfType<ChestAction>().Where(a => a.type == ChestAction.ActionType.INSPECT).Subscribe(a => {
            if (Game.instance.sceneManager.currentScene.type == SceneType.KitCat) {
                stream.Publish(new ChestAction { type = ChestAction.ActionType.PURCHASE, trigger = a.trigger });
            }
            else {
                Open(a.trigger, true);
            }
        });

        stream.EventsOfType<ChestAction>().Where(a => a.type == ChestAction.ActionType.CONFIRM_PURCHASE).Subscribe(a => {
            var gold = Game.instance.gameData.player.currency.gold;
            int cost = GetChestCost(a.trigger.type);
            // Gold is taken only when it covers the whole cost; otherwise nothing happens and no
            // event reports it.
            if (gold.Value >= cost) {
                gold.Value -= cost;
                Open(a.trigger, false);
            }
        });

        // An opened chest stays open.
        stream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED && e.info != null).Subscribe(e => {
            foreach (var trigger in e.info.gameTriggers) {
                if (trigger is ChestTrigger && IsCollected(trigger.triggerId)) {
                    trigger.Deactivate();
                }
            }
        });
    }

    public int GetChestCost(ChestType type)
    {
        var cost = Game.instance.staticGameData.values.chestCost;
        switch (type) {
            case ChestType.Regular: return cost.regular;
            case ChestType.Gold: return cost.gold;
            // Any other type, which here is Invisible, uses the cosmetic price.
            default: return cost.cosmetic;
        }
    }

    private bool IsCollected(string triggerId)
    {
        // A linear search of the saved list by trigger id.
        return Game.instance.gameData.player.meta.chestsCollected.FindIndex(c => c.id == triggerId) != -1;
    }

    private void Open(ChestTrigger trigger, bool worldChest)
    {
        var stream = Game.gameStream;
        var sceneType = Game.instance.sceneManager.currentScene.type;
        // The unlock is required only for gold chests found in the world; bought chests and the
        // Mew game's end chests skip it.
        if (trigger.type == ChestType.Gold && sceneType != SceneType.MewGameEnd && worldChest
            && !Game.instance.IsUnlocked(Unlockables.GoldChest)) {
            stream.Publish(new ChestEvent { type = ChestEvent.EventType.GOLD_CHEST_NOT_UNLOCKED, trigger = trigger });
            return;
        }

        ChestPool pool;
        // An unknown pool id logs an error and leaves the chest unopened and uncollected.
        if (!m_Pools.TryGetValue(trigger.chestPoolId, out pool)) {
            Debug.LogErrorFormat("ChestManager::Open - no chest pool {0}", trigger.chestPoolId);
            return;
        }

        var item = Roll(pool.lootTable);
        var equipmentItem = item as LootTable.EquipmentItem;
        var resourceItem = item as LootTable.ResourceItem;
        if (equipmentItem != null) {
            // The int overload of Random.Range excludes its upper bound, so the +1 makes maxLevel
            // reachable: minLevel 3 and maxLevel 5 give 3, 4 or 5.
            int level = trigger.randomizeLevel ? Random.Range(trigger.minLevel, trigger.maxLevel + 1) : trigger.level;
            var equipments = new List<Equipment> { Game.instance.equipmentManager.AddEquipment(equipmentItem.id, level) };

            // The item is shown once the chest has opened on screen.
            stream.EventsOfType<ChestEvent>().Where(e => e.type == ChestEvent.EventType.ANIM_END).Take(1)
                .Subscribe(e => stream.Publish(new RewardEvent { type = RewardEvent.EventType.CHEST, equipments = equipments }));
            // The listener is attached before OPEN is published, so no ANIM_END published after
            // OPEN is missed. Take(1) ends the listener after the first one.
            stream.Publish(new ChestEvent { type = ChestEvent.EventType.OPEN, trigger = trigger, equipments = equipments });
        }
        else if (resourceItem != null && resourceItem.type == ResourceType.Gold) {
            // Gold is paid at once and shown as combat text at the chest. A rolled item of any
            // other kind, or none, grants nothing, yet the chest still counts as opened below.
            Game.instance.gameData.player.currency.gold.Value += resourceItem.amount;
            CombatTextSystem.current.ShowText(CombatTextSystem.TextType.GOLD, "+" + resourceItem.amount, trigger.transform.position);
        }

        // A bought chest stays in the shop; the Mew game's reward chests are not kept in the save.
        if (worldChest && sceneType != SceneType.MewGameEnd)
            Game.instance.gameData.player.meta.chestsCollected.Add(new CollectionData { id = trigger.triggerId, timestamp = DateTime.Now });
        // OPENED and the forced progress save follow every opening that got this far, whether
        // bought or found.
        stream.Publish(new ChestEvent { type = ChestEvent.EventType.OPENED, trigger = trigger });
        stream.Publish(new SaveEvent { type = SaveEvent.EventType.FORCE_PLAYER_PROGRESS });

        // Only world chests end their trigger interaction and are deactivated. CHEST_COLLECTED is
        // skipped in the Mew game end scene, matching the save list above.
        if (worldChest) {
            if (sceneType != SceneType.MewGameEnd) {
                stream.Publish(new SaveEvent { type = SaveEvent.EventType.CHEST_COLLECTED });
            }
            trigger.OnExit();
            trigger.Deactivate();
        }
    }

    // One item of the table, chosen with the items' weights.
    private static LootTable.Item Roll(LootTable table)
    {
        // With weights 3 and 1 the total is 4 and the roll is 0 to 3: rolls 0 to 2 go below zero
        // at the first item, and 3 goes below zero at the second.
        int total = 0;
        foreach (var item in table.items) {
            total += item.weight;
        }
        int roll = Random.Range(0, total);
        foreach (var item in table.items) {
            roll -= item.weight;
            if (roll < 0) {
                return item;
            }
        }
        // This is reached when all weights are zero, because Random.Range(0, 0) gives 0 and no
        // subtraction goes negative. The first item is returned, or null for an empty table.
        return table.items.Length > 0 ? table.items[0] : null;
    }
}
