/*
 * A quest step that asks for its text to be shown and completes when a TEXT_SHOWN event for this
 * same block arrives.
 */
using UniRx;

public class TextBlock : LogicBlock
{
    public LocalizedString text;

    public LocalizedString subtext;

    public override void Start()
    {
        Game.gameStream.Publish(new QuestEvent
        {
            type = QuestEvent.EventType.SHOW_TEXT,
            questId = questId,
            block = this,
        });

        // Replies are matched by block reference, and only the first one is taken. It is forwarded
        // as the block in QUEST_BLOCK_COMPLETE.
        Game.gameStream.EventsOfType<QuestEvent>()
            .Where(e => e.type == QuestEvent.EventType.TEXT_SHOWN && e.block == this)
            .Take(1)
            .Subscribe(e =>
            {
                Game.gameStream.Publish(new QuestEvent
                {
                    type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
                    questId = questId,
                    block = e.block
                });
            });
    }

    protected override void OnLoad()
    {
        // On load the text is shown again, but nothing waits for it to complete.
        Game.gameStream.Publish(new QuestEvent
        {
            type = QuestEvent.EventType.SHOW_TEXT,
            questId = questId,
            block = this,
        });
    }
}
