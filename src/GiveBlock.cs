/*
 * Grants a skill at a set level if the player lacks it and equips it when a slot is free, then
 * reports the block complete.
 */
using System.Xml.Serialization;

public class GiveBlock : LogicBlock
{
    public string id;
    public int level;

    public GiveBlock()
    {
    }

    public override void Start()
    {
        Skill skill = Game.instance.skillManager.GetSkill(id);
        // A skill the player already has is left unchanged, including its level.
        if (!Game.instance.gameData.player.skills.obtained.Contains(skill))
        {
            Game.instance.skillManager.Obtain(id);
            skill.level = level;
            if (!Game.instance.gameData.player.skills.equipped.Contains(skill))
            {
                // Slots 0 to 3 are scanned in order; with equipped [A, null, B, null] the skill
                // goes to slot 1, and with all four filled it stays unequipped.
                for (int slot = 0; slot < 4; slot++)
                {
                    if (Game.instance.gameData.player.skills.equipped[slot] == null)
                    {
                        Game.instance.skillManager.Equip(skill, slot);
                        break;
                    }
                }
            }
        }

        Game.gameStream.Publish(new QuestEvent
          {
              type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
              questId = questId,
              block = this
          });
    }
}
