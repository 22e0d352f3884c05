/*
 * Shows localized lines through the message UI and waits for it to report back. Start publishes
 * SHOW_MESSAGE with this block, then turns the first MESSAGE_BLOCK_COMPLETE naming the same block
 * into QUEST_BLOCK_COMPLETE.
 */
using System.Xml.Serialization;

using UniRx;

using UnityEngine;

public class MessageBlock : LogicBlock
{
    [XmlArray("lines")]
    [XmlArrayItem("line")]
    public LocalizedString[] lines;

    public MessageBlock()
    {
    }

    public override void Start()
    {
        GameStream gameStream = Game.gameStream;
        gameStream.Publish(new QuestEvent
                           {
                               type = QuestEvent.EventType.SHOW_MESSAGE,
                               block = this,
                               questId = questId
                           });
        // Comparing block by reference ignores completions of other message blocks, and Take(1)
        // ends the wait after one.
        gameStream.EventsOfType<QuestEvent>()
            .Where(e => e.type == QuestEvent.EventType.MESSAGE_BLOCK_COMPLETE && e.block == this)
            .Take(1)
            .Subscribe(e =>
                       {
                           gameStream.Publish(new QuestEvent
                                              {
                                                  type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
                                                  block = this,
                                                  questId = questId
                                              });
                       });
    }
}
