/*
 * Requests a forced save that includes a checkpoint but not a cloud save, then reports the block
 * complete, always in that order.
 */
using System.Xml.Serialization;
using UnityEngine;

public class ForceSaveBlock : LogicBlock
{
    public ForceSaveBlock()
    {
    }

    public override void Start()
    {
        Game.gameStream.Publish(new SaveEvent
          {
              type = SaveEvent.EventType.FORCE,
              forceIncludeCheckpoint = true,
              forceIncludeCloudSave = false
          });
        Game.gameStream.Publish(new QuestEvent
          {
              type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
              questId = questId,
              block = this
          });
    }
}
