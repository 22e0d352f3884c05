/*
 * Waits for one game condition chosen by type and, when it happens, publishes OBJECTIVE_COMPLETE
 * naming this block. A standalone objective also listens for that event on itself and turns it
 * into QUEST_BLOCK_COMPLETE. When isSubObjective is set, that step is skipped and the parent group
 * reacts instead. Init must run before Start, since it creates the container every listener is
 * added to. End disposes them all and publishes OBJECTIVE_END, and Pause and Reset both lead to
 * End.
 */
using System;
using System.Xml.Serialization;
using UniRx;
using UnityEngine;

public class ObjectiveBlock : LogicBlock
{
    [XmlAttribute("type")]
    public ObjectiveType type;
    /// <summary>
    /// Matched against trigger ids for GOTO and ENTER, and carried in start and completion events
    /// when present.
    /// </summary>
    public string triggerId;
    /// <summary>
    /// Compared to cleared cave ids without regard to case.
    /// </summary>
    public string caveId;
    /// <summary>
    /// Chooses the condition SubscribeToEvent waits for when type is EVENT.
    /// </summary>
    public string eventId;
    public string spawnerId;
    public int numberToDefeat;
    [XmlIgnoreAttribute]
    public bool isSubObjective;
    [XmlIgnoreAttribute]
    private CompositeDisposable sub = null;

    public ObjectiveBlock()
    {
    }

    protected override void OnInit(string questId)
    {
        sub = new CompositeDisposable();
    }

    public override void Start()
    {
        GameStream gameStream = Game.gameStream;
        // This listener is registered before the type-specific listeners, so it is in place before
        // any of them can publish OBJECTIVE_COMPLETE.
        if (!isSubObjective)
        {
            // Because of Take(1), a second completion for this block raises no second
            // QUEST_BLOCK_COMPLETE.
            gameStream.EventsOfType<QuestEvent>()
                .Where(e => e.type == QuestEvent.EventType.OBJECTIVE_COMPLETE)
                .Where(e => e.block == this)
                .Take(1)
                .Subscribe(e =>
                           {
                               gameStream.Publish(new QuestEvent
                                                  {
                                                      type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
                                                      objectiveType = type,
                                                      block = this,
                                                      questId = questId,
                                                      triggerId = triggerId,
                                                      spawnerId = spawnerId
                                                  });
                           })
                .AddTo(sub);
        }

        // A type not handled below registers no condition listener.
        switch (type)
        {
            case ObjectiveType.GOTO:
                // The listener is attached before OBJECTIVE_START goes out, so an enter event
                // raised in response to that start is still seen; only the first enter with the
                // same triggerId counts.
                gameStream.EventsOfType<QuestEvent>()
                    .Where(e => e.type == QuestEvent.EventType.OBJECTIVE_TRIGGER_ENTER && e.triggerId == triggerId)
                    .Take(1)
                    .Subscribe(e => 
                    {
                        gameStream.Publish(new QuestEvent
                                            {
                                                type = QuestEvent.EventType.OBJECTIVE_COMPLETE,
                                                objectiveType = type,
                                                block = this,
                                                questId = questId,
                                                triggerId = triggerId
                                            });
                    })
                    .AddTo(sub);

                // Without a trigger id no start event is sent and an error is logged, though the
                // listener above stays registered.
                if (triggerId != null && triggerId.Length > 0)
                {
                    gameStream.Publish(new QuestEvent()
                              {
                                  type = QuestEvent.EventType.OBJECTIVE_START,
                                  objectiveType = type,
                                  block = this,
                                  questId = questId,
                                  triggerId = triggerId
                              });
                }
                else
                {
                    Debug.LogError("ObjectiveBlock::Start triggerId missing!");
                }
                break;
            case ObjectiveType.CAVE:
                // Ids match without regard to case, so a cleared cave id of CAVE_A completes an
                // objective whose caveId is cave_a.
                gameStream.EventsOfType<CaveEvent>()
                    .Where(e => e.type == CaveEvent.EventType.CLEARED && String.Equals(e.caveId, caveId, StringComparison.OrdinalIgnoreCase))
                    .Take(1)
                    .Subscribe(e =>
                               {
                                   gameStream.Publish(new QuestEvent
                                                      {
                                                          type = QuestEvent.EventType.OBJECTIVE_COMPLETE,
                                                          objectiveType = type,
                                                          block = this,
                                                          questId = questId,
                                                          triggerId = triggerId
                                                      });
                               })
                    .AddTo(sub);

                // This start event is keyed by triggerId, not caveId, and is skipped without
                // logging when triggerId is empty.
                if (triggerId != null && triggerId.Length > 0)
                {
                    gameStream.Publish(new QuestEvent
                    {
                        type = QuestEvent.EventType.OBJECTIVE_START,
                        objectiveType = type,
                        block = this,
                        questId = questId,
                        triggerId = triggerId
                    });
                }
                break;
            case ObjectiveType.SPAWNER:
                // Completes on the first CLEARED event from a spawner whose id equals spawnerId
                // exactly; the completion carries spawnerId instead of triggerId.
                gameStream.EventsOfType<EnemySpawnerEvent>()
                         .Where(e => e.type == EnemySpawnerEvent.EventType.CLEARED && e.spawner.spawnerId == spawnerId)
                         .Take(1)
                         .Subscribe(e => 
                         {
                             gameStream.Publish(new QuestEvent
                                                {
                                                    type = QuestEvent.EventType.OBJECTIVE_COMPLETE,
                                                    objectiveType = type,
                                                    block = this,
                                                    questId = questId,
                                                    spawnerId = spawnerId
                                                });
                         })
                         .AddTo(sub);

                // The start event is sent, keyed by spawnerId, only when a spawner id is set.
                if (!string.IsNullOrEmpty(spawnerId))
                {
                    gameStream.Publish(new QuestEvent()
                                       {
                                           type = QuestEvent.EventType.OBJECTIVE_START,
                                           objectiveType = type,
                                           block = this,
                                           questId = questId,
                                           spawnerId = spawnerId
                                       });
                }
                break;
            case ObjectiveType.ENTER:
                // The outer listener has no Take, so every matching trigger action arms a fresh
                // one-shot wait for the next Entered scene event, whatever the scene; the first
                // such entry after a trigger action completes the objective. The inner
                // subscriptions also go into sub, so End disposes them.
                gameStream.EventsOfType<TriggerAction>()
                    .Where(a => a.trigger.triggerId == triggerId)
                    .Subscribe(a =>
                               {
                                   gameStream.EventsOfType<SceneEvent>()
                                       .Where(e => e.type == SceneEvent.EventType.Entered)
                                       .Take(1)
                                       .Subscribe(e =>
                                                  {
                                                      gameStream.Publish(new QuestEvent
                                                                         {
                                                                             type = QuestEvent.EventType.OBJECTIVE_COMPLETE,
                                                                             objectiveType = type,
                                                                             block = this,
                                                                             questId = questId,
                                                                             triggerId = triggerId
                                                                         });
                                                  })
                                       .AddTo(sub);
                               })
                    .AddTo(sub);

                if (triggerId != null && triggerId.Length > 0)
                {
                    gameStream.Publish(new QuestEvent
                    {
                        type = QuestEvent.EventType.OBJECTIVE_START,
                        objectiveType = type,
                        block = this,
                        questId = questId,
                        triggerId = triggerId
                    });
                }
                break;
            case ObjectiveType.EVENT:
                // Defers to SubscribeToEvent, which also sends its own start event.
                SubscribeToEvent(eventId);
                break;
        }
    }

