using System.Xml.Serialization;

using UnityEngine;

/// <summary>
/// Used to interact with Message UI directly (i.e. in quest manager).
/// </summary>
public class MMessageBlock : MessageBlock
{
    public MMessageBlock()
    {
    }
    
    /// <summary>
    /// Publishes a MessageEvent without questId. The base wait for MESSAGE_BLOCK_COMPLETE is never
    /// set up.
    /// </summary>
    public override void Start()
    {
        Game.gameStream.Publish(new MessageEvent
          {
              type = MessageEvent.EventType.SHOW_MESSAGE,
              block = this
          });
    }
}
