/*
 * Maps one message trigger XML file: a root "messagetrigger" with an id attribute, a default block
 * sequence, and conditional sequences tagged with a quest id. In both arrays the element names
 * message, dialog and gallery pick the LogicBlock subclass to create.
 */
using System.Xml.Serialization;

[XmlRoot("messagetrigger")]
public class StaticMessageData: DatabaseEntry
{
    [XmlAttribute("id")]
    public string _id;

    [XmlArray("default")]
    [XmlArrayItem("message", typeof(MMessageBlock))]
    [XmlArrayItem("dialog", typeof(MDialogBlock))]
    [XmlArrayItem("gallery", typeof(MGalleryBlock))]
    public LogicBlock[] defaultSequence;

    [XmlArray("conditions")]
    [XmlArrayItem("condition")]
    public Sequence[] conditions;

    [System.Serializable]
    public class Sequence
    {
        public string questId;
        [XmlArray("sequence")]
        [XmlArrayItem("message", typeof(MMessageBlock))]
        [XmlArrayItem("dialog", typeof(MDialogBlock))]
        [XmlArrayItem("gallery", typeof(MGalleryBlock))]
        public LogicBlock[] sequence;
    }

    /// <summary>
    /// Exposes the XML id as the DatabaseEntry key that XMLUtils.LoadDatabase uses for its
    /// dictionary.
    /// </summary>
    public override string id
    {
        get
        {
            return _id;
        }
    }
}