    public override void End()
    {
        // Listeners are disposed before OBJECTIVE_END goes out, so nothing from this run can
        // complete the objective afterwards; the event carries type, triggerId and spawnerId.
        sub.Clear();
        Game.gameStream.Publish(new QuestEvent()
                                {
                                    type = QuestEvent.EventType.OBJECTIVE_END,
                                    objectiveType = type,
                                    block = this,
                                    questId = questId,
                                    triggerId = triggerId,
                                    spawnerId = spawnerId
                                });
    }

    protected override void OnPause()
    {
        // Pausing tears the objective down just as Reset or End does.
        OnReset();
    }

    protected override void OnReset()
    {
        End();
    }

    /// <summary>
    /// Maps eventId to a named game condition. The match is an exact, case-sensitive string
    /// comparison, and a null id falls to the default case.
    /// </summary>
    private void SubscribeToEvent(string eventId)
    {
        GameStream gameStream = Game.gameStream;
        switch (eventId)
        {
            case "catnap":
                // Completes only when the player sleeps and then wakes.
                gameStream.EventsOfType<PlayerEvent>()
                    .Where(e => e.type == PlayerEvent.EventType.SLEPT)
                    .Take(1)
                    .Subscribe(e =>
                               {
                                   // The WOKE listener is attached only after the first SLEPT, so
                                   // a wake before any sleep is ignored.
                                   gameStream.EventsOfType<PlayerEvent>()
                                       .Where(e2 => e2.type == PlayerEvent.EventType.WOKE)
                                       .Take(1)
                                       .Subscribe(e2 =>
                                                  {
                                                      gameStream.Publish(new QuestEvent
                                                                         {
                                                                             type = QuestEvent.EventType.OBJECTIVE_COMPLETE,
                                                                             objectiveType = type,
                                                                             block = this,
                                                                             questId = questId,
                                                                             triggerId = triggerId
                                                                         });
                                                  })
                                       .AddTo(sub);
                               })
                    .AddTo(sub);
                break;
            default:
                // An unknown id registers no listener of its own, yet the start event below is
                // still sent when triggerId is set.
                Debug.LogErrorFormat("ObjectiveBlock::SubscribeToEvent eventId: {0} not a valid eventId", eventId);
                break;
        }
        // Unlike GOTO, a missing trigger id skips the start event without logging.
        if (triggerId != null && triggerId.Length > 0)
        {
            gameStream.Publish(new QuestEvent
            {
                type = QuestEvent.EventType.OBJECTIVE_START,
                objectiveType = type,
                block = this,
                questId = questId,
                triggerId = triggerId
            });
        }
    }
}
