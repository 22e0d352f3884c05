using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Used to interact with Dialog UI directly (i.e. in quest manager).
/// </summary>
public class MDialogBlock : DialogBlock
{
    public MDialogBlock()
    {
    }

    /// <summary>
    /// Publishes a MessageEvent without questId instead of a QuestEvent, and never publishes
    /// QUEST_BLOCK_COMPLETE.
    /// </summary>
    public override void Start()
    {
        Game.gameStream.Publish(new MessageEvent
          {
              type = MessageEvent.EventType.SHOW_DIALOG,
              block = this
          });
    }
}
