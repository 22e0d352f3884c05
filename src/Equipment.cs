/*
 * Keeps one equipment item's id and reactive level, and adds its stat bonuses to the player's
 * combat stats while it is worn. The defense, health, attack and magic values are recomputed on
 * each read from the static data, a shared multiplier and the current level. Equip stores each
 * added modifier under its stat so that UnEquip can remove exactly those modifiers. Both methods
 * then rebound current defence and health to the new maximums. A level change while equipped calls
 * the equipment manager's ChangeEquip.
 */
using System;
using System.Collections.Generic;
using UniRx;
using CatQuest.Data.Static;

public class Equipment
{
    #region Variables

    public int id;
    public IntReactiveProperty level;
    public int prevLevel = 1;

    /// <summary>
    /// Must be empty before Equip runs, because Add throws on a stat key that is already present.
    /// </summary>
    private Dictionary< IntStat, StatModifier > modifiers = new Dictionary< IntStat, StatModifier >();

    #endregion

    #region Constructor

    /// <summary>
    /// When player aquires piece of equipment
    /// </summary>
    /// <param name="id"></param>
    /// <param name="level"></param>
    public Equipment(int id, int level = 1)
    {
        this.id = id;

        this.level = new IntReactiveProperty(level);

        // A UniRx reactive property emits its current value as soon as it is subscribed, but
        // isEquipped is still false here, so that first value does nothing.
        this.level.Subscribe(v => {

            // if equipped, need to update the bonus
            if (isEquipped)
            {
                Game.instance.equipmentManager.ChangeEquip(this.id, this.staticData.partType);
            }
        });
    }

    #endregion

    #region Properties

    public EquipData staticData
    {
        get
        {
            // Looked up again on every access rather than cached.
            return EquipData.Get(id);
        }
    }

    public bool isEquipped { get; private set; }

    public int defense { get { return Formula.GetStatValue(staticData.stats.defense, Game.instance.staticGameData.values.playerStats.equipmentStatMultiplier, level.Value); } }
    public int health { get { return Formula.GetStatValue(staticData.stats.health, Game.instance.staticGameData.values.playerStats.equipmentStatMultiplier, level.Value); } }
    public int attack { get { return Formula.GetStatValue(staticData.stats.attack, Game.instance.staticGameData.values.playerStats.equipmentStatMultiplier, level.Value); } }
    public int magic { get { return Formula.GetStatValue(staticData.stats.magic, Game.instance.staticGameData.values.playerStats.equipmentStatMultiplier, level.Value); } }

    #endregion

    #region Buffs

    /// <summary>
    /// Equip this item
    /// </summary>
    public void Equip()
    {
        isEquipped = true;

        CombatData combat = Game.instance.gameData.player.combat;

        int oldDefence = combat.currentDefence.Value;
        int oldHp = combat.currentHealth.Value;
        int newDefence = defense;
        int newHp = health;
        int newAttack = attack;
        int newMagic = magic;

        modifiers.Add(combat.defence, combat.defence.AddModifier(newDefence));
        modifiers.Add(combat.hp, combat.hp.AddModifier(newHp));
        modifiers.Add(combat.attack, combat.attack.AddModifier(newAttack));
        modifiers.Add(combat.magic, combat.magic.AddModifier(newMagic));

        // The lower bound is the old value itself, so this can only cap current defence at the new
        // maximum.
        combat.currentDefence.Value = UnityEngine.Mathf.Clamp(oldDefence, combat.currentDefence.Value, combat.defence.Value);
        // Keeps current health between 1 and the new max.
        combat.currentHealth.Value = UnityEngine.Mathf.Clamp(oldHp, 1, combat.hp.Value);
    }

    /// <summary>
    /// UnEquip this item
    /// </summary>
    public void UnEquip()
    {
        isEquipped = false;

        CombatData combat = Game.instance.gameData.player.combat;

        int oldDefence = combat.currentDefence.Value;
        int oldHp = combat.currentHealth.Value;

        foreach (var item in modifiers)
        {
            item.Key.RemoveModifier(item.Value);
        }

        combat.currentDefence.Value = UnityEngine.Mathf.Clamp(oldDefence, combat.currentDefence.Value, combat.defence.Value);
        // Removing the modifiers can lower the max; for example, health 120 with a max that drops
        // to 100 becomes 100.
        combat.currentHealth.Value = UnityEngine.Mathf.Clamp(oldHp, 1, combat.hp.Value);

        // Emptied so that a later Equip can add the same stat keys again.
        modifiers.Clear();
    }

    /// <summary>
    /// Returns the live dictionary instance, not a copy.
    /// </summary>
    public Dictionary<IntStat, StatModifier> GetModifiers()
    {
        return modifiers;
    }

    #endregion

}
