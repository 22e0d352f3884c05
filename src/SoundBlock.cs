/*
 * A quest step that publishes a PLAY_SOUND request and then completes at once.
 */
using Gameflow;
using UniRx;

public class SoundBlock : LogicBlock
{
    public SoundType type;

    public string soundId;

    public float fade;

    public override void Start()
    {
        Game.gameStream.Publish(new QuestEvent
        {
            type = QuestEvent.EventType.PLAY_SOUND,
            block = this,
        });

        Game.gameStream.Publish(new QuestEvent
        {
            type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
            questId = questId,
            block = this,
        });
    }

    /// <summary>
    /// Music is played again on load so a resumed quest keeps its soundtrack; other sound types do
    /// nothing here.
    /// </summary>
    protected override void OnLoad()
    {
        switch (type)
        {
            case SoundType.Music:
                Game.instance.audioManager.PlayMusic(soundId);
                break;
        }
    }
}
