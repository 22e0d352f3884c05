/*
 * Turns a feature control off or back to its reset state and reports the block complete. Load
 * reapplies that choice, and Pause or Reset restore the reset state.
 */
using System.Xml.Serialization;

public class OverrideBlock : LogicBlock
{
    [XmlElement("feature")]
    public FeatureControls m_Feature;
    [XmlElement("switch")]
    public Switch m_Switch;

    public OverrideBlock()
    {
    }

    public override void Start()
    {
        FlipSwitch(m_Switch);
        Game.gameStream.Publish(new QuestEvent
          {
              type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
              questId = questId,
              block = this
          });
    }

    protected override void OnLoad()
    {
        FlipSwitch(m_Switch);
    }

    protected override void OnPause()
    {
        OnReset();
    }

    protected override void OnReset()
    {
        Game.instance.ResetFeatureControl(m_Feature);
    }

    void FlipSwitch(Switch onOrOff)
    {
        // Only Switch.off disables the feature; any other value resets it.
        if(onOrOff == Switch.off)
        {
            Game.instance.DisableFeatureControl(m_Feature);
        }
        else
        {
            Game.instance.ResetFeatureControl(m_Feature);
        }
    }
}
