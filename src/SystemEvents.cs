/// <summary>
/// Game-stream event payloads for system, scene, save, panel, message and trigger events. Each
/// pairs a type enum with at most two more fields; Title publishes its confirmation-window events
/// with only the type set.
/// </summary>
public class SystemEvent : IGameStreamEvent
{
    public enum EventType
    {
        RESET, LATE_RESET, SCENE_ACTIVATED, SCENE_DEACTIVATED, SCENE_INFO_LOADED, SCENE_INFO_UNLOADED,
        MODAL_WINDOW_OPENED, MODAL_WINDOW_CLOSED, CONFIRMATION_WINDOW_OPENED, CONFIRMATION_WINDOW_CLOSED, UPDATE_WORLD_UI
    }

    public EventType type;
    /// <summary>
    /// Left null in the CONFIRMATION_WINDOW_OPENED and CONFIRMATION_WINDOW_CLOSED events that
    /// Title.Confirm publishes.
    /// </summary>
    public SceneInfo info;
}

public class SceneEvent : IGameStreamEvent
{
    public enum EventType { TransitionStarted, Entered, Exited, TransitionCompleted }

    public EventType type;
}

public class SaveEvent : IGameStreamEvent
{
    public enum EventType
    {
        UPDATE_SAVE, FORCE, FORCE_PLAYER_PROGRESS, QUEST_STARTED, QUEST_ABANDONED, QUEST_ITEM_REWARDED, CAVE_COMPLETED,
        CHEST_COLLECTED, MONUMENT_VISITED, LEVELED_UP, CLOUD_DOWNLOADED
    }

    public EventType type;
    public bool forceIncludeCheckpoint;
    public bool forceIncludeCloudSave;
}

public class PanelSystemEvent : IGameStreamEvent
{
    public enum EventType { MESSAGE_SHOWN, MESSAGE_HIDDEN, HIDDEN }

    public EventType type;
}

public class MessageEvent : IGameStreamEvent
{
    public enum EventType
    {
        SHOW_MESSAGE, MESSAGE_COMPLETED, SHOW_DIALOG, DIALOG_COMPLETED, SHOW_GALLERY, GALLERY_COMPLETED, INSPECTED, COMPLETED
    }

    public EventType type;
    public LogicBlock block;
    public GameTrigger trigger;
}

public class WorldMapTriggerEvent : IGameStreamEvent
{
    public enum EventType { ENTER, EXIT }

    public EventType type;
    public GameTrigger trigger;
}

public class TriggerAction : IGameStreamEvent
{
    public enum ActionType { Enter }

    public ActionType type;
    public GameTrigger trigger;
}
