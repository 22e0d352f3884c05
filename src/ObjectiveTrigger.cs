/*
 * A GameTrigger that reports entering and leaving to the game stream as quest events carrying its
 * triggerId. Awake sets the ObjectiveTrigger layer after the base Awake, so it replaces any layer
 * set there.
 */
using UnityEngine;

public class ObjectiveTrigger : GameTrigger {
    protected override void Awake() {
        base.Awake();
        gameObject.layer = LayerMask.NameToLayer("ObjectiveTrigger");
    }

    public override void OnEnter() {
        Game.gameStream.Publish(new QuestEvent {
            type = QuestEvent.EventType.OBJECTIVE_TRIGGER_ENTER,
            triggerId = triggerId,
        });
    }

    public override void OnExit() {
        Game.gameStream.Publish(new QuestEvent {
            type = QuestEvent.EventType.OBJECTIVE_TRIGGER_EXIT,
            triggerId = triggerId,
        });
    }
}
