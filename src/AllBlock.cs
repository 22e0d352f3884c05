/*
 * Runs a group of objectives and reports the block complete only after each has reported
 * OBJECTIVE_COMPLETE. Init hands the quest id to every child. Start listens for their completions
 * and then starts them as sub-objectives. End, also reached through Pause and Reset, disposes the
 * listener and ends the children still outstanding.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UniRx;
using UnityEngine;

public class AllBlock : LogicBlock
{
    [XmlArray("objectives")]
    [XmlArrayItem("objective", typeof(ObjectiveBlock))]
    public List<ObjectiveBlock> objectives = null;

    /// <summary>
    /// Holds started children that have not yet completed; each completed child is ended and
    /// removed when its event arrives, so End skips it.
    /// </summary>
    List<ObjectiveBlock> incompleteObjectives = new List<ObjectiveBlock>();
    private CompositeDisposable sub;

    public AllBlock()
    {
    }

    protected override void OnInit(string questId)
    {
        sub = new CompositeDisposable();
        foreach (ObjectiveBlock objective in objectives)
        {
            objective.Init(questId);
        }
    }

    public override void Start()
    {
        GameStream gameStream = Game.gameStream;
        // Take stops after as many matching completions as there are objectives, and its
        // completion handler publishes QUEST_BLOCK_COMPLETE; with three objectives, the third
        // completion finishes the block.
        gameStream.EventsOfType<QuestEvent>()
                  .Where(e => e.type == QuestEvent.EventType.OBJECTIVE_COMPLETE)
                  .Where(e => objectives.Contains(e.block as ObjectiveBlock))
                  .Take(objectives.Count)
                  .Subscribe(e =>
                  {
                      ObjectiveBlock block = e.block as ObjectiveBlock;
                      block.End();
                      incompleteObjectives.Remove(block);
                  }, () =>
                  {
                      gameStream.Publish(new QuestEvent
                        {
                            type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
                            questId = questId
                        });
                  })
                  .AddTo(sub);
        // Children start only after the listener exists, so a completion published during a
        // child's Start is still counted.
        foreach (ObjectiveBlock objective in objectives)
        {
            objective.isSubObjective = true;
            objective.Start();
        }
        incompleteObjectives.AddRange(objectives);
    }

    public override void End()
    {
        sub.Clear();
        foreach (ObjectiveBlock objective in incompleteObjectives)
        {
            objective.End();
        }
        incompleteObjectives.Clear();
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
