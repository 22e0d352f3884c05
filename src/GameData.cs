/*
 * Serializable containers for the whole game state, rooted at GameData with player, world, AI,
 * system and Mew game sections. Most fields are UniRx reactive properties or collections, so other
 * code can subscribe to changes instead of polling, while plain fields are read and written
 * directly. CombatData feeds the Formula methods, and CollectionData.Contains looks up visited or
 * completed entries by id.
 */
using UnityEngine;
using UniRx;
using System.Collections.Generic;
using System;

[Serializable]
public class GameData
{
    public PlayerData player;
    public WorldData world;
    public AIData ai;
    public SystemData system;
    public MewGameData mew;
}

[Serializable]
public class MewGameData {
    public bool isMewGame;
    /// <summary>
    /// Starts true, unlike the other flags here.
    /// </summary>
    public bool isFirstUnlocked = true;
    public BoolReactiveProperty isUnlocked = new BoolReactiveProperty();
    public MewGameModifiers modifiers;

    public FloatReactiveProperty timePlayed = new FloatReactiveProperty();
    public IntReactiveProperty livesLeft = new IntReactiveProperty();
    public BoolReactiveProperty isComplete = new BoolReactiveProperty();
}

[Serializable]
public class ProgressionData
{
    /// <summary>
    /// Reactive fields with no initializer here, like these, are null unless assigned or filled by
    /// serialization.
    /// </summary>
    public IntReactiveProperty level;
    public IntReactiveProperty xp;
    public int lastLevel;
}

[Serializable]
public class CurrencyData
{
    public IntReactiveProperty gold;
    public IntReactiveProperty gem;
}

[Serializable]
public class CombatData
{
    public IntReactiveProperty currentHealth;
    public IntReactiveProperty currentDefence;
    /// <summary>
    /// baseAttackSpeed plus increasedAttackSpeed, both as percentages, divided by baseAttackTime,
    /// give attacks per second in Formula.GetAttackSpeed.
    /// </summary>
    public FloatReactiveProperty baseAttackSpeed;
    public FloatReactiveProperty baseAttackTime;
    public IntReactiveProperty currentMana;
    public IntReactiveProperty maxMana;
    public FloatReactiveProperty defenceRegenTime;
    public FloatReactiveProperty defenceRegenDelay;
    public BoolReactiveProperty isInCombat;

    /// <summary>
    /// These IntStat objects sit alongside the current values above, which are separate reactive
    /// ints.
    /// </summary>
    public IntStat defence = new IntStat(0, 0, int.MaxValue);
    public IntStat hp = new IntStat(0, 1, int.MaxValue);
    public IntStat attack = new IntStat(0, 1, int.MaxValue);
    public IntStat magic = new IntStat(0, 1, int.MaxValue);

    /// <summary>
    /// Resistances feed Formula.GetDamageResist as (100 - value) / 100.
    /// </summary>
    public IntStat physicalResistance = new IntStat(0, -100, 100);
    public IntStat magicalResistance = new IntStat(0, -100, 100);

    /// <summary>
    /// Buffs feed Formula.GetDamageBuff as (value + 100) / 100.
    /// </summary>
    public IntStat physicalBuff = new IntStat(0, -100, 1000);
    public IntStat magicalBuff = new IntStat(0, -100, 1000);
    public IntStat increasedAttackSpeed = new IntStat(0, -100, 600);
}

[Serializable]
public class InventoryItemData
{       
    public enum Category
    {
        Equipment,
        Collectible,
        Skill,
        Max,
    }

    /// <summary>
    /// These readonly fields are set only by the constructor, and id is null when not given.
    /// </summary>
    public readonly Category category;
    public readonly int typeId;
    public readonly string id;
    public IntReactiveProperty amount;
    
    public InventoryItemData(Category category, int typeId, int amount, string id = null)
    {
        this.category = category;
        this.typeId = typeId;
        this.id = id;
        // The amount is wrapped so inventory views can react to count changes without the item
        // being replaced.
        this.amount = new IntReactiveProperty(amount);
    }
}

[Serializable]
public class InventoryData
{
    public ReactiveCollection<InventoryItemData> items = new ReactiveCollection<InventoryItemData>(new List<InventoryItemData>());
}

[Serializable]
public class PlayerWorldMapData
{
    public Vector3ReactiveProperty lastCheckpoint;
    public Vector3ReactiveProperty lastPosition;
    public Vector3ReactiveProperty position;
    public Vector3ReactiveProperty facing;
    public FloatReactiveProperty acceleration;
    public FloatReactiveProperty deceleration;
    [HideInInspector]
    public IntReactiveProperty pathIndex;

    /// <summary>
    /// Formula.GetMoveSpeedMultiplier divides a FloatStat's Value by its baseValue, returning 1
    /// when the base is zero.
    /// </summary>
    public FloatStat maxMoveSpeed = new FloatStat(2.1f, float.MinValue, float.MaxValue);
    public FloatStat currentMoveSpeed = new FloatStat(0, float.MinValue, float.MaxValue);

    public FloatStat size = new FloatStat(0.25f, float.MinValue, float.MaxValue);

    public ReactiveCollection<Vector3> path = new ReactiveCollection<Vector3>(new List<Vector3>());
    public BoolReactiveProperty isMoving;
    public BoolReactiveProperty isTakingOff;
    public BoolReactiveProperty isLanding;
    public BoolReactiveProperty isFlying;
}

