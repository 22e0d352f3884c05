/*
 * A quest step that runs its own nested block sequence inside a separate scene. The scene is
 * entered either through a trigger or by an immediate teleport. Start rewinds the inner index and
 * sets up subscriptions in sub, which End clears. Entering the scene starts the current inner
 * block and hooks OnBeforeSceneDeactivate, and Quest.Next drives the inner steps through HasNext
 * and Next. When the inner sequence runs out, a teleport subscene pops its scene and completes. A
 * trigger subscene completes on the next scene exit instead.
 */
using System;
using System.Xml.Serialization;
using UniRx;
using Gameflow;
using UnityEngine;

public class SubsceneBlock : LogicBlock
{
    public SubsceneType type;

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
    [XmlArrayItem("camera", typeof(CameraBlock))]
    [XmlArrayItem("give", typeof(GiveBlock))]
    [XmlArrayItem("heal", typeof(HealBlock))]
    public LogicBlock[] sequence;

    public string id;

    [XmlIgnore]
    public int index { get; private set; }

    [XmlIgnore]
    private LogicBlock currentBlock { get { return sequence[index]; } }

    /// <summary>
    /// Collects the subscriptions made by StartTrigger so End can drop them together. It is created
    /// in OnInit.
    /// </summary>
    private CompositeDisposable sub;
    /// <summary>
    /// True only while the player is inside the subscene. OnReset uses it to decide whether inner
    /// blocks need resetting.
    /// </summary>
    private bool isInSubscene;

    protected override void OnInit(string questId)
    {
        sub = new CompositeDisposable();

        for (var i = 0; i < sequence.Length; i++)
        {
            sequence[i].Init(questId);
        }
    }

    public override void Start()
    {
        // Every start begins the inner sequence from its first block.
        index = 0;

        switch (type)
        {
            case SubsceneType.Trigger:
                StartTrigger();
                break;
            case SubsceneType.Teleport:
                StartTeleport();
                break;
        }
    }

    public override void End()
    {
        sub.Clear();
    }

    protected override void OnPause()
    {
        // Pausing is handled as a reset: inner blocks are reset if inside, and the index rewinds
        // to 0.
        OnReset();
    }

    protected override void OnReset()
    {
        if (isInSubscene)
        {
            // Capped at the sequence length because index can equal it once Next has stepped past
            // the last inner block.
            for (var i = 0; i <= index && i < sequence.Length; i++)
            {
                sequence[i].Reset();
            }
        }
        index = 0;
    }

    protected override void OnLoad()
    {
        for (var i = 0; i < index; i++)
        {
            sequence[i].Load();
        }
    }

    public void SetIndex(int index)
    {
        this.index = index;
    }

    public bool HasNext()
    {
        // True for every in-range index, including the last block, and false only after Next steps
        // past the end. Example: with 3 inner blocks, index 2 gives true; after Next, index 3
        // gives false.
        return index < sequence.Length;
    }

    public void Next()
    {
        // At the last block, the index moves past the end, which makes HasNext false, and Exit
        // runs.
        if (index == sequence.Length - 1)
        {
            index++;
            Exit();
        }
        else
        {
            currentBlock.End();

            index++;
            currentBlock.Start();
        }
    }

    void OnBeforeSceneDeactivate()
    {
        // Once the sequence is finished there is no current block, so this check avoids indexing
        // past the end. The handler then unhooks itself so it runs once per entry.
        if (HasNext())
        {
            currentBlock.End();
        }

        Game.instance.sceneManager.BeforeSceneDeactivate -= OnBeforeSceneDeactivate;
    }

    private void StartTrigger()
    {
        Game.gameStream.Publish(new QuestEvent
        {
            type = QuestEvent.EventType.OBJECTIVE_START,
            objectiveType = ObjectiveType.NONE,
            triggerId = id,
            block = this,
        });

        // A matching trigger arms a one-shot wait for the next scene entry. Only then does the
        // inner sequence begin, at the current index.
        Game.gameStream.EventsOfType<TriggerAction>()
            .Where(a => a.trigger.triggerId == id)
            .Subscribe(a =>
            {
                Game.gameStream.EventsOfType<SceneEvent>()
                    .Where(e => e.type == SceneEvent.EventType.Entered)
                    .Take(1)
                    .Subscribe(e =>
                    {
                        isInSubscene = true;
                        Game.instance.gameData.system.ShowObjectiveTrackers.Value = true;
                        Game.gameStream.Publish(new QuestEvent
                        {
                            type = QuestEvent.EventType.OBJECTIVE_END,
                            objectiveType = ObjectiveType.NONE,
                            triggerId = id,
                            block = this,
                        });

                        currentBlock.Start();

                        Game.instance.sceneManager.BeforeSceneDeactivate += OnBeforeSceneDeactivate;
                    })
                    .AddTo(sub);
            })
            .AddTo(sub);

        // Leaving while inner blocks remain re-publishes OBJECTIVE_START so the trigger objective
        // shows again, and re-entering resumes at the current index. The handler below completes
        // the quest block instead once the inner sequence is done.
        Game.gameStream.EventsOfType<SceneEvent>()
            .Where(e => e.type == SceneEvent.EventType.Exited && HasNext())
            .Subscribe(e =>
            {
                isInSubscene = false;
                Game.gameStream.Publish(new QuestEvent
                {
                    type = QuestEvent.EventType.OBJECTIVE_START,
                    objectiveType = ObjectiveType.NONE,
                    triggerId = id,
                    block = this,
                });
            })
            .AddTo(sub);

        Game.gameStream.EventsOfType<SceneEvent>()
            .Where(e => e.type == SceneEvent.EventType.Exited && !HasNext())
            .Subscribe(e =>
            {
                isInSubscene = false;

                Game.gameStream.Publish(new QuestEvent
                {
                    type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
                    questId = questId,
                });
            })
            .AddTo(sub);
    }

    private void StartTeleport()
    {
        Game.instance.player.StopMove();

        // Saves the world-map position so EndTeleport can put the player back there.
        Game.instance.gameData.player.worldmap.lastPosition.Value = Game.instance.gameData.player.worldmap.position.Value;

        Game.instance.audioManager.PlayEffect(SoundEffect.Teleport);
        // The inner sequence starts from the PushScene callback rather than right away.
        Game.instance.sceneManager.PushScene(id, Color.white, () =>
        {
            isInSubscene = true;

            Game.instance.gameData.system.ShowObjectiveTrackers.Value = true;

            currentBlock.Start();
            Game.instance.sceneManager.BeforeSceneDeactivate += OnBeforeSceneDeactivate;
        });
    }

    private void EndTeleport()
    {
        Game.instance.player.StopMove();

        Game.instance.audioManager.PlayEffect(SoundEffect.Teleport);
        Game.instance.sceneManager.PopScene(Color.white, () =>
        {
            isInSubscene = false;

            Game.instance.player.TeleportTo(Game.instance.gameData.player.worldmap.lastPosition.Value);

            // Completion is published 0.5 seconds after returning. It comes from the timer's
            // completion callback, since the OnNext handler is empty.
            Observable.Timer(TimeSpan.FromSeconds(0.5))
              .Subscribe(_ => { }, () =>
              {
                  Game.gameStream.Publish(new QuestEvent
                  {
                      type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
                      questId = questId,
                  });
              });
        });
    }

    private void Exit()
    {
        switch (type)
        {
            case SubsceneType.Trigger:
                // Trigger subscenes need nothing here, because their completion comes from the
                // scene-exit handler in StartTrigger.
                break;
            case SubsceneType.Teleport:
                EndTeleport();
                break;
        }
    }
}
