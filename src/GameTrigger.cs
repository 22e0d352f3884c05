/*
 * Marks a circular trigger area that publishes enter and exit events on the game stream when a
 * PlayerTrigger overlaps it. Subclasses may override Awake, OnEnter and OnExit.
 */
using UnityEngine;

public class GameTrigger : MonoBehaviour {

  public string triggerId;

   protected CircleCollider2D collider;

  protected virtual void Awake() {
    // The object takes triggerId as its name and moves to the GameTrigger layer.
    gameObject.name = triggerId;
    gameObject.layer = LayerMask.NameToLayer(GameObjectLayer.GameTrigger);
    collider = GetComponent<CircleCollider2D>();
    collider.isTrigger = true;
  }

  public virtual void OnEnter() {
    Game.gameStream.Publish(new WorldMapTriggerEvent() { type = WorldMapTriggerEvent.EventType.ENTER, trigger = this });
  }

  public virtual void OnExit() {
    Game.gameStream.Publish(new WorldMapTriggerEvent() { type = WorldMapTriggerEvent.EventType.EXIT, trigger = this });
  }

  public void Deactivate() {
    gameObject.SetActive(false);
  }

  public void Activate() {
    gameObject.SetActive(true);
  }
}
