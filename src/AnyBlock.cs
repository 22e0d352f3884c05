/*
 * Runs a group of objectives and reports the block complete as soon as any one of them reports
 * OBJECTIVE_COMPLETE. Init forwards the quest id, and Start listens before starting the children
 * as sub-objectives. End, also reached through Pause and Reset, disposes the listener and ends
 * every child, including the one that completed.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UniRx;
using UnityEngine;

public class AnyBlock : LogicBlock
{
    [XmlArray("objectives")]
    [XmlArrayItem("objective", typeof(ObjectiveBlock))]
    public List<ObjectiveBlock> objectives;

    private CompositeDisposable sub;

    public AnyBlock()
    {
    }

    protected override void OnInit(string questId)
    {
        sub = new CompositeDisposable();
        foreach (ObjectiveBlock block in objectives)
        {
            block.Init(questId);
        }
    }

    public override void Start()
    {
        GameStream gameStream = Game.gameStream;
        // Take(1) lets the first matching completion finish the stream; the work happens in the
        // completion handler, so the per-event callback is empty.
        gameStream.EventsOfType<QuestEvent>()
                  .Where(e => e.type == QuestEvent.EventType.OBJECTIVE_COMPLETE)
                  .Where(e => objectives.Contains(e.block as ObjectiveBlock))
                  .Take(1)
                  .Subscribe(e => { }, () =>
                  {
                      gameStream.Publish(new QuestEvent
                        {
                            type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
                            questId = questId
                        });
                  })
                  .AddTo(sub);
        foreach (ObjectiveBlock objective in objectives)
        {
            objective.isSubObjective = true;
            objective.Start();
        }
    }


    public override void End()
    {
        sub.Clear();
        foreach (ObjectiveBlock objective in objectives)
        {
            objective.End();
        }
    }

    protected override void OnPause()
    {
        OnReset();
    }

    protected override void OnReset()
    {
        End();
    }
}
