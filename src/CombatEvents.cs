/*
 * Payloads for the game stream: each class implements IGameStreamEvent and pairs a kind enum with
 * public fields for what that kind involves, such as combat source and targets, an attack or skill
 * with its CombatSummary, an enemy, a spawner or an equip slot. A listener picks events by class
 * and then by the type field, as SystemPanel does with PlayerAction. A field that a kind leaves
 * unset keeps its default, null or 0.
 */
using System.Collections.Generic;

public class CombatEvent : IGameStreamEvent
{
    public enum EventType
    {
        ENTER, EXIT, END, ATTACK, RESOLVE_ATTACK, ATTACK_RESOLVED, SKILL, RESOLVE_SKILL, SKILL_RESOLVED
    }

    public EventType type;
    public ICombatEntity source;
    public ICombatEntity target;
    public List<ICombatEntity> targets;
    public Attack attack;
    public Skill skill;
    public CombatSummary summary;
    public ICombatEntity winner;
    public ICombatEntity loser;
}

public class EffectEvent : IGameStreamEvent
{
    public enum EventType { Damage, Heal, Knockback, Modifier }

    public EventType type;
    public Effect effect;
    public ICombatEntity source;
    public ICombatEntity target;
}

public class EnemyEvent : IGameStreamEvent
{
    public enum EventType
    {
        SPAWNED, ACTIVATED, DEACTIVATED, TARGETED_PLAYER, UNTARGETED_PLAYER, DIE, DIED, DESPAWN, DESPAWNED
    }

    public EventType type;
    public Enemy enemy;
}

public class EnemySpawnerEvent : IGameStreamEvent
{
    public enum EventType { SPAWN, CLEARED }

    public EventType type;
    public EnemySpawner spawner;
}

public class SkillAction : IGameStreamEvent
{
    /// <summary>
    /// An alias shares its target's value, so the two compare equal, a switch cannot list both, and
    /// ToString of that value may give either name.
    /// </summary>
    public enum ActionType
    {
        USE, VIEW, EQUIP, UNEQUIP, CONFIRM_UPGRADE, INVENTORY_SELECT_SKILL,
        INVENTORY_EQUIP_SKILL, INVENTORY_EQUIP_SLOT, INVENTORY_EQUIP_CANCEL,
        // The inventory publishes these names for what SkillManager and SkillDetailView handle.
        TryEquip = INVENTORY_EQUIP_SKILL, TryUnequip = UNEQUIP, INVENTORY_UNEQUIP_SKILL = UNEQUIP
    }

    public ActionType type;
    public Skill skill;
    public int slot;
}

public class SkillEvent : IGameStreamEvent
{
    public enum EventType { OBTAINED, EQUIPPED, UNEQUIPPED, USED, UPGRADED, RAGE_GENERATED }

    public EventType type;
    public Skill skill;
}
