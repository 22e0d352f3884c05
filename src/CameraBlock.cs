/*
 * Applies one ProCamera2D shake action and reports the block complete right away, without waiting
 * for the shake to finish; Reset stops both one-off and constant shaking.
 */
using System.Xml.Serialization;

using Com.LuisPedroFonseca.ProCamera2D;

using UnityEngine;

public class CameraBlock : LogicBlock
{
    public CameraBlockType type = CameraBlockType.Shake;
    /// <summary>
    /// Passed unchanged to Shake or ConstantShake and not used by StopConstantShake.
    /// </summary>
    public int preset;

    public CameraBlock()
    {
    }

    public override void Start()
    {
        DoShake();
        Game.gameStream.Publish(new QuestEvent
          {
              type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
              questId = questId,
              block = this
          });
    }

    protected override void OnReset()
    {
        ProCamera2DShake.Instance.StopShaking();
        ProCamera2DShake.Instance.StopConstantShaking(0.30f);
    }

    private void DoShake()
    {
        // Only these three types act, but the completion event in Start is published whatever the
        // type.
        if (type == CameraBlockType.Shake)
        {
            ProCamera2DShake.Instance.Shake(preset);
        }
        else if (type == CameraBlockType.ConstantShake)
        {
            ProCamera2DShake.Instance.ConstantShake(preset);
        }
        else if (type == CameraBlockType.StopConstantShake)
        {
            ProCamera2DShake.Instance.StopConstantShaking(0.30f);
        }
    }

    public enum CameraBlockType
    {
        [XmlEnum("Shake")]
        Shake,
        [XmlEnum("ConstantShake")]
        ConstantShake,
        [XmlEnum("StopConstantShake")]
        StopConstantShake,
    }
}
