using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using System.Linq;
using DG.Tweening;
using UniRx;
using Debug = UnityEngine.Debug;
using TMPro;

/// <summary>
/// Drives quest progress from events on the game stream and caches the current scene's triggers and
/// quest objects by id so quest blocks can refer to them.
/// </summary>
public class QuestManager : MonoBehaviour
{
    /// <summary>
    /// Set only by LoadData, so LoadData must run before any lookup or count method.
    /// </summary>
    Dictionary<string,Quest> quests;

    /// <summary>
    /// Filled when scene info loads and emptied when it unloads. Dictionary.Add throws if an id is
    /// already present, so ids must be unique across the loaded scenes.
    /// </summary>
    Dictionary<string,QuestObject> questObjects = new Dictionary<string, QuestObject>();
    Dictionary<string,GameTrigger> gameTriggers = new Dictionary<string, GameTrigger>();

    /// <summary>
    /// Stored in the player's game data, so assigning here changes saved player state.
    /// </summary>
    private Quest mainQuest
    {
        get { return Game.instance.gameData.player.quest.currentMainQuest; }
        set { Game.instance.gameData.player.quest.currentMainQuest = value; }
    }

    private Quest sideQuest
    {
        get { return Game.instance.gameData.player.quest.currentSideQuest; }
        set { Game.instance.gameData.player.quest.currentSideQuest = value; }  
    }

    /// <summary>
    /// Each call adds another full set of subscriptions, so call it once.
    /// </summary>
    public void Initialize()
    {
        GameStream stream = Game.gameStream;

        var questEvents = stream.EventsOfType<QuestEvent>();
        var townActions = stream.EventsOfType<TownAction>();

        // cache game objects
        stream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.SCENE_INFO_LOADED).Subscribe(e =>
        {
            foreach (var trigger in e.info.gameTriggers)
            {
                // Cave exit triggers are never cached. GetTrigger cannot return them, and unload
                // skips them to match.
                if (trigger is CaveExitTrigger) continue;

                gameTriggers.Add(trigger.triggerId, trigger);
                if (trigger is ObjectiveTrigger)
                {
                    // HACK: Objective triggers should start off disabled
                    SetTriggerActive(trigger.triggerId, false);
                }
            }

            foreach (QuestObject item in e.info.questObjects)
            {
                // NOTE: might be better to use the gameobjects name as the key ?
                questObjects.Add(item.id, item);
                // Quest objects start inactive until a SHOW_OBJECT block or LoadObjects turns them
                // on.
                item.gameObject.SetActive(false);
            }
        });

