/*
 * Plays a named ambience sound while a player mover collider is inside this trigger, and stops
 * ambience when it leaves. Awake puts the object on the GameTrigger layer, turns its collider into
 * a trigger and caches the two player layer indices that both callbacks compare against.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class AmbienceTrigger : MonoBehaviour {
    [SerializeField]
    private string soundId;
    private int playerMoverLayer;
    private int playerMoverFlyingLayer;

    private Collider2D trigger;

    private void Awake() {
        gameObject.layer = LayerMask.NameToLayer("GameTrigger");
        trigger = GetComponent<Collider2D>();
        trigger.isTrigger = true;
        playerMoverLayer = LayerMask.NameToLayer("PlayerMover");
        playerMoverFlyingLayer = LayerMask.NameToLayer("PlayerMoverFlying");
    }

    private void OnTriggerEnter2D(Collider2D other) {
        if (other.gameObject.layer == playerMoverLayer || other.gameObject.layer == playerMoverFlyingLayer) {
            Game.instance.audioManager.PlayAmbience(soundId);
        }
    }

    private void OnTriggerExit2D(Collider2D other) {
        if (other.gameObject.layer == playerMoverLayer || other.gameObject.layer == playerMoverFlyingLayer) {
            Game.instance.audioManager.StopAmbience();
        }
    }
}
