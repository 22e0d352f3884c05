/*
 * Grants an unlock and completes at once; a reset undoes the unlock and a load grants it again.
 */
using UniRx;

public class UnlockBlock : LogicBlock
{
    public Unlockables value;

    public override void Start()
    {
        Game.instance.Unlock(value);

        Game.gameStream.Publish(new QuestEvent
        {
            type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
            questId = questId,
        });
    }

    protected override void OnReset()
    {
        Game.instance.UndoUnlock(value);
    }

    protected override void OnLoad()
    {
        Game.instance.Unlock(value);
    }
}
