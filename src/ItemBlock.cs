/*
 * Rewards equipment in two steps. Start computes the resulting levels and publishes them as
 * GIVE_ITEMS, then waits for the first GAVE_ITEMS reply before adding the items to the equipment
 * manager, completing the block and requesting a save. The computed levels go only into the event;
 * the grant passes each info's raw id and level to AddEquipment.
 */
using System.Xml.Serialization;
using UniRx;
using UnityEngine;

public class ItemBlock : LogicBlock
{
    [XmlArrayItem("info")]
    public Info[] infos;

    public ItemBlock()
    {
    }

    public override void Start()
    {
        var equipments = new System.Collections.Generic.List<Equipment>();
        for (int i = 0; i < infos.Length; i++)
        {
            var eq = new Equipment(infos[i].id, 1);
            var owned = Game.instance.equipmentManager.GetEquipment(eq.id);
            if (owned != null)
            {
                eq.prevLevel = owned.level.Value;
                // An owned item gains the info level, capped by config; with owned level 3, info
                // level 2 and cap 4, prevLevel is 3 and level is 4.
                eq.level.Value = Mathf.Min(owned.level.Value + infos[i].level, Game.instance.staticGameData.values.config.equipmentLevelCap);
            }
            else
            {
                // A new item starts with prevLevel equal to its level.
                var level = infos[i].level;
                eq.prevLevel = level;
                eq.level.Value = level;
            }

            equipments.Add(eq);
        }

        GameStream gameStream = Game.gameStream;
        gameStream.Publish(new RewardEvent
                           {
                               type = RewardEvent.EventType.GIVE_ITEMS,
                               equipments = equipments
                           });
        Observable.Take(gameStream.EventsOfType<RewardEvent>()
                                  .Where(e => e.type == RewardEvent.EventType.GAVE_ITEMS), 1)
                  .Subscribe(e =>
                  {
                      // Loops over the count of the reply's list while reading infos at the same
                      // index.
                      for (int i = 0, length = e.equipments.Count; i < length; i++)
                      {
                          Game.instance.equipmentManager.AddEquipment(infos[i].id, infos[i].level);
                      }
                      gameStream.Publish(new QuestEvent
                                         {
                                             type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
                                             questId = questId
                                         });
                      gameStream.Publish(new SaveEvent
                                         {
                                             type = SaveEvent.EventType.QUEST_ITEM_REWARDED
                                         });
                  });
    }

    public class Info
    {
        public int id;
        public int level;
    }
}
