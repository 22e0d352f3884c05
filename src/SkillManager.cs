/*
 * Owns skill definitions and the player's skill state: it loads static data, builds one level-0
 * Skill per definition, and reacts to SkillAction events on the game stream to use, upgrade, equip
 * and unequip skills. LoadSkillData must run before Initialize, and Initialize must run before any
 * actions arrive, because the handlers read the collections Initialize binds. Changes to the
 * obtained list are mirrored into the inventory, and most state changes publish a SkillEvent.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
using UniRx;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;

using Rewired;
using UnityEngine.Events;

public class SkillManager : MonoBehaviour {

	private ReactiveCollection<Skill> obtained;
	private ReactiveCollection<Skill> equipped;
	Dictionary<string, Skill> skills;
	Dictionary<string, StaticSkillData_v2> skillData;

	[SerializeField]
	List<string> skillIds;
	[SerializeField]
	List<Sprite> skillIcons;

	IntReactiveProperty currentMana;


	public StaticSkillData_v2 GetSkillData (string id) {
		StaticSkillData_v2 staticSkillData;
		if (skillData.TryGetValue (id, out staticSkillData)) {
			return staticSkillData;
		} else {
			return null;
		}
	}

	public Sprite GetSkillIcon (string id) {
		// skillIds and skillIcons are parallel lists matched by index; an unknown id gives index
		// -1, which the list indexer rejects with an exception.
		return skillIcons [skillIds.IndexOf (id)];
	}

	public void Initialize () {
		obtained = Game.instance.gameData.player.skills.obtained;
		equipped = Game.instance.gameData.player.skills.equipped;
		currentMana = Game.instance.gameData.player.combat.currentMana;
		skills = Game.instance.gameData.world.skills;
		// Dictionary.Add throws on a duplicate key, so this may run only once per world skill
		// dictionary.
		foreach (var pair in skillData) {
			skills.Add (pair.Key, new Skill (pair.Value, 0));
		}

		var inventory = Game.instance.gameData.player.inventory.items;
		obtained.ObserveAdd ().Subscribe (e => {
			var item = e.Value;
			inventory.Add (new InventoryItemData (InventoryItemData.Category.Skill, 0, 0, item.data.id));
		});
		// Removes only the first skill-category inventory entry with the matching id.
		obtained.ObserveRemove ().Subscribe (e => {
			InventoryItemData removeItem = null;
			for (int i = 0; i < inventory.Count; i ++) {
				if (inventory [i].category == InventoryItemData.Category.Skill && inventory [i].id == e.Value.data.id) {
					removeItem = inventory [i];
					break;
				}
			}
			inventory.Remove (removeItem);
		});
	}

	void Start () {
	
		var stream = Game.gameStream;

		stream.EventsOfType<SkillAction> ()
			.Where (e => e.type == SkillAction.ActionType.USE && e.skill != null)
			.Where (e => Game.instance.IsUnlocked (Unlockables.Skills))
			.Subscribe (e => {
				// A dead player gets the same no-mana message as one whose mana is below the
				// skill's rage cost.
				if (Game.instance.player.IsDead || currentMana.Value < e.skill.data.rageCost) {
					CombatTextSystem.current.ShowText (CombatTextSystem.TextType.SYSTEM_MESSAGE, LocalizationManager.instance.GetString (StringKey.GNR_NO_MANA), Game.instance.player.GetPosition (), 1f);
				} 
				else {
					// Mana is spent before the events are published, so listeners see the reduced
					// value.
					currentMana.Value -= e.skill.data.rageCost;
					stream.Publish (new CombatEvent () {
						type = CombatEvent.EventType.SKILL,
						source = Game.instance.player,
						skill = e.skill
					});
					stream.Publish (new SkillEvent () {
						type = SkillEvent.EventType.USED,
						skill = e.skill
					});

                    if (e.skill.data.targetType == SkillTargetType.Enemy) {
                        stream.Publish(new GBCameraEvent {
                            type = GBCameraEvent.EventType.Shake,
                            info = new GBCameraEvent.EventInfo {
                                strength = "strong"
                            }
                        });
                    }
				}
			}).AddTo (this);

		stream.EventsOfType<SkillAction> ()
			.Where (a => a.type == SkillAction.ActionType.CONFIRM_UPGRADE)
			.Subscribe (a => {
				// Cost is goldCost + level × goldCostPerLevel: goldCost 100, 50 per level, level 2
				// costs 200; an unlearned level-0 skill costs just goldCost.
				var cost = GetSkillUpgradeCost (a.skill);
				bool canPurchase = Game.instance.gameData.player.currency.gold.Value >= cost;
				if (!canPurchase)
					return;
				Game.instance.gameData.player.currency.gold.Value -= cost;
				if (a.skill.isLearned) {
					a.skill.level ++;
				} else {
					// Adding to obtained also creates the skill's inventory entry through the
					// handler bound in Initialize.
					Game.instance.gameData.player.skills.obtained.Add (a.skill);
					a.skill.level = 1; 
				}
				stream.Publish (new SkillEvent () {
					type = SkillEvent.EventType.UPGRADED,
					skill = a.skill
				});
			});

		stream.EventsOfType<SkillAction> ()
			.Where (a => a.type == SkillAction.ActionType.EQUIP)
			.Subscribe (a => {
				Equip (a.skill, a.slot);
			});

		stream.EventsOfType<SkillAction> ()
			.Where (a => a.type == SkillAction.ActionType.UNEQUIP)
			.Subscribe (a => {
				// Unequipped skills are skipped here because Unequip would otherwise index slot
				// -1.
				int slot = equipped.IndexOf (a.skill);
				if (slot == -1)
					return;
				Unequip (a.skill);
			});
	}
		
	public void GenerateMana (int amount) {
		// Clamped to 0..maxMana: 8 current, max 10, +5 gives 10; negative amounts stop at 0.
		currentMana.Value = Mathf.Clamp (currentMana.Value + amount,  0, Game.instance.gameData.player.combat.maxMana.Value);
	}

	void GenerateRage (int amount) {
		foreach (var skill in equipped) {
			// Each equipped skill's rage is capped at its rage cost.
			skill.rage = Mathf.Min (skill.rage + amount, skill.data.rageCost);
		}
		Game.gameStream.Publish (new SkillEvent () {
			type = SkillEvent.EventType.RAGE_GENERATED,
		});
	}

	public void Obtain (string id) {
		// The id must exist, since GetSkill returns null for unknown ids.
		var skill = GetSkill (id);
		skill.level =  1;
		obtained.Add (skill);
		Game.gameStream.Publish (new SkillEvent () {
			type = SkillEvent.EventType.OBTAINED,
			skill = skill
		});
	}

	public void Equip (Skill skill, int slot) {
		int currentSlot = equipped.IndexOf (skill);
		// Equipping a skill to the slot it already holds does nothing and publishes no event.
		if (slot == currentSlot) {
			return;
		}

		if (currentSlot == -1) {
			equipped [slot] = skill;
		} else {
			// Moving from slot 0 to slot 2 sets slot 2 and clears slot 0; whatever was in the
			// target slot is overwritten without an event of its own.
			equipped [slot] = skill;
			equipped [currentSlot] = null;
		}

		Game.gameStream.Publish (new SkillEvent () {
			type = SkillEvent.EventType.EQUIPPED,
			skill = skill
		});
	}

	public void Unequip (Skill skill) {
		int slot = equipped.IndexOf (skill);
		// The caller must ensure the skill is equipped, since IndexOf returns -1 otherwise.
		equipped [slot] = null;
		Game.gameStream.Publish (new SkillEvent () {
			type = SkillEvent.EventType.UNEQUIPPED,
			skill = skill
		});
	}
	public void LoadSkillData (){
		skillData = XMLUtils.LoadDatabase <StaticSkillData_v2>("Database/Skills");
	}
	void DumpData()
	{
		foreach (var skill in skillData.Values)
		{
			Debug.Log(JsonUtility.ToJson(skill));
		}
	}
	public int GetSkillUpgradeCost (Skill skill) {
		return skill.data.goldCost + skill.level * skill.data.goldCostPerLevel;
	}

	public string GetSkillDescription (Skill skill) {
		return skill.data.description.ToString ();
	}

	public Skill GetSkill (string id) {
		Skill skill = null;
		if (skills.TryGetValue (id, out skill)) {
			return skill;
		}
		return null;
	}


	public void ResetSkills () {
		foreach (var pair in skills) {
			// Only levels are reset; the obtained and equipped lists are left unchanged.
			pair.Value.level = 0;
		}
	}

	public void CompleteForGOG () {
		// Clears obtained, then obtains a fixed set of six skills by id, each at level 1 with an
		// OBTAINED event.
		obtained.Clear ();
		Obtain ("lightnyan");
		Obtain ("healing_paw");
		Obtain ("freezepaw");
		Obtain ("cattrap");
		Obtain ("purrserk");
		Obtain ("astropaw");

	}
}
