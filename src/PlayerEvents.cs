/*
 * Messages published on the game stream about the player. PlayerAction carries UI and gameplay
 * commands, and PlayerEvent reports changes such as levelling up, dying, sleeping and opened
 * menus. Smaller action and event types cover the inventory, the dev minimap and combat
 * animations.
 */
using UnityEngine;

public class PlayerAction : IGameStreamEvent
{
    public enum ActionType
    {
        OPEN_INVENTORY, CLOSE_INVENTORY, OPEN_MINIMAP, CLOSE_MINIMAP, TOGGLE_MINIMAP, OPEN_SKILL_UI, SORT_EQUIP,
        /// <summary>
        /// LanguageSelect moves its highlight on UI_UP, UI_LEFT, UI_DOWN and UI_RIGHT, and chooses
        /// on UI_NEXT.
        /// </summary>
        UI_NEXT, UI_UP, UI_RIGHT, UI_DOWN, UI_LEFT, UI_PAGE_LEFT, UI_PAGE_RIGHT, UI_PAGE_LEFT2, UI_PAGE_RIGHT2,
        UI_CLOSE, UI_YES, UI_NO, UI_SQUARE, UI_TAP, UI_SYSTEM_PAUSE, UI_SYSTEM_UP, UI_SYSTEM_DOWN, UI_SYSTEM_ENTER,
        TOGGLE_FLYING, ENTER, DASH, CATNAP, TARGET_ENEMY
    }

    public ActionType type;
    public Enemy enemy;
}

public class PlayerEvent : IGameStreamEvent
{
    public enum EventType
    {
        LEVELED_UP, DIE, DIED, RESPAWNED, TELEPORTED, SLEPT, SLEEP_ANIM_END, WOKE, WAKE_ANIM_END, COLLECT,
        OPENED_INVENTORY, CLOSED_INVENTORY, OPENED_MINIMAP, CLOSED_MINIMAP, OPENED_SKILL_UI, CLOSED_SKILL_UI,
        OPENED_SYSTEM_MENU, CLOSED_SYSTEM_MENU
    }

    /// <summary>
    /// Paired old and new values of health, attack and magic, with the new level.
    /// </summary>
    public class LevelUpInfo
    {
        public int newLevel;
        public int oldHealth;
        public int newHealth;
        public int oldAttack;
        public int newAttack;
        public int oldMagic;
        public int newMagic;
    }

    public class CollectibleInfo
    {
        public Collectible collectible;
    }

    public EventType type;
    public LevelUpInfo levelUpInfo;
    public CollectibleInfo collectibleInfo;
}

public class InventoryAction : IGameStreamEvent
{
    public enum ActionType { TOGGLE }

    public ActionType type;
    public InventoryWindow.TabType tab;
}

public class DevAction : IGameStreamEvent
{
    public enum ActionType { OPEN_MINIMAP, CLOSE_MINIMAP, OPENED_MINIMAP, CLOSED_MINIMAP }

    public ActionType type;
}

public class CombatAnimationEvent : IGameStreamEvent
{
    public enum EventType { ATTACK_START, DASH_START, SKILL_CAST_HIT, TRAP_SKILL_ACTIVATED }

    public EventType type;
    public GameObject sender;
}