[Serializable]
public class SkillData
{
    public IntReactiveProperty maxEquippable;
    public ReactiveCollection<Skill> obtained = new ReactiveCollection<Skill>(new List<Skill>());
    /// <summary>
    /// Seeded with a four-element array, so it starts holding four null slots rather than being
    /// empty.
    /// </summary>
    public ReactiveCollection<Skill> equipped = new ReactiveCollection<Skill>(new Skill[4]);
}

[Serializable]
public class QuestData {
    public Quest currentMainQuest;
    public Quest currentSideQuest;
    [HideInInspector]
    public BoolReactiveProperty isOnSideQuest;
}

[Serializable]
public class PlayerData
{
    public ProgressionData progression;
    public CurrencyData currency;
    public CombatData combat;
    public InventoryData inventory;
    public PlayerWorldMapData worldmap;
    public SkillData skills;
    public QuestData quest;
    public EquipmentData equipment;
    public MetaData meta;
    public StatisticalData stats;
}

[Serializable]
public class StatisticalData {
    public IntReactiveProperty mainQuestsCompleted;
    public IntReactiveProperty sideQuestsCompleted;
    public IntReactiveProperty dungeonsCleared;
}

[Serializable]
public class MetaData {
    public ReactiveProperty<Unlockables> unlocks = new ReactiveProperty<Unlockables>(Unlockables.None);
    [HideInInspector]
    public List<CollectionData> chestsCollected = new List<CollectionData>();
    public ReactiveCollection<CollectionData> monumentsVisited = new ReactiveCollection<CollectionData>();
    public ReactiveCollection<CollectionData> cavesCompleted = new ReactiveCollection<CollectionData>();
    public ReactiveCollection<string> questsCompleted = new ReactiveCollection<string>();
}

[Serializable]
public class EnemyWorldMapData
{
    public Vector3ReactiveProperty lastPosition;
    public Vector3ReactiveProperty position;
    public Vector3ReactiveProperty facing;
    public FloatStat moveSpeed;
    public BoolReactiveProperty isMoving;
}

[Serializable]
public class EnemyBioData
{
    public int level;
}

[Serializable]
public class EnemyDropData {
    public IntReactiveProperty gold;
    public IntReactiveProperty xp;
}

[Serializable]
public class EnemyData
{
    public EnemyBioData bio;
    /// <summary>
    /// Enemies reuse CombatData, so the same Formula methods apply to them.
    /// </summary>
    public CombatData combat;
    public EnemyWorldMapData worldmap;
    public EnemyAIData ai;
}

[Serializable]
public class StaticGameData
{
    public GameValues values;
}

[Serializable]
public class WorldData
{
    public WorldGrid grid = new WorldGrid(20, 15, 100.0f, 125.0f);
    public List<Enemy> enemies = new List<Enemy>();
    public Dictionary<string, ChestTrigger> chestTriggers = new Dictionary<string, ChestTrigger>();
    public Dictionary<string, Skill> skills = new Dictionary<string, Skill>();

    public string currentWorldId;
    /// <summary>
    /// Left null, unlike the other dictionaries here, so it must be assigned before any lookup.
    /// </summary>
    public Dictionary<string, Quest> quests;
}

[Serializable]
public class AIData
{
    public Dictionary<string, IBTNode> behaviours = new Dictionary<string, IBTNode>();
}

[Serializable]
public class SystemData
{
    public BoolReactiveProperty IsPaused;
    public BoolReactiveProperty IsAnimationPaused;
    public bool IsMinimapOpened;
    public bool IsMinimapOpening;
    public bool IsMinimapClosing;
    /// <summary>
    /// These gates start open, as does skill casting, while the other plain flags start false.
    /// </summary>
    public bool CanOpenMinimap = true;
    public bool IsSkillUIOpened;
    public bool IsSmallDevice;
    public bool IsInventoryOpened;
    public bool IsInventoryOpening;
    public bool IsInventoryClosing;
    public bool CanOpenInventory = true;
    public bool IsSystemMenuOpened;
    public bool IsSkillCastingEnabled = true;
    public AudioManager.AudioHandle currentMusic;
    public BoolReactiveProperty ShowMetaMarkers;
    /// <summary>
    /// Only ShowWorldUI is created with a value; the other reactive flags here have no initializer.
    /// </summary>
    public BoolReactiveProperty ShowWorldUI = new BoolReactiveProperty(true);
    public BoolReactiveProperty ShowObjectiveTrackers;
    public bool IsTouchDown;
    public bool GameStarted;
    public GameValues.CameraConfig currentCameraConfig;
    public int PanelSystemStack;
}

[Serializable]
public class EnemyAIData
{
    public string currentBehaviour;

    public float attackTimeElapsed;

    public float wanderTime;
    public float wanderTimeMin;
    public float wanderTimeMax;
    public float wanderTimeElapsed;

    public bool hasSensedPlayer;

    // skills;
    public float[] castTimers;
}

[Serializable]
public class CollectionData {
    public string id;
    public DateTime timestamp;

    /// <summary>
    /// A linear scan comparing ids with ordinal string equality, so an empty collection returns
    /// false; the ref parameter is only read.
    /// </summary>
    public static bool Contains(ref ReactiveCollection<CollectionData> list, string id) {
        foreach (var item in list) {
            if (item.id == id) {
                return true;
            }
        }
        return false;
    }
}

[Serializable]
public class ChestData
{
    public ChestType type;
    public ChestPool pool;
    public int level;
}

[Serializable]
public class EquipmentData
{
    public ReactiveDictionary<int, Equipment> obtained = new ReactiveDictionary<int, Equipment>(new Dictionary<int, Equipment>());
    [HideInInspector]
    public int[] equipped = new int[]{ -1, -1, -1, };
}
