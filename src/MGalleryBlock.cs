using System.Xml.Serialization;

using UnityEngine;

/// <summary>
/// Used to interact with Gallery UI directly (i.e. in quest manager).
/// </summary>
public class MGalleryBlock : GalleryBlock
{
    public MGalleryBlock()
    {
    }
    
    /// <summary>
    /// Publishes a MessageEvent without questId. The base wait for GALLERY_BLOCK_COMPLETE is never
    /// set up.
    /// </summary>
    public override void Start()
    {
        Game.gameStream.Publish(new MessageEvent
          {
              type = MessageEvent.EventType.SHOW_GALLERY,
              block = this
          });
    }
}
