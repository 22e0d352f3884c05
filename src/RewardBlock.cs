/*
 * The reward step of a quest. Starting it completes the block at once, and its gold is scaled by a
 * config multiplier while the LevelOne modifier is active.
 */
using UniRx;
using UnityEngine;
using System.Xml.Serialization;
using Gameflow;

public class RewardBlock : LogicBlock
{
    public int exp;

    public int gem;

    [XmlElement("gold")]
    public int _gold;

    public int gold
    {
        get
        {
            var goldModifier = MewGameManager.Instance.IsModifierActive(MewGameModifiers.LevelOne) ? Game.instance.staticGameData.values.mewGameConfig.goldMultiplier : 1f;
            // Example: 100 gold with a multiplier of 1.5 yields 150; the product is rounded to the
            // nearest integer.
            return Mathf.RoundToInt(_gold * goldModifier);
        }
    }

    public string next;

    public override void Start()
    {
        Game.gameStream.Publish(new QuestEvent
        {
            type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
            questId = questId,
        });
    }
}
