/*
 * Asks for scene objects, listed by id, to be shown or hidden by publishing a quest event; this
 * block publishes no completion itself. Pause and Reset both publish RESET_OBJECT, and Load hands
 * the block to the quest manager.
 */
using System.Xml.Serialization;
using UnityEngine;

public class ObjectBlock : LogicBlock
{
    [XmlAttribute("type")]
    public ActionType type = ActionType.Show;
    [XmlArray("ids")]
    [XmlArrayItem("id")]
    public string[] gameObjectIds;
    public bool nowait;

    public ObjectBlock()
    {
    }

    public override void Start()
    {
        // Any type other than Show maps to HIDE_OBJECT.
        Game.gameStream.Publish(new QuestEvent
          {
              type = type == ActionType.Show ? QuestEvent.EventType.SHOW_OBJECT : QuestEvent.EventType.HIDE_OBJECT,
              questId = questId,
              block = this
          });
    }

    protected override void OnPause()
    {
        OnReset();
    }

    protected override void OnReset()
    {
        Game.gameStream.Publish(new QuestEvent
                                {
                                    type = QuestEvent.EventType.RESET_OBJECT,
                                    questId = questId,
                                    block = this
                                });
    }

    protected override void OnLoad()
    {
        Game.instance.questManager.LoadObjects(this);
    }

    public enum ActionType
    {
        [XmlEnum("show")]
        Show,
        [XmlEnum("hide")]
        Hide,
    }
}
