/// <summary>
/// Two game-stream event payloads: quest and objective progress, and the player's actions in a
/// town. Each pairs a type enum with the quest, spawner, trigger or town ids, logic block or
/// objective type that the event concerns.
/// </summary>
public class QuestEvent : IGameStreamEvent
{
    public enum EventType
    {
        QUEST_START, QUEST_PAUSE, QUEST_RESUME, QUEST_END, QUEST_COMPLETE, QUEST_COMPLETE_ANIM_END, QUESTLINE_COMPLETE,
        QUEST_BLOCK_COMPLETE, OBJECTIVE_START, OBJECTIVE_END, OBJECTIVE_COMPLETE, OBJECTIVE_TRIGGER_ENTER,
        OBJECTIVE_TRIGGER_EXIT, SHOW_DIALOG, SHOW_MESSAGE, MESSAGE_BLOCK_COMPLETE, SHOW_GALLERY, GALLERY_BLOCK_COMPLETE,
        SHOW_TEXT, TEXT_SHOWN, SHOW_OBJECT, HIDE_OBJECT, RESET_OBJECT, OBJECT_SHOWN, OBJECT_HIDDEN, PLAY_SOUND
    }

    public EventType type;
    public LogicBlock block;
    public ObjectiveType objectiveType;
    public string questId;
    public string spawnerId;
    public string triggerId;
}

public class TownAction : IGameStreamEvent
{
    public enum ActionType { ENTER, EXIT, SELECT_QUEST, START_QUEST, ABANDON_QUEST, CONFIRM_ABANDON_QUEST }

    public ActionType type;
    public string questId;
    public string townId;
}
