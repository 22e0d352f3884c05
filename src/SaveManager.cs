/*
 * Keeps game progress on disk by copying live GameData into a SaveObject snapshot and writing that
 * snapshot out. Initialize subscribes to game-stream events, and each handler refreshes some
 * sections of currentSaveObject through the Update methods, which set IsDirty; Flush then writes
 * either the normal or the mew save file, plus player.dat. Loading runs the other way:
 * LoadSavedGame or Reset fill currentSaveObject, and UpdateGameState rebuilds GameData from it. A
 * separate PlayerSaveObject in player.dat holds unlock flags across saves and is merged with
 * fetched cloud data, while interval timers write JSON backup copies of the snapshot.
 */
using CatQuest;
using CatQuest.Data.Static;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using UniRx;
using UnityEngine;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public class SaveManager : MonoBehaviour
{
    /// <summary>
    /// Main-game save file. Flush writes it when gameData.mew.isMewGame is false, and HasSavedGame
    /// and CheckIfMewGameUnlocked read it.
    /// </summary>
    public static readonly string SAVE_FILE_NAME = "save.dat";
    /// <summary>
    /// Save file that Flush writes instead of SAVE_FILE_NAME while gameData.mew.isMewGame is true.
    /// </summary>
    public static readonly string MEW_SAVE_FILE_NAME = "mewsave.dat";
    /// <summary>
    /// Holds playerSaveObject. It is rewritten after every Flush that writes, on UnlockMewGame, and
    /// when cloud data is merged.
    /// </summary>
    public static readonly string PLAYER_SAVE_FILE_NAME = "player.dat";

    /// <summary>
    /// Becomes true after a file load succeeds or a Flush writes. Reset sets it back to false.
    /// </summary>
    public bool IsSavedGame { get; private set; }
    /// <summary>
    /// Each Update method sets this. Flush writes nothing while it is false and clears it after
    /// writing; Reset also clears it.
    /// </summary>
    public bool IsDirty { get; private set; }

    [SerializeField]
    private SaveObject currentSaveObject = new SaveObject();
    private CompositeDisposable uploadSub = new CompositeDisposable();
    /// <summary>
    /// Replaced wholesale by successful LoadPlayer callbacks. Its unlocks flags decide whether the
    /// MewGame mode is unlocked.
    /// </summary>
    public PlayerSaveObject playerSaveObject = new PlayerSaveObject();
    private SaveObject cloudSaveObject;
    private bool UploadToCloud;

    /// <summary>
    /// Wires every save trigger, starts the backup timers, and then loads player.dat and derives
    /// the MewGame unlock state from it.
    /// </summary>
    public void Initialize()
    {
        IsDirty = false;
        IsSavedGame = false;
        GameStream stream = Game.gameStream;
        GameData data = Game.instance.gameData;

        // This handler has no GameStarted filter, so the snapshot is refreshed even before the
        // game starts. Flush still returns early in that case, so nothing is written until
        // GameStarted is true.
        stream.EventsOfType<PlayerEvent>()
            .Where(e => e.type == PlayerEvent.EventType.SLEPT)
            .Subscribe(e =>
            {
                UpdateSave(currentSaveObject);
                Flush();
            });

        // A completed quest triggers a full refresh of all five sections, followed by a write.
        stream.EventsOfType<QuestEvent>()
            .Where(e => Game.instance.gameData.system.GameStarted)
            .Where(e => e.type == QuestEvent.EventType.QUEST_COMPLETE)
            .Subscribe(e =>
            {
                UpdateSave(currentSaveObject);
                Flush();
            });

        stream.EventsOfType<SaveEvent>()
            .Where(e => Game.instance.gameData.system.GameStarted)
            .Where(e => e.type == SaveEvent.EventType.QUEST_STARTED ||
                        e.type == SaveEvent.EventType.QUEST_ABANDONED)
            .Subscribe(e =>
            {
                UpdateSave(currentSaveObject);
                Flush();
            });

        // Only the skill and player sections are refreshed here. Flush still writes the whole
        // object, so the other sections go out with whatever values they held after their last
        // update.
        stream.EventsOfType<SkillEvent>()
            .Where(e => Game.instance.gameData.system.GameStarted)
            .Where(e => e.type == SkillEvent.EventType.OBTAINED || e.type == SkillEvent.EventType.UPGRADED)
            .Subscribe(e =>
            {
                UpdateSkillProgress(currentSaveObject);
                UpdatePlayerProgress(currentSaveObject);
                Flush();
            });

        // Equipment changes refresh the equipment and player sections only. The player section is
        // included so that gold and level are written together with the new gear.
        stream.EventsOfType<EquipmentEvent>()
            .Where(e => Game.instance.gameData.system.GameStarted)
            .Where(e => e.type == EquipmentEvent.EventType.Obtained || e.type == EquipmentEvent.EventType.Upgraded)
            .Subscribe(e =>
            {
                UpdateEquipmentProgress(currentSaveObject);
                UpdatePlayerProgress(currentSaveObject);
                Flush();
            });

        // These events touch only chests, monuments, caves and unlock flags, so only the meta
        // section is rebuilt.
        stream.EventsOfType<SaveEvent>()
            .Where(e => Game.instance.gameData.system.GameStarted)
            .Where(e => e.type == SaveEvent.EventType.CAVE_COMPLETED ||
                        e.type == SaveEvent.EventType.CHEST_COLLECTED ||
                        e.type == SaveEvent.EventType.MONUMENT_VISITED)
            .Subscribe(e =>
            {
                UpdateMetaProgress(currentSaveObject);
                Flush();
            });

        stream.EventsOfType<SaveEvent>()
            .Where(e => Game.instance.gameData.system.GameStarted)
            .Where(e => e.type == SaveEvent.EventType.LEVELED_UP)
            .Subscribe(v =>
            {
                UpdatePlayerProgress(currentSaveObject);
                Flush();
            });

        // FORCE has no GameStarted filter, but Flush itself still skips writing until the game has
        // started.
        stream.EventsOfType<SaveEvent>()
            .Where(e => e.type == SaveEvent.EventType.FORCE)
            .Subscribe(e =>
            {
                UpdateSave(currentSaveObject);

                // UpdateSave has just set checkpoint from lastCheckpoint. Overwriting it afterward
                // with the live position means a forced save resumes exactly where the player
                // stands; done in the other order, UpdateSave would discard the position.
                if (e.forceIncludeCheckpoint)
                {
                    currentSaveObject.checkpoint = Game.instance.gameData.player.worldmap.position.Value;
                }

                Flush();
            });

        // A quest item reward changes both the inventory of equipment and the quest state, so both
        // sections are refreshed before writing.
        stream.EventsOfType<SaveEvent>()
            .Where(e => e.type == SaveEvent.EventType.QUEST_ITEM_REWARDED)
            .Subscribe(e =>
            {
                UpdateEquipmentProgress(currentSaveObject);
                UpdateQuestProgress(currentSaveObject);
                Flush();
            });

        Game.gameStream.EventsOfType<PlayerEvent>()
            .Where(e => e.type == PlayerEvent.EventType.DIED)
            .Subscribe(e =>
            {
                UpdateEquipmentProgress(currentSaveObject);
                UpdatePlayerProgress(currentSaveObject);
                Flush();
            });

        Game.gameStream.EventsOfType<SaveEvent>()
            .Where(e => e.type == SaveEvent.EventType.FORCE_PLAYER_PROGRESS)
            .Subscribe(e =>
            {
                UpdateEquipmentProgress(currentSaveObject);
                UpdatePlayerProgress(currentSaveObject);
                Flush();
            });

        // Refreshes the snapshot and marks it dirty without writing. A later Flush from another
        // event, or the next autosave, picks up these values.
        Game.gameStream.EventsOfType<SaveEvent>()
            .Where(e => e.type == SaveEvent.EventType.UPDATE_SAVE)
            .Subscribe(e =>
            {
                UpdateSave(currentSaveObject);
            });

        // Three independent timers write backups 1, 3 and 5 minutes apart into separate files, so
        // older copies survive a bad recent one. The time-scale-ignoring scheduler keeps them
        // running when Time.timeScale is zero. They write currentSaveObject as it stands, without
        // refreshing it first.
        Observable.Interval(TimeSpan.FromMinutes(1), Scheduler.MainThreadIgnoreTimeScale)
            .Where(_ => Game.instance.gameData.system.GameStarted)
            .Subscribe(_ => Autosave("autosave1.dat.bak"));

        Observable.Interval(TimeSpan.FromMinutes(3), Scheduler.MainThreadIgnoreTimeScale)
            .Where(_ => Game.instance.gameData.system.GameStarted)
            .Subscribe(_ => Autosave("autosave3.dat.bak"));

        Observable.Interval(TimeSpan.FromMinutes(5), Scheduler.MainThreadIgnoreTimeScale)
            .Where(_ => Game.instance.gameData.system.GameStarted)
            .Subscribe(_ => Autosave("autosave5.dat.bak"));

        // On success the loaded object replaces the default one, and an already-set MewGame bit
        // marks the unlock as not being the first. When the file is missing, the default object is
        // written to create it; other error types leave the in-memory default in place.
        SaveUtil.LoadPlayer(PLAYER_SAVE_FILE_NAME,
            (PlayerSaveObject pso) =>
            {
                playerSaveObject = pso;

                if ((playerSaveObject.unlocks & PlayerSaveObject.Unlocks.MewGame) == PlayerSaveObject.Unlocks.MewGame)
                {
                    Game.instance.gameData.mew.isFirstUnlocked = false;
                }
            },
            (SaveUtil.LoadError err) =>
            {
                switch (err.type)
                {
                    case SaveUtil.LoadError.ErrorType.NoFileFoundError:
                        SaveUtil.SavePlayer(PLAYER_SAVE_FILE_NAME, playerSaveObject);
                        break;
                }
            });

        CheckIfMewGameUnlocked();
        // UnlockMewGame inside the check above also sets isUnlocked. This line mirrors the bit as
        // it stands afterward, so it can also set the flag to false when the bit is absent.
        Game.instance.gameData.mew.isUnlocked.Value = (playerSaveObject.unlocks & PlayerSaveObject.Unlocks.MewGame) == PlayerSaveObject.Unlocks.MewGame;

        // Downloaded cloud data can add the MewGame bit, so the unlock check runs again.
        Game.gameStream.EventsOfType<SaveEvent>()
            .Where(e => e.type == SaveEvent.EventType.CLOUD_DOWNLOADED)
            .Subscribe(e =>
            {
                CheckIfMewGameUnlocked();
            });
    }

    /// <summary>
    /// Pushes the in-memory snapshot into GameData without reading any file.
    /// </summary>
    public void ReloadSave()
    {
        UpdateGameState(currentSaveObject);
    }

    /// <summary>
    /// On success the loaded object becomes currentSaveObject and GameData is rebuilt from it.
    /// UpdateGameState restores only isMewGame and modifiers, so lives and play time are copied
    /// here. With NineLives enabled and livesLeft at 0 or below, for example 0, Reset overwrites
    /// that same object with defaults; the file on disk is unchanged until a later Flush.
    /// </summary>
    public void LoadSavedGame(string filename)
    {
        SaveUtil.Load(filename, so =>
        {
            IsSavedGame = true;

            currentSaveObject = so;
            ReloadSave();

            if (so.mew.isMewGame)
            {
                Game.instance.gameData.mew.livesLeft.Value = so.mew.livesLeft;
                Game.instance.gameData.mew.timePlayed.Value = so.mew.timePlayed;

                if (MewGameManager.Instance.IsModifierEnabled((MewGameModifiers)so.mew.modifiers, MewGameModifiers.NineLives))
                {
                    if (so.mew.livesLeft <= 0) //if you died
                    {
                        Reset(); //start new game
                    }
                }
            }
        }, (SaveUtil.LoadError err) =>
        {
            // Every error type, including any not listed here, ends in Reset, so the game always
            // falls back to a fresh default state.
            switch (err.type) {
                case SaveUtil.LoadError.ErrorType.InvalidFileError:
                    Debug.LogError("Invalid save file.");
                    break;

                case SaveUtil.LoadError.ErrorType.NoFileFoundError:
                    Debug.LogError("Save File not found");
                    break;

                case SaveUtil.LoadError.ErrorType.ValidationError:
                    Debug.LogError("Save File Validation Error - save file may have been tampered with");
                    break;
            }
            Reset();
        });
    }

    /// <summary>
    /// Only checks that the file exists; it does not validate the contents.
    /// </summary>
    public bool HasSavedGame()
    {
        return SaveUtil.HasSaveFile(SAVE_FILE_NAME);
    }
    public bool HasSavedMewGame()
    {
        return SaveUtil.HasSaveFile(MEW_SAVE_FILE_NAME);
    }

    /// <summary>
    /// Full refresh of every section. It is used wherever the whole snapshot must match GameData.
    /// </summary>
    private void UpdateSave(SaveObject so)
    {
        UpdatePlayerProgress(so);
        UpdateSkillProgress(so);
        UpdateEquipmentProgress(so);
        UpdateQuestProgress(so);
        UpdateMetaProgress(so);
        IsDirty = true;
    }

    /// <summary>
    /// The checkpoint is taken from lastCheckpoint, not the live position. The mew section is
    /// rebuilt from data.mew each time, so values written straight into so.mew last only until the
    /// next call.
    /// </summary>
    private void UpdatePlayerProgress(SaveObject so)
    {
        GameData data = Game.instance.gameData;
        so.level = data.player.progression.level.Value;
        so.xp = data.player.progression.xp.Value;
        so.health = data.player.combat.currentHealth.Value;
        so.mana = data.player.combat.currentMana.Value;
        so.defence = data.player.combat.currentDefence.Value;
        so.gold = data.player.currency.gold.Value;
        so.checkpoint = data.player.worldmap.lastCheckpoint.Value;

        so.mew = new MewSaveObject
        {
            isMewGame = data.mew.isMewGame,
            modifiers = (int)data.mew.modifiers,
            timePlayed = data.mew.timePlayed.Value,
            livesLeft = data.mew.livesLeft.Value,
        };

        IsDirty = true;
    }

    private void UpdateSkillProgress(SaveObject so)
    {
        GameData data = Game.instance.gameData;
        // Each obtained skill is stored as its id and level, which UpdateGameState feeds back to
        // skillManager.GetSkill.
        so.skillsObtained = data.player.skills.obtained.Select(skill => new SkillSaveObject()
        {
            id = skill.data.id,
            level = skill.level,
        }).ToArray();

        // Empty slots are kept as null ids at their index, so slot positions survive a round trip.
        // UpdateGameState skips null or empty ids.
        so.skillsEquipped = data.player.skills.equipped.Select(skill => skill != null ? skill.data.id : null).ToArray();
        IsDirty = true;
    }

    private void UpdateEquipmentProgress(SaveObject so)
    {
        GameData data = Game.instance.gameData;
        // Only id and level are stored per item; UpdateGameState rebuilds each Equipment from
        // these two values.
        so.equipmentObtained = data.player.equipment.obtained.Values.Select(eq =>
        {
            return new EquipmentSaveObject()
            {
                id = eq.id,
                level = eq.level.Value,
            };
        }).ToArray();
        // Copies into a new array indexed by part type, so later changes to the live equipped list
        // do not alter the snapshot. A value of -1 marks an empty slot.
        so.equipmentEquipped = data.player.equipment.equipped.Select(i => i).ToArray();

        IsDirty = true;
    }

    /// <summary>
    /// Completed quests are stored by id only. When a current quest is absent, its id is written as
    /// null and both indices as -1, which UpdateGameState reads as no active quest.
    /// </summary>
    private void UpdateQuestProgress(SaveObject so)
    {
        GameData data = Game.instance.gameData;

        // completed quests
        so.questsCompleted = data.world.quests.Values.Where(quest => quest.isComplete).Select(
            quest =>
            {
                return new QuestSaveObject()
                {
                    id = quest.id,
                };
            }).ToArray();

        // quest progress
        so.mainQuestId = data.player.quest.currentMainQuest != null ? data.player.quest.currentMainQuest.id : null;
        so.mainQuestIndex = data.player.quest.currentMainQuest != null ? data.player.quest.currentMainQuest.index : -1;
        so.mainQuestSubIndex = data.player.quest.currentMainQuest != null ? data.player.quest.currentMainQuest.subIndex : -1;

        so.sideQuestId = data.player.quest.currentSideQuest != null ? data.player.quest.currentSideQuest.id : null;
        so.sideQuestIndex = data.player.quest.currentSideQuest != null ? data.player.quest.currentSideQuest.index : -1;
        so.sideQuestSubIndex = data.player.quest.currentSideQuest != null ? data.player.quest.currentSideQuest.subIndex : -1;

        IsDirty = true;
    }

    /// <summary>
    /// DateTime stamps are converted with SaveUtil.GetTimestamp, and UpdateGameState turns them
    /// back with SaveUtil.GetDateTime. The unlocks enum is stored as its int value.
    /// </summary>
    private void UpdateMetaProgress(SaveObject so)
    {
        GameData data = Game.instance.gameData;

        // chests collected
        so.chestsCollected = data.player.meta.chestsCollected.Select(
            chest =>
            {
                return new ChestSaveObject()
                {
                    id = chest.id,
                    timestamp = SaveUtil.GetTimestamp(chest.timestamp),
                };
            }).ToArray();

        // meta unlocks
        so.unlocks = (int)data.player.meta.unlocks.Value;

        // monuments visited
        so.monumentsVisited = data.player.meta.monumentsVisited.Select(
            datum =>
            {
                return new MetaSaveObject()
                {
                    id = datum.id,
                    timestamp = SaveUtil.GetTimestamp(datum.timestamp),
                };
            }).ToArray();

        // caves completed
        so.cavesCompleted = data.player.meta.cavesCompleted.Select(
            datum =>
            {
                return new MetaSaveObject()
                {
                    id = datum.id,
                    timestamp = SaveUtil.GetTimestamp(datum.timestamp),
                };
            }).ToArray();

        IsDirty = true;
    }

    /// <summary>
    /// Rebuilds GameData from a snapshot by clearing each area first and then refilling it, so
    /// nothing from the previous session leaks through. Position and lastCheckpoint both come from
    /// the saved checkpoint. The saved health, mana and defence are not restored; the current
    /// values are reset to their maxima at the end.
    /// </summary>
    private void UpdateGameState(SaveObject so)
    {
        GameData data = Game.instance.gameData;

        data.player.worldmap.lastCheckpoint.Value = so.checkpoint;
        data.player.worldmap.position.Value = so.checkpoint;
        data.player.progression.lastLevel = so.level;
        data.player.progression.level.Value = so.level;
        data.player.progression.xp.Value = so.xp;

        data.player.currency.gold.Value = so.gold;

        // clear out inventory
        data.player.inventory.items.Clear();

        // clear out equipment
        for (int i = 0; i < (int)EquipData.PartType.Max; i++)
        {
            Game.instance.equipmentManager.UnEquip((EquipData.PartType)i);
        }
        data.player.equipment.obtained.Clear();

        // set obtained
        foreach (var equipmentSaveObject in so.equipmentObtained)
        {
            var equipment = new Equipment(equipmentSaveObject.id, equipmentSaveObject.level);
            data.player.equipment.obtained.Add(equipmentSaveObject.id, equipment);
        }

        // set equipped
        for (var i = 0; i < so.equipmentEquipped.Length; i++)
        {
            var id = so.equipmentEquipped[i];
            if (id != -1)
            {
                Game.instance.equipmentManager.Equip(id, (EquipData.PartType)i);
            }
        }

        // clear out skills
        Game.instance.skillManager.ResetSkills();
        data.player.skills.obtained.Clear();
        for (var i = 0; i < 4; i++)
        {
            data.player.skills.equipped[i] = null;
        }

        // set obtained
        for (var i = 0; i < so.skillsObtained.Length; i++)
        {
            var skillSaveObject = so.skillsObtained[i];
            var skill = Game.instance.skillManager.GetSkill(skillSaveObject.id);
            skill.level = skillSaveObject.level;
            data.player.skills.obtained.Add(skill);
        }

        // set equipped
        for (var i = 0; i < so.skillsEquipped.Length; i++)
        {
            var skillId = so.skillsEquipped[i];
            if (!string.IsNullOrEmpty(skillId))
            {
                var skill = Game.instance.skillManager.GetSkill(skillId);
                Game.instance.skillManager.Equip(skill, i);
            }
        }

        // chests collected
        data.player.meta.chestsCollected.Clear();
        foreach (var chestSaveObject in so.chestsCollected)
        {
            data.player.meta.chestsCollected.Add(new CollectionData()
            {
                id = chestSaveObject.id,
                timestamp = SaveUtil.GetDateTime(chestSaveObject.timestamp),
            });
        }

        // quests completed
        data.player.meta.questsCompleted.Clear();
        // Quest state is reset before completion is reapplied. Saved ids with no match in
        // world.quests are skipped silently.
        Game.instance.questManager.Reset();
        Game.instance.gameData.player.quest.isOnSideQuest.Value = false;
        foreach (var questSaveObject in so.questsCompleted)
        {
            Quest quest;
            if (data.world.quests.TryGetValue(questSaveObject.id, out quest))
            {
                quest.SetIsComplete(true);
                data.player.meta.questsCompleted.Add(quest.id);
            }
        }

        // quest progress
        if (!string.IsNullOrEmpty(so.sideQuestId))
        {
            Quest sideQuest = Game.instance.questManager.GetQuest(so.sideQuestId);
            sideQuest.SetIndex(so.sideQuestIndex, so.sideQuestSubIndex);
            data.player.quest.currentSideQuest = sideQuest;
            data.player.quest.isOnSideQuest.Value = true;
        }
        else
        {
            data.player.quest.currentSideQuest = null;
            data.player.quest.isOnSideQuest.Value = false;
        }

        // The main quest is restored the same way. The default save always names a starting main
        // quest, so a fresh game has one.
        if (!string.IsNullOrEmpty(so.mainQuestId))
        {
            Quest mainQuest = Game.instance.questManager.GetQuest(so.mainQuestId);
            mainQuest.SetIndex(so.mainQuestIndex, so.mainQuestSubIndex);
            data.player.quest.currentMainQuest = mainQuest;
        }
        else
        {
            data.player.quest.currentMainQuest = null;
        }

        // meta unlocks
        data.player.meta.unlocks.Value = Unlockables.None;
        data.player.meta.unlocks.Value = (Unlockables)so.unlocks;

        // caves completed
        data.player.meta.cavesCompleted.Clear();
        foreach (var caveSaveObject in so.cavesCompleted)
        {
            data.player.meta.cavesCompleted.Add(new CollectionData()
            {
                id = caveSaveObject.id,
                timestamp = SaveUtil.GetDateTime(caveSaveObject.timestamp),
            });
        }

        // monuments visited
        data.player.meta.monumentsVisited.Clear();
        foreach (var monumentSaveObject in so.monumentsVisited)
        {
            data.player.meta.monumentsVisited.Add(new CollectionData()
            {
                id = monumentSaveObject.id,
                timestamp = SaveUtil.GetDateTime(monumentSaveObject.timestamp),
            });
        }

        // Runs when the unlock flags just restored do not include Skills. Saved skills are
        // unequipped and their slots blanked in so, and each obtained skill is refunded. The save
        // object itself is changed here, so the next Flush persists the refund.
        if (!Game.instance.IsUnlocked(Unlockables.Skills))
        {
            for (var i = 0; i < so.skillsEquipped.Length; i++)
            {
                // unequip current skill
                var skillId = so.skillsEquipped[i];
                if (!string.IsNullOrEmpty(skillId))
                {
                    var skill = Game.instance.skillManager.GetSkill(skillId);
                    Game.instance.skillManager.Unequip(skill);
                    so.skillsEquipped[i] = string.Empty;
                }
            }

            if (so.skillsObtained.Length > 0)
            {
                for (int i = 0; i < so.skillsObtained.Length; i++)
                {
                    var skillSaveObject = so.skillsObtained[i];
                    var skill = Game.instance.skillManager.GetSkill(skillSaveObject.id);
                    skill.level = skillSaveObject.level;
                    var cost = 0;

                    // Sums the upgrade cost at each lower level. A skill at level 2 refunds the
                    // cost at level 1 plus the cost at level 0 and ends at level 0.
                    while (skill.level > 0)
                    {
                        skill.level--;
                        cost += Game.instance.skillManager.GetSkillUpgradeCost(skill);
                    }

                    data.player.currency.gold.Value += cost;
                    data.player.skills.obtained.Remove(skill);
                }

                // The obtained list is emptied and gold in the snapshot updated, so the snapshot
                // agrees with the refunded GameData.
                so.skillsObtained = new SkillSaveObject[0];
                so.gold = data.player.currency.gold.Value;
            }
        }

        // Current stats are set to the full values of hp, maxMana and defence rather than to the
        // saved ones.
        data.player.combat.currentHealth.Value = data.player.combat.hp.Value;
        data.player.combat.currentMana.Value = data.player.combat.maxMana.Value;
        data.player.combat.currentDefence.Value = data.player.combat.defence.Value;

        // Only the mode flag and modifiers are restored here. LoadSavedGame sets lives and play
        // time separately.
        data.mew.isMewGame = so.mew.isMewGame;
        data.mew.modifiers = (MewGameModifiers)so.mew.modifiers;
    }

    /// <summary>
    /// Replaces the snapshot's contents with starting defaults and rebuilds GameData from them. No
    /// file is touched, and the state counts as clean and unsaved.
    /// </summary>
    public void Reset()
    {
        ResetSaveObject(currentSaveObject);
        ReloadSave();

        IsDirty = false;
        IsSavedGame = false;
    }

    /// <summary>
    /// Starting values come partly from static GameValues. There are three empty equipment slots at
    /// -1 and four null skill slots, and the starting main quest is at index 0 with subIndex -1.
    /// </summary>
    private void ResetSaveObject(SaveObject saveObject)
    {
        GameData data = Game.instance.gameData;
        GameValues values = Game.instance.staticGameData.values;

        saveObject.level = 1;
        saveObject.xp = 0;
        saveObject.health = values.playerStats.baseHealth;
        saveObject.mana = values.playerStats.baseMana;
        saveObject.defence = 0;
        saveObject.gold = values.playerStats.startingGold;
        saveObject.checkpoint = new Vector3(0, 0);
        saveObject.equipmentObtained = new EquipmentSaveObject[0];
        saveObject.equipmentEquipped = new[] { -1, -1, -1 };
        saveObject.skillsObtained = new SkillSaveObject[0];
        saveObject.skillsEquipped = new string[4];
        saveObject.chestsCollected = new ChestSaveObject[0];
        saveObject.questsCompleted = new QuestSaveObject[0];
        saveObject.mainQuestId = "MainQuest_001_PC";
        saveObject.mainQuestIndex = 0;
        saveObject.mainQuestSubIndex = -1;
        saveObject.sideQuestId = null;
        saveObject.sideQuestIndex = -1;
        saveObject.sideQuestSubIndex = -1;
        saveObject.unlocks = 0;
        saveObject.monumentsVisited = new MetaSaveObject[0];
        saveObject.cavesCompleted = new MetaSaveObject[0];
        saveObject.mew = new MewSaveObject();
    }

    private void OnGameSaved(bool success)
    {
    }

    public void UploadSavedGame()
    {
    }
    /// <summary>
    /// Writes pretty-printed JSON to a .tmp file first, then replaces the target. File.Delete does
    /// not throw when the file is missing, and File.Move fails if the destination exists, so the
    /// delete must come before the move. A null snapshot writes nothing.
    /// </summary>
    public void Autosave(string filename)
    {
        if (currentSaveObject != null)
        {
            var path = SaveUtil.GetPersistentDataPath();
            var tempFilePath = Path.Combine(path, $"{filename}.tmp");
            var filePath = Path.Combine(path, filename);

            var json = JsonUtility.ToJson(currentSaveObject, true);
            File.WriteAllText(tempFilePath, json, Encoding.UTF8);
            File.Delete(filePath);
            File.Move(tempFilePath, filePath);
        }
    }

    /// <summary>
    /// Returns the live reference, so any changes a caller makes alter what the next Flush writes.
    /// </summary>
    public SaveObject GetCurrentSaveObject()
    {
        return this.currentSaveObject;
    }

    /// <summary>
    /// Switches the snapshot to the mew starting quest and points GameData at that quest. data.mew
    /// is not changed here, and UpdatePlayerProgress rebuilds so.mew from data.mew, so these mew
    /// fields are replaced on the next player update.
    /// </summary>
    public void InitMewGame(MewGameModifiers modifiers)
    {
        currentSaveObject.mainQuestId = "MainQuest_001_Mew";
        currentSaveObject.mew.isMewGame = true;
        currentSaveObject.mew.modifiers = (int)modifiers;

        Game.instance.gameData.player.quest.currentMainQuest = Game.instance.questManager.GetQuest(currentSaveObject.mainQuestId);
    }

    /// <summary>
    /// Does nothing until GameStarted is true or while the snapshot is clean. The target file
    /// follows data.mew.isMewGame. lastSave records which file was written, and player.dat is
    /// rewritten with it.
    /// </summary>
    private void Flush()
    {
        if (!Game.instance.gameData.system.GameStarted)
        {
            return;
        }

        if (IsDirty)
        {
            if (Game.instance.gameData.mew.isMewGame)
            {
                SaveUtil.Save(MEW_SAVE_FILE_NAME, currentSaveObject);
                playerSaveObject.lastSave = MEW_SAVE_FILE_NAME;
                SaveUtil.SavePlayer(PLAYER_SAVE_FILE_NAME, playerSaveObject);
            }
            else
            {
                SaveUtil.Save(SAVE_FILE_NAME, currentSaveObject);
                playerSaveObject.lastSave = SAVE_FILE_NAME;
                SaveUtil.SavePlayer(PLAYER_SAVE_FILE_NAME, playerSaveObject);
            }

            IsDirty = false;
            IsSavedGame = true;
        }
    }

    /// <summary>
    /// Reacts only to player.dat. When no cloud copy exists, the local file is reloaded and
    /// rewritten. When parsing fails, the exception is logged and nothing changes.
    /// </summary>
    private void SaveManager_OnSavedGameFetched(bool success, string filename, string jsonData)
    {
        if (string.CompareOrdinal(filename, PLAYER_SAVE_FILE_NAME) == 0)
        {
            if (!success)
            {
                Debug.Log("no player.dat cloud saved file found");

                SaveUtil.LoadPlayer(PLAYER_SAVE_FILE_NAME,
                    (PlayerSaveObject so) =>
                    {
                        playerSaveObject = so;

                        if ((playerSaveObject.unlocks & PlayerSaveObject.Unlocks.MewGame) == PlayerSaveObject.Unlocks.MewGame)
                        {
                            Game.instance.gameData.mew.isFirstUnlocked = false;
                        }

                        SaveUtil.SavePlayer(PLAYER_SAVE_FILE_NAME, playerSaveObject);
                    },
                    (SaveUtil.LoadError err) => { });
            }
            else
            {
                PlayerSaveObject cloudSO = null;

                try
                {
                    cloudSO = JsonUtility.FromJson<PlayerSaveObject>(jsonData);
                }
                catch (Exception e)
                {
                    cloudSO = null;
                    Debug.LogError(e);
                }

                if (cloudSO != null)
                {
                    SaveUtil.LoadPlayer(PLAYER_SAVE_FILE_NAME,
                        (PlayerSaveObject so) =>
                        {
                            // Unlock flags are merged with bitwise OR, so any unlock from either
                            // side is kept. For example, MewGame in the cloud copy and none
                            // locally gives MewGame. lastSave keeps the local value, and the merge
                            // is written into the existing playerSaveObject.
                            playerSaveObject.unlocks = cloudSO.unlocks | so.unlocks;
                            playerSaveObject.lastSave = so.lastSave;

                            if ((playerSaveObject.unlocks & PlayerSaveObject.Unlocks.MewGame) == PlayerSaveObject.Unlocks.MewGame)
                            {
                                Game.instance.gameData.mew.isFirstUnlocked = false;
                            }

                            SaveUtil.SavePlayer(PLAYER_SAVE_FILE_NAME, playerSaveObject);
                        },
                        (SaveUtil.LoadError err) =>
                        {
                            // Without a local player.dat, the cloud object is adopted whole and
                            // written to disk.
                            switch (err.type)
                            {
                                case SaveUtil.LoadError.ErrorType.NoFileFoundError:
                                    playerSaveObject = cloudSO;

                                    if ((playerSaveObject.unlocks & PlayerSaveObject.Unlocks.MewGame) == PlayerSaveObject.Unlocks.MewGame)
                                    {
                                        Game.instance.gameData.mew.isFirstUnlocked = false;
                                    }

                                    SaveUtil.SavePlayer(PLAYER_SAVE_FILE_NAME, cloudSO);
                                    break;
                            }
                        });

                    // This event makes the Initialize subscription rerun CheckIfMewGameUnlocked
                    // against the merged flags.
                    Game.gameStream.Publish(new SaveEvent { type = SaveEvent.EventType.CLOUD_DOWNLOADED });
                }
            }
        }
    }

    /// <summary>
    /// Sets the bit, updates the live flag and writes player.dat immediately, without waiting for a
    /// Flush.
    /// </summary>
    public void UnlockMewGame()
    {
        playerSaveObject.unlocks |= PlayerSaveObject.Unlocks.MewGame;
        Game.instance.gameData.mew.isUnlocked.Value = true;
        SaveUtil.SavePlayer(PLAYER_SAVE_FILE_NAME, playerSaveObject);
    }

    /// <summary>
    /// Unlocks the mode when the normal save's main quest id starts with MainQuest_012 at index 19,
    /// or when player.dat already holds the bit. isFirstUnlocked is cleared only when the bit was
    /// already set before this check.
    /// </summary>
    private void CheckIfMewGameUnlocked()
    {
        SaveUtil.Load(SAVE_FILE_NAME,
            (SaveObject so) =>
            {
                 if (StringUtils.StartsWith(so.mainQuestId, "MainQuest_012") && so.mainQuestIndex == 19)
                 {
                     if ((playerSaveObject.unlocks & PlayerSaveObject.Unlocks.MewGame) == PlayerSaveObject.Unlocks.MewGame)
                     {
                         Game.instance.gameData.mew.isFirstUnlocked = false;
                     }

                     UnlockMewGame();
                 }
             },
            null);

        SaveUtil.LoadPlayer(PLAYER_SAVE_FILE_NAME,
            (PlayerSaveObject pso) =>
            {
                if ((pso.unlocks & PlayerSaveObject.Unlocks.MewGame) == PlayerSaveObject.Unlocks.MewGame)
                {
                    UnlockMewGame();
                }
            },
            null);
    }
}
