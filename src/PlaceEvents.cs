/*
 * Messages published on the game stream about caves, chests, temples, the Kit Cat shop, rewards,
 * the Mew game and equipment, each chosen by its type enum.
 */
using System.Collections.Generic;

public class CaveEvent : IGameStreamEvent
{
    public enum EventType { ENTERED, EXITED, CLEARED }

    public EventType type;
    public string caveId;
}

public class CaveAction : IGameStreamEvent
{
    public enum ActionType { ENTER, EXIT }

    public ActionType type;
    public string caveId;
}

public class ChestEvent : IGameStreamEvent
{
    public enum EventType { OPEN, OPENED, ANIM_END, GOLD_CHEST_NOT_UNLOCKED }

    public EventType type;
    public ChestTrigger trigger;
    /// <summary>
    /// ChestManager fills this only for OPEN, with the rolled equipment.
    /// </summary>
    public List<Equipment> equipments;
}

public class ChestAction : IGameStreamEvent
{
    /// <summary>
    /// In the Kit Cat scene ChestManager answers INSPECT with PURCHASE, and CONFIRM_PURCHASE makes
    /// it charge the cost and open the chest.
    /// </summary>
    public enum ActionType { INSPECT, PURCHASE, CONFIRM_PURCHASE }

    public ActionType type;
    public ChestTrigger trigger;
}

public class TempleAction : IGameStreamEvent
{
    /// <summary>
    /// EnterScene and ExitScene are aliases sharing the values of Enter and Exit, so either name
    /// matches the same event.
    /// </summary>
    public enum ActionType { Enter, Exit, EnterScene = Enter, ExitScene = Exit }

    public ActionType type;
    public ArcaneTempleTrigger trigger;
}

public class TempleEvent : IGameStreamEvent
{
    public enum EventType { Entered }

    public EventType type;
    public string skillId;
}

public class KitCatAction : IGameStreamEvent
{
    public enum ActionType { Enter, Exit, EnterScene = Enter, ExitScene = Exit }

    public ActionType type;
}

public class RewardEvent : IGameStreamEvent
{
    public enum EventType { CHEST, GIVE_ITEMS, GAVE_ITEMS }

    public EventType type;
    public List<Equipment> equipments;
}

public class MewGameEvent : IGameStreamEvent
{
    public enum EventType { RewardTaken, EnterEndScene, ExitEndScene, DestroyEndScene }

    public EventType type;
    public int gold;
    public int exp;
}

public class EquipmentEvent : IGameStreamEvent
{
    public enum EventType { Obtained, Equipped, Unequipped, Upgraded }

    public EventType type;
    public Equipment equipment;
}

public class EquipmentAction : IGameStreamEvent
{
    /// <summary>
    /// EQUIP and UNEQUIP alias TryEquip and TryUnequip, while Equip is a separate value.
    /// </summary>
    public enum ActionType { Equip, TryEquip, TryUnequip, EQUIP = TryEquip, UNEQUIP = TryUnequip }

    public ActionType type;
    public Equipment equipment;
}