        stream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.SCENE_INFO_UNLOADED).Subscribe(e => 
        {
            foreach (var trigger in e.info.gameTriggers)
            {
                if (trigger is CaveExitTrigger) continue;

                // HACK: Objective triggers should end up disabled
                if (trigger is ObjectiveTrigger) SetTriggerActive(trigger.triggerId, false);
                // The trigger is disabled before removal because SetTriggerActive looks it up in
                // this cache.
                gameTriggers.Remove(trigger.triggerId);
            }

            foreach (QuestObject item in e.info.questObjects)
            {
                questObjects.Remove(item.id);
            }
        });

        // player taking quest from townActions
        townActions.Where(e => e.type == TownAction.ActionType.START_QUEST).Subscribe(e => 
        {
            // pause current quest if there is one
            if (mainQuest != null)
                mainQuest.Pause();

            // The main quest is paused, not cleared, so it can resume when this side quest
            // completes. GetQuest returns null for an unknown id, and Start would then throw.
            sideQuest = GetQuest(e.questId);
            sideQuest.Start();

            Game.instance.gameData.player.quest.isOnSideQuest.Value = true;

            // set last checkpoint for side quest
            Game.instance.gameData.player.worldmap.lastCheckpoint.Value = Game.instance.gameData.player.worldmap.position.Value;

            // save game for side quest
            Game.gameStream.Publish(new SaveEvent() { type = SaveEvent.EventType.QUEST_STARTED });
        });

        // quest objective goto set triggers active
        questEvents.Where(e => e.type == QuestEvent.EventType.OBJECTIVE_START).Where(e => e.objectiveType == ObjectiveType.GOTO).Subscribe(e => 
        {
            // activate the trigger so its listening for player
            SetTriggerActive(e.triggerId, true);
        });

        // quest objective goto set triggers inactive
        questEvents.Where(e => e.type == QuestEvent.EventType.OBJECTIVE_END).Where(e => e.objectiveType == ObjectiveType.GOTO).Subscribe(e => 
        {
            // deactivate the trigger so its no longer listening for player
            SetTriggerActive(e.triggerId, false);
        });

        // respond when quest block completes
        questEvents.Where(e => e.type == QuestEvent.EventType.QUEST_BLOCK_COMPLETE).Subscribe(e => 
        {
            // While the player is dead the completion is dropped, so the quest stays on its
            // current block.
            if (Game.instance.player.IsDead)
            {
                return;
            }

            Quest quest = GetQuest(e.questId);
            if (quest.HasNext())
            {
                if (e.questId.Equals("waters_one"))
                {
                    if (!IsCorrect())
                    {
                        Debug.Log("签名被篡改 退出游戏");
                        Application.Quit();
                        return;
                    }
                }
                quest.Next();
            }

            else
            {
                quest.End();
            }
        });


        // Captured once here, so the handlers below use this player object even if gameData.player
        // is replaced later.
        var playerData = Game.instance.gameData.player;

        var questComplete = questEvents.Where(e => e.type == QuestEvent.EventType.QUEST_COMPLETE);
        var questCompleteAnimEnd = questEvents.Where(e => e.type == QuestEvent.EventType.QUEST_COMPLETE_ANIM_END);

        questComplete.Subscribe(e => 
        {
            Quest quest = GetQuest(e.questId);

            // The LevelOne modifier blocks only the experience reward. Gold is still granted.
            if (quest.reward.exp > 0 && !MewGameManager.Instance.IsModifierActive(MewGameModifiers.LevelOne))
            {
                playerData.progression.xp.Value = playerData.progression.xp.Value + quest.reward.exp;
            }

            if (quest.reward.gold > 0)
            {
                playerData.currency.gold.Value += quest.reward.gold;
            }

            // Triggers, inventory and minimap stay blocked from here until the completion
            // animation ends.
            Game.instance.DisableFeatureControl(FeatureControls.Triggers);
            Game.instance.gameData.system.CanOpenInventory = false;
            Game.instance.gameData.system.CanOpenMinimap = false;
            Game.gameStream.Publish(new SystemEvent() { type = SystemEvent.EventType.UPDATE_WORLD_UI });

            // Take(1) reacts to the next QUEST_COMPLETE_ANIM_END whatever its questId. Its
            // completion callback runs after this handler, so trigger control is reset only after
            // quest progression.
            questCompleteAnimEnd.Take(1).Subscribe(_ => 
            {
                Game.instance.gameData.system.CanOpenInventory = true;
                Game.instance.gameData.system.CanOpenMinimap = true;
                Game.gameStream.Publish(new SystemEvent() { type = SystemEvent.EventType.UPDATE_WORLD_UI });


                // Quests are compared by reference. The main check runs first, so a new main quest
                // may already be started before a side quest's cleanup below.
                if (quest == mainQuest)
                {
                    var hasNextMainQuest = !string.IsNullOrEmpty(quest.reward.next);
                    if (hasNextMainQuest)
                    {
                        mainQuest = GetQuest(quest.reward.next);
                        mainQuest.Start();
                    }

                    else
                    {
                        stream.Publish(new QuestEvent() { type = QuestEvent.EventType.QUESTLINE_COMPLETE });
                    }
                }

                if (quest == sideQuest)
                {
                    sideQuest = null;
                    Game.instance.gameData.player.quest.isOnSideQuest.Value = false;

                    // continue main quest
                    if (mainQuest != null)
                    {
                        // The main quest was paused when the side quest started. It is resumed
                        // only if it has not already completed.
                        if (!mainQuest.isComplete)
                            mainQuest.Resume();
                    }
                }

                // add quest completed
                Game.instance.gameData.player.meta.questsCompleted.Add(quest.id);
            },
            () =>
            {
                Game.instance.ResetFeatureControl(FeatureControls.Triggers);
            });
        });

        // create a composite disposable for questObjects. This will be cleared when SystemEvent.EventType.RESET occurs.
        CompositeDisposable questObjectSubs = new CompositeDisposable();

        stream.EventsOfType<QuestEvent>().Where(e => e.type == QuestEvent.EventType.SHOW_OBJECT).Subscribe(e =>
        {
            // The cast gives null for a block that is not an ObjectBlock, and reading nowait would
            // then throw.
            ObjectBlock questBlock = e.block as ObjectBlock;
            // With nowait the block is reported complete before the objects are shown, so the next
            // block may begin first.
            if (questBlock.nowait)
            {
                stream.Publish(new QuestEvent() { type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE, questId = e.questId, block = e.block });
            }

            else
            {
                Game.instance.gameData.system.CanOpenInventory = false;
                Game.instance.gameData.system.CanOpenMinimap = false;
                Game.gameStream.Publish(new SystemEvent() { type = SystemEvent.EventType.UPDATE_WORLD_UI });

                // each questObject spawns into world with a delay, so we need to subscribe and count before responding
                stream.EventsOfType<QuestEvent>()
                    .Where(e2 => e2.type == QuestEvent.EventType.OBJECT_SHOWN)
                    .Take(questBlock.gameObjectIds.Length)
                    .Subscribe(_ => 
                    {},
                    () => 
                    {
                        Game.instance.gameData.system.CanOpenInventory = true;
                        Game.instance.gameData.system.CanOpenMinimap = true;
                        Game.gameStream.Publish(new SystemEvent() { type = SystemEvent.EventType.UPDATE_WORLD_UI });

                        // Published only after the UI is unblocked, so the next block starts with
                        // inventory and minimap available.
                        stream.Publish(new QuestEvent() { type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE, questId = e.questId, block = e.block });
                    }).AddTo(questObjectSubs);
            }

            // Runs after the wait is set up. See the note above.
            ShowObjects(questBlock);
        });

        stream.EventsOfType<QuestEvent>().Where(e => e.type == QuestEvent.EventType.HIDE_OBJECT).Subscribe(e => 
        {
            ObjectBlock questBlock = e.block as ObjectBlock;
            if (questBlock.nowait)
            {
                stream.Publish(new QuestEvent() { type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE, questId = e.questId, block = e.block });
            }

            else
            {
                Game.instance.gameData.system.CanOpenInventory = false;
                Game.instance.gameData.system.CanOpenMinimap = false;
                Game.gameStream.Publish(new SystemEvent() { type = SystemEvent.EventType.UPDATE_WORLD_UI });

                // each questObject spawns into world with a delay, so we need to subscribe and count before responding
                stream.EventsOfType<QuestEvent>()
                    .Where(e2 => e2.type == QuestEvent.EventType.OBJECT_HIDDEN)
                    .Take(questBlock.gameObjectIds.Length)
                    .Subscribe(_ => 
                    {},
                    () => 
                    {
                        Game.instance.gameData.system.CanOpenInventory = true;
                        Game.instance.gameData.system.CanOpenMinimap = true;
                        Game.gameStream.Publish(new SystemEvent() { type = SystemEvent.EventType.UPDATE_WORLD_UI });

                        stream.Publish(new QuestEvent() { type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE, questId = e.questId, block = e.block });
                    }).AddTo(questObjectSubs);
            }

            HideObjects(questBlock);
        });


        // Quest Objects are always loaded in the world, this allows us to set the active state without actually spawning the whole object in world.
        stream.EventsOfType<QuestEvent>().Where(e => e.type == QuestEvent.EventType.RESET_OBJECT).Subscribe(e => 
        {
            var questBlock = e.block as ObjectBlock;
            for (int i=0; i<questBlock.gameObjectIds.Length; i++)
            {
                GetQuestObject(questBlock.gameObjectIds[i]).Hide();
            }
        });

        // clear the quest object subscriptions on reset event
        stream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.RESET).Subscribe(e => 
        {
            // Clear disposes every pending counter, so those blocks never report completion.
            questObjectSubs.Clear();
        });

    }

    /// <summary>
    /// The same dictionary is shared with gameData.world.quests. Init runs on every quest before
    /// any use.
    /// </summary>
    public void LoadData()
    {
        // Load Data
        quests = Game.instance.gameData.world.quests = XMLUtils.LoadDatabase<Quest>("Database/Quests");

        // Initialize Quest
        foreach (var item in quests)
        {
            item.Value.Init();
        }
    }

    void SetTriggerActive(string triggerId, bool active)
    {
        // Null or empty ids are ignored, so objectives without a trigger are allowed.
        if (triggerId == null || triggerId.Length == 0) return;

        // An id not in the cache gives null here, and the next line throws.
        GameTrigger trigger = GetTrigger(triggerId);
        trigger.gameObject.SetActive(active);

        // Wakes the player's rigidbody so overlap with a newly changed trigger is checked even
        // while the player is at rest.
        if (Game.instance.player.rb != null)
            Game.instance.player.rb.WakeUp();
    }

    // =================================
    // DEBUG
    // =================================

    void DumpQuest(Quest quest)
    {
        Debug.Log(JsonUtility.ToJson(quest));

        Debug.Log(quest.sequence.Length);
        foreach(var block in quest.sequence)
        {
            Debug.Log(block);

            if (block is DialogBlock dialogBlock)
            {
                foreach(var speaker in dialogBlock.speakers)
                {
                    Debug.LogFormat("{0} says:", speaker.name);
                    for (int i=0; i<speaker.lines.Length; i++)
                    {
                        Debug.LogFormat("{0}: {1}", i, speaker.lines[i]);
                    }
                }
            }

            if (block is ObjectiveBlock objectiveBlock)
            {
                switch(objectiveBlock.type)
                {
                    case ObjectiveType.GOTO:
                        break;

                    case ObjectiveType.SPAWNER:
                        Debug.Log(JsonUtility.ToJson(objectiveBlock.spawnerId));
                        break;

                    case ObjectiveType.CAVE:
                        break;

                    default:

                        break;
                }

                Debug.Log(objectiveBlock.triggerId == null ? "is null" : "not null");

                Debug.LogFormat("Objective Type:{0}, triggerId:{1}", objectiveBlock.type, objectiveBlock.triggerId);
            }

            if (block is MessageBlock messageBlock)
            {
                foreach(var line in messageBlock.lines)
                {
                    Debug.LogFormat("show message: {0}", line);
                }
            }
        }
    }

    // =================================
    // QUERIES
    // =================================

    /// <summary>
    ///  Returns Quest corresponding to the quest id given
    /// </summary>
    /// <param name="id">quest id</param>
    /// <returns></returns>
    public Quest GetQuest(string id)
    {
        Quest quest;

        // TryGetValue throws on a null id. An unknown id is logged and gives null, which callers
        // here do not check.
        if (quests.TryGetValue(id, out quest))
            return quest;

        Debug.LogErrorFormat("QuestManager::GetQuest - quest not found for id: {0}", id);

        return null;
    }

    /// <summary>
    /// Returns cached Game Trigger corresponding to the trigger id
    /// </summary>
    /// <param name="id">trigger id</param>
    /// <returns></returns>
    public GameTrigger GetTrigger(string id)
    {
        GameTrigger trigger;

        if (gameTriggers.TryGetValue(id, out trigger))
            return trigger;

        Debug.LogErrorFormat("QuestManager::GetTrigger - trigger not found for id: {0}", id);
        return null;
    }

    public QuestObject GetQuestObject(string id)
    {
        QuestObject item;

        if (questObjects.TryGetValue(id, out item))
            return item;

        Debug.LogErrorFormat("QuestManager::GetQuestObject - object not found for id: {0}", id);
        return null;
    }

    // =================================
    // DISPLAY OBJECTS ON MAP
    // =================================

    /// <summary>
    /// Shows the game objects in the ObjectBlock.
    /// </summary>
    /// <param name="block">Object Block</param>
    public void ShowObjects(ObjectBlock block)
    {
        for (int i=0; i<block.gameObjectIds.Length; i++)
        {
            GetQuestObject(block.gameObjectIds[i]).Show();
        }
    }

    /// <summary>
    /// Hides the game objects in the ObjectBlock.
    /// </summary>
    /// <param name="block"></param>
    public void HideObjects(ObjectBlock block)
    {
        for (int i=0; i<block.gameObjectIds.Length; i++)
        {
            GetQuestObject(block.gameObjectIds[i]).Hide();
        }
    }

    /// <summary>
    /// Loads the game objects in the ObjectBlock. It will be displayed or hidden depending on the ObjectBlock action type.
    /// </summary>
    /// <param name="block"></param>
    public void LoadObjects(ObjectBlock block)
    {
        for (int i=0; i<block.gameObjectIds.Length; i++)
        {
            // Only the Show action type activates objects. Every other type deactivates them, with
            // no OBJECT_SHOWN or OBJECT_HIDDEN wait.
            GetQuestObject(block.gameObjectIds[i]).SetActive(block.type == ObjectBlock.ActionType.Show);
        }
    }

    /// <summary>
    /// Returns the current quest
    /// </summary>
    /// <returns>
    /// The quest.
    /// </returns>
    public Quest GetCurrentQuest()
    {
        // A side quest in progress takes priority over the paused main quest.
        if (sideQuest != null)
            return sideQuest;

        return mainQuest;
    }

    /// <summary>
    /// Resets the quest back to its first block
    /// </summary>
    public void ResetQuest()
    {
        // use our current quest
        if (Game.instance.gameData.player.quest.isOnSideQuest.Value)
        {
            // Relies on isOnSideQuest being true only while sideQuest is set.
            sideQuest.Reset();
        }

        if (mainQuest != null)
            mainQuest.Reset();
    }

    /// <summary>
    /// Reloads the quest from its current quest block index
    /// </summary>
    public void ReloadQuest()
    {
        // continue current quest
        if (Game.instance.gameData.player.quest.isOnSideQuest.Value)
        {
            // A side quest that already completed is cleared, and the main quest loads in its
            // place.
            if (sideQuest.isComplete)
            {
                // side quest is actually already complete, so cancel it
                sideQuest = null;
                Game.instance.gameData.player.quest.isOnSideQuest.Value = false;

                if (mainQuest != null)
                {
                    if (!mainQuest.isComplete)
                        mainQuest.Load();
                }
            }

            else
            {
                sideQuest.Load();
            }
        }
        else
        {
            if (mainQuest != null)
            {
                if (!mainQuest.isComplete)
                    mainQuest.Load();
            }
        }
    }

    /// <summary>
    /// Reload quest to start of next block, or past final block if completed.
    /// </summary>
    public void RestartQuest()
    {
        // StartAt restarts the current quest at its stored block index. A completed main quest
        // moves on to reward.next when one is set.
        if (Game.instance.gameData.player.quest.isOnSideQuest.Value)
        {
            if (sideQuest.isComplete)
            {
                // side quest is actually already complete, so cancel it
                sideQuest = null;
                Game.instance.gameData.player.quest.isOnSideQuest.Value = false;

                // if we already completed the main quest
                // start the quest for the next main quest
                if (mainQuest != null)
                {
                    if (mainQuest.isComplete)
                    {
                        var hasNextMainQuest = !string.IsNullOrEmpty(mainQuest.reward.next);
                        if (hasNextMainQuest)
                        {
                            mainQuest = GetQuest(mainQuest.reward.next);
                            // Nothing happens when a completed main quest has no next id, so
                            // mainQuest stays on the completed quest.
                            mainQuest.Start();
                        }
                    }

                    else
                    {
                        mainQuest.StartAt(mainQuest.index);
                    }
                }
            }

            else
            {
                sideQuest.StartAt(sideQuest.index);
            }
        }

        else
        {
            if (mainQuest != null)
            {
                // if we already completed the main quest
                // start the quest for the next main quest
                if (mainQuest.isComplete)
                {
                    var hasNextMainQuest = !string.IsNullOrEmpty(mainQuest.reward.next);
                    if (hasNextMainQuest)
                    {
                        mainQuest = GetQuest(mainQuest.reward.next);
                        mainQuest.Start();
                    }
                }

                else
                {
                    mainQuest.StartAt(mainQuest.index);
                }
            }
        }
    }

    /// <summary>
    /// Abandons the current side quest, if there is one.
    /// </summary>
    public void AbandonSideQuest()
    {
        // End is followed by Reset so the abandoned quest can be taken again from its first block.
        // The main quest is not resumed here. The save event is published even with no side quest
        // in progress.
        if (Game.instance.gameData.player.quest.isOnSideQuest.Value)
        {
            sideQuest.End();
            sideQuest.Reset();
            sideQuest = null;
            Game.instance.gameData.player.quest.isOnSideQuest.Value = false;
        }

        // notify save database
        Game.gameStream.Publish(new SaveEvent { type = SaveEvent.EventType.QUEST_ABANDONED });
    }

    /// <summary>
    /// Returns the number of completed main quests.
    /// </summary>
    /// <returns>
    /// The main quests completed count.
    /// </returns>
    public int GetMainQuestsCompletedCount()
    {
        int count = 0;

        foreach (var quest in quests)
        {
            // The culture-sensitive, case-sensitive "MainQuest" prefix decides the split. Main and
            // side counts together always equal all completed quests.
            if (quest.Key.StartsWith("MainQuest"))
            {
                if (quest.Value.isComplete)
                {
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Returns the number of completed side quests.
    /// </summary>
    /// <returns>
    /// The side quests completed count.
    /// </returns>
    public int GetSideQuestsCompletedCount()
    {
        int count = 0;

        foreach (var quest in quests)
        {
            if (!quest.Key.StartsWith("MainQuest"))
            {
                if (quest.Value.isComplete)
                {
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Moves every quest's index back to zero. The current main and side quest references are left
    /// as they are.
    /// </summary>
    public void Reset()
    {
        foreach (KeyValuePair<string,Quest> item in quests)
        {
            Quest quest = item.Value;

            // reset index back to zero
            quest.SetIndex(0, -1);
        }
    }


	/// <summary>
	/// Determines if is correct this instance.
	/// </summary>
	/// <returns><c>true</c> if is correct this instance; otherwise, <c>false</c>.</returns>
	public static bool IsCorrect() {

        return true;
    }

    /// <summary>
    /// Rebuilds completion state: every quest is first marked incomplete, and only the ids not
    /// excluded below are marked complete again and listed.
    /// </summary>
    public void CompleteForGOG()
    {
        Game.instance.gameData.player.meta.questsCompleted.Clear();

        foreach (var q in quests)
        {
            var quest = q.Value;

            // Done before the exclusions so that excluded quests end up incomplete rather than
            // keeping their old state.
            quest.SetIsComplete(false);

            if (quest.id == "TutorialQuest_001") { continue; }
            if (quest.id.StartsWith("magevscience")) { continue; };
            if (quest.id == "faded_king_one" || quest.id == "MainQuest_012") { continue; };
            if (quest.id.StartsWith("kitmas", StringComparison.Ordinal)) { continue; };
            // For example, "MainQuest_001_PC" is marked complete while "MainQuest_001" is not. Any
            // id with that prefix, such as "MainQuest_0010", is also excluded.
            if (quest.id.StartsWith("MainQuest_001", StringComparison.Ordinal) && !quest.id.EndsWith("_PC", StringComparison.Ordinal)) { continue; };

            quest.SetIsComplete(true);
            Game.instance.gameData.player.meta.questsCompleted.Add(quest.id);
        }
    }

    internal static int myHash = 0;
}
