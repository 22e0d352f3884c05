/*
 * Holds a dialog as speakers with a side and localized lines; Start only announces it in a
 * SHOW_DIALOG event carrying itself and publishes no completion here.
 */
using System.Xml.Serialization;

using UnityEngine;

public class DialogBlock : LogicBlock
{
    [XmlArray("speakers")]
    [XmlArrayItem("speaker", typeof(Speaker))]
    public Speaker[] speakers;

    public DialogBlock()
    {
    }
    
    public override void Start()
    {
        GameStream gameStream = Game.gameStream;
        gameStream.Publish(new QuestEvent
          {
              type = QuestEvent.EventType.SHOW_DIALOG,
              questId = questId,
              block = this
          });
    }

    public class Speaker
    {
        public string name;
        public Side side = Side.Right;
        [XmlArrayItem("line")]
        public LocalizedString[] lines;

        public enum Side
        {
            /// <summary>
            /// With no XmlEnum name, this member serializes as None.
            /// </summary>
            None,
            [XmlEnumAttribute("left")]
            Left,
            [XmlEnumAttribute("right")]
            Right,
        }
    }
}
