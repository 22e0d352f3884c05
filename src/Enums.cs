/*
 * Enumerations shared across the game, from tints and stats to scene, chest and platform types.
 * Unlockables, FeatureControls and MewGameModifiers are bit flags, meant to be combined with |.
 */
using System;

public enum TintType { None, Hit, Cold, Burn, Cattrap, LowHealth }

public enum StatType
{
    Health, Defence, Attack, Magic, MoveSpeed, IncreasedAttackSpeed, PhysicalResistance, MagicalResistance, Size,
    PhysicalBuff, MagicalBuff
}

public enum SkillTargetType { Self, Enemy }

public enum SkillEffectType { None }

public enum ObjectiveType { NONE, GOTO, SPAWNER, CAVE, ENTER, EVENT }

public enum MetaType { Monument, WatchTower }

public enum SceneType
{
    /// <summary>
    /// ChestManager treats KitCat as the shop, and in MewGameEnd it skips the unlock check and the
    /// collection records.
    /// </summary>
    None, Loader, Menu, Cutscene, Overworld, Subscene, Cave, IceCave, Dungeon, KitCat, Temple, MewGameEnd
}

/// <summary>
/// GetChestCost prices Invisible, like any type other than Regular and Gold, at the cosmetic cost.
/// </summary>
public enum ChestType { Regular, Gold, Invisible }

public enum Switch { off, on }

[Flags]
public enum Unlockables
{
    None = 0,
    Skills = 1,
    Flying = 2,
    WaterWalking = 4,
    Meta = 8,
    GoldChest = 16,
    /// <summary>
    /// All is 1|2|4|8|16 = 31; a new unlockable must be added here to be part of All.
    /// </summary>
    All = Skills | Flying | WaterWalking | Meta | GoldChest
}

[Flags]
public enum FeatureControls
{
    None = 0,
    Triggers = 1
}

[Flags]
public enum MewGameModifiers
{
    None = 0,
    FurryArmored = 1,
    LevelOne = 2,
    NakedCat = 4,
    NineLives = 8,
    StrongerEnemies = 16
}

public enum SoundType { Music, Effect, Chime }

public enum FontType { Primary, Secondary }

public enum ResourceType { Gold }

// Ordinals index GBSocialManager.achIds (6 is the monument slot, which has no id).
public enum AchievementId
{
    Level99 = 0,
    ClearAllDungeons = 1,
    CompleteAllMQ = 2,
    CompleteAllSQ = 3,
    ObtainedAllSkills = 4,
    ObtainedAllEquipments = 5,
    MewTheOldMaster = 7,
    MewStrongerEnemies = 8,
    MewFurryArmored = 9,
    MewLevelOne = 10,
    MewNakedCat = 11,
    MewNineLives = 12
}

public enum PlatformType { PC, PS4, Switch }
