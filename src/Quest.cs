/*
 * A quest loaded from XML runs an ordered sequence of logic blocks. index points at the current
 * block, and a SubsceneBlock can hold its own inner position. StartAt starts a block and publishes
 * QUEST_START. Next ends the current block and starts the following one, but first steps inside a
 * subscene that still has inner steps. Pause, Reset and Load walk the blocks up to the current
 * index. End publishes QUEST_COMPLETE only when the last block was current.
 */
using System;
using System.Xml.Serialization;
using UniRx;
using DG.Tweening;
using Gameflow;
using UnityEngine;

[XmlRoot("quest")]
public class Quest : DatabaseEntry
{
    [XmlIgnore]
    public int index { get; private set; }

    [XmlIgnore]
    public int subIndex { get { return currentBlock is SubsceneBlock ? ((SubsceneBlock)currentBlock).index : -1; } }

    [XmlAttribute("id")]
    public string questId;

    public Prerequisites prereq;

    public LocalizedString title;

    public string description;

    [XmlArray("sequence")]
    [XmlArrayItem("dialog", typeof(DialogBlock))]
    [XmlArrayItem("message", typeof(MessageBlock))]
    [XmlArrayItem("objective", typeof(ObjectiveBlock))]
    [XmlArrayItem("title", typeof(TextBlock))]
    [XmlArrayItem("all", typeof(AllBlock))]
    [XmlArrayItem("any", typeof(AnyBlock))]
    [XmlArrayItem("gallery", typeof(GalleryBlock))]
    [XmlArrayItem("objects", typeof(ObjectBlock))]
    [XmlArrayItem("sound", typeof(SoundBlock))]
    [XmlArrayItem("override", typeof(OverrideBlock))]
    [XmlArrayItem("unlock", typeof(UnlockBlock))]
    [XmlArrayItem("items", typeof(ItemBlock))]
    [XmlArrayItem("subscene", typeof(SubsceneBlock))]
    [XmlArrayItem("camera", typeof(CameraBlock))]
    [XmlArrayItem("give", typeof(GiveBlock))]
    [XmlArrayItem("heal", typeof(HealBlock))]
    [XmlArrayItem("save", typeof(ForceSaveBlock))]
    public LogicBlock[] sequence;

    public RewardBlock reward;

    [XmlIgnore]
    public bool isUnlocked { get { return isQuestPrereqMet; } }

    /// <summary>
    /// Example: with prereq.level 5, a player at level 5 or above passes.
    /// </summary>
    public bool isLevelPrereqMet { get { return Game.instance.gameData.player.progression.level.Value >= prereq.level; } }

    public bool isQuestPrereqMet
    {
        get
        {
            // Prerequisite quests are looked up by id through the quest manager and must all be
            // complete. A null or empty list counts as met.
            if (prereq.quests != null && prereq.quests.Length > 0)
            {
                foreach (var quest in prereq.quests)
                {
                    if (!Game.instance.questManager.GetQuest(quest).isComplete)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }

    [XmlIgnore]
    public bool isComplete { get; private set; }

    public override string id { get { return questId; } }

    public bool isMainQuest { get { return questId.StartsWith(MainQuest); } }

    [XmlIgnore]
    private LogicBlock currentBlock
    {
        // Not bounds-checked: index must stay within sequence, which HasNext lets a caller check
        // before calling Next.
        get { return sequence[index]; }
    }

    public const string MainQuest = "MainQuest";

    public void Init()
    {
        // Hands the quest id to every block, which the blocks put on the QuestEvents they publish.
        for (var i = 0; i < sequence.Length; i++)
        {
            sequence[i].Init(questId);
        }
    }

    public void Start()
    {
        StartAt(0);
    }

    public void StartAt(int index)
    {
        this.index = index;
        currentBlock.Start();

        Game.gameStream.Publish(new QuestEvent
        {
            type = QuestEvent.EventType.QUEST_START,
            questId = questId,
        });
    }

    public bool HasNext()
    {
        var block = currentBlock as SubsceneBlock;
        if (block != null && block.HasNext())
        {
            return true;
        }

        // Example: with 4 blocks, index 2 has a next block and index 3 does not, unless the
        // current block is a subscene with inner steps left.
        return index < sequence.Length - 1;
    }

    public void Next()
    {
        var block = currentBlock as SubsceneBlock;
        // A subscene with inner steps remaining advances internally while the outer index stays
        // put.
        if (block != null && block.HasNext())
        {
            block.Next();
            return;
        }

        currentBlock.End();
        index++;
        currentBlock.Start();
    }

    public void Pause()
    {
        // Inclusive bound: the current block is paused along with every earlier one.
        for (var i = 0; i <= index; i++)
        {
            sequence[i].Pause();
        }
        Game.gameStream.Publish(new QuestEvent
        {
            type = QuestEvent.EventType.QUEST_PAUSE,
            questId = questId,
        });
    }

    public void Resume()
    {
        // Load replays the blocks before the current index, then StartAt restarts the current one.
        // StartAt also publishes QUEST_START, so a resume emits both QUEST_START and QUEST_RESUME.
        Load();
        StartAt(index);

        Game.gameStream.Publish(new QuestEvent
        {
            type = QuestEvent.EventType.QUEST_RESUME,
            questId = questId,
        });
    }

    public void End()
    {
        currentBlock.End();

        // Completion means ending on the last block; ending on any earlier block publishes
        // QUEST_END instead.
        isComplete = index == sequence.Length - 1;

        Game.gameStream.Publish(new QuestEvent
        {
            type = isComplete ? QuestEvent.EventType.QUEST_COMPLETE : QuestEvent.EventType.QUEST_END,
            questId = questId,
        });
    }

    public void SetIsComplete(bool complete)
    {
        isComplete = complete;
    }

    public void SetIndex(int index, int subIndex)
    {
        this.index = index;

        // Restoring to the last index marks the quest complete. A subIndex of -1, the value
        // subIndex reports for non-subscene blocks, leaves the inner position alone.
        isComplete = index == sequence.Length - 1;

        var subsceneBlock = currentBlock as SubsceneBlock;
        if (subsceneBlock != null && subIndex != -1)
        {
            subsceneBlock.SetIndex(subIndex);
        }
    }

    public void Reset()
    {
        // Resets the current block and all earlier ones, for example undoing an UnlockBlock's
        // unlock, then rewinds to the first block.
        for (var i = 0; i <= index; i++)
        {
            sequence[i].Reset();
        }

        index = 0;
    }

    public void Load()
    {
        // Exclusive bound: only blocks before the current one are replayed, and the current block
        // is left for StartAt.
        for (var i = 0; i < index; i++)
        {
            sequence[i].Load();
        }
    }

    public class Prerequisites
    {
        public int level;

        [XmlArrayItem("id")]
        public string[] quests;
    }
}
