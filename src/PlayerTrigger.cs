/*
 * Forwards 2D trigger enter and exit contacts to any GameTrigger on the other collider; colliders
 * without one are ignored.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(CircleCollider2D))]
public class PlayerTrigger : MonoBehaviour {

  void OnTriggerEnter2D(Collider2D other) {
    GameTrigger trigger = other.GetComponent<GameTrigger>();
    if (trigger != null) {
      trigger.OnEnter();
    }

  }

  void OnTriggerExit2D(Collider2D other) {
    GameTrigger trigger = other.GetComponent<GameTrigger>();
    if (trigger != null) {
      trigger.OnExit();
    }
  }
}
