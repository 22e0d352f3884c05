/*
 * Shows a set of pictures through the gallery UI and waits for it to report back. Start publishes
 * SHOW_GALLERY carrying this block, then turns the first GALLERY_BLOCK_COMPLETE naming the same
 * block into QUEST_BLOCK_COMPLETE. Each picture can swap its image and caption per console through
 * platform overrides.
 */
using System;
using System.Xml.Serialization;

using UniRx;

using UnityEngine;

public class GalleryBlock : LogicBlock
{
    [XmlArrayItem("picture")]
    public Picture[] pictures;

    public GalleryBlock()
    {
    }

    public override void Start()
    {
        GameStream gameStream = Game.gameStream;
        gameStream.Publish(new QuestEvent
                           {
                               type = QuestEvent.EventType.SHOW_GALLERY,
                               block = this,
                               questId = questId
                           });
        // Comparing block by reference keeps another gallery block's completion from finishing
        // this one.
        gameStream.EventsOfType<QuestEvent>()
            .Where(e => e.type == QuestEvent.EventType.GALLERY_BLOCK_COMPLETE && e.block == this)
            .Take(1)
            .Subscribe(e =>
                       {
                           gameStream.Publish(new QuestEvent
                                              {
                                                  type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
                                                  block = this,
                                                  questId = questId
                                              });
                       });
    }

    public struct Picture
    {
        public string image;
        public LocalizedString caption;
        [XmlArrayItem("override")]
        public PlatformOverride[] platformOverrides;

        /// <summary>
        /// Returns the image of the first override whose platform matches the running one, else the
        /// default image. Only PS4 and Switch are checked, so on any other runtime, or with a null
        /// array, the default is used; with overrides [Switch, PS4] on PS4 the second entry's image
        /// is returned.
        /// </summary>
        public string GetImage()
        {
            if (platformOverrides != null)
            {
                for (int i = 0; i < platformOverrides.Length; i++)
                {

                    PlatformOverride platform = platformOverrides[i];
                    if ((platform.platform == PlatformType.PS4) && Application.platform == RuntimePlatform.PS4)
                    {
                        return platform.image;
                    }
                    else if ((platform.platform == PlatformType.Switch) && Application.platform == RuntimePlatform.Switch)
                    {
                        return platform.image;
                    }
                }
            }
            return image;
        }

        /// <summary>
        /// Picks the caption the same way GetImage picks the image, turning the LocalizedString
        /// into text with ToString.
        /// </summary>
        public string GetCaption()
        {
            if (platformOverrides != null)
            {
                for (int i = 0; i < platformOverrides.Length; i++)
                {

                    PlatformOverride platform = platformOverrides[i];
                    if ((platform.platform == PlatformType.PS4) && Application.platform == RuntimePlatform.PS4)
                    {
                        return platform.caption.ToString();
                    }
                    else if ((platform.platform == PlatformType.Switch) && Application.platform == RuntimePlatform.Switch)
                    {
                        return platform.caption.ToString();
                    }
                }
            }
            return caption.ToString();
        }
    }

    public struct PlatformOverride
    {
        public PlatformType platform;
        public string image;
        public LocalizedString caption;
    }

}
