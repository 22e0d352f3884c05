/*
 * Refills the player's health to hp and mana to maxMana, then reports the block complete.
 */
using System.Xml.Serialization;

public class HealBlock : LogicBlock
{
    public HealBlock()
    {
    }

    public override void Start()
    {
        var combatData = Game.instance.gameData.player.combat;
        combatData.currentHealth.Value = combatData.hp.Value;
        combatData.currentMana.Value = combatData.maxMana.Value;
        Game.gameStream.Publish(new QuestEvent
          {
              type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
              questId = questId,
              block = this
          });
    }
}
