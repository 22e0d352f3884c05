/*
 * Runs one water sparkle's cycle: slide across moveDistance centred on its start while alpha and y
 * scale rise and fall together, then wait a random cooldown. WaterSparkleManager adds and
 * initialises it and calls UpdateSparkle each frame while its grid cell is active.
 */
using UnityEngine;
using UniRx;

public class WaterSparkle : MonoBehaviour, IWorldGridCellElement {

  WaterSparkleManager manager;

  float cooldown;
  Transform cachedTransform;
  Vector3 startingPosition, startingScale;
  SpriteRenderer sprite;
  float minScaleY, maxScaleY;

  bool isShowing = false;
  float t, tComp;

  Vector3 scratchPosition, scratchScale;

  public void Init(WaterSparkleManager manager) {
    this.manager = manager;
    cooldown = Random.Range(manager.minCooldown, manager.maxCooldown);
    tComp = 1f - manager.tFade;
    cachedTransform = transform;
    // The start point is a local position, and GetPosition returns this same value.
    startingPosition = cachedTransform.localPosition;
    startingScale = cachedTransform.localScale;
    sprite = GetComponent<SpriteRenderer>();
    sprite.SetAlpha(0f);
    // Height ranges from minScaleFactor of the original up to the original; for factor 0.5 and
    // height 2, from 1 to 2.
    minScaleY = manager.minScaleFactor * startingScale.y;
    maxScaleY = startingScale.y;
  }

  public void UpdateSparkle(float dt) {    
    // While paused nothing advances, the cooldown included.
    if (Game.instance.gameData.system.IsAnimationPaused.Value)
      return;

    if (cell != null && cell.isActive && !isShowing && cooldown <= 0f) {
      isShowing = true;
      t = 0f;
    }

    if (isShowing) {
      float moveDuration = manager.moveDuration;
      float moveDistance = manager.moveDistance;
      float minCooldown = manager.minCooldown;
      float maxCooldown = manager.maxCooldown;
      float t1 = manager.tFade;

      t += dt / moveDuration;

      scratchPosition.x = startingPosition.x - moveDistance / 2f + t * moveDistance;
      scratchPosition.y = startingPosition.y;
      scratchPosition.z = startingPosition.z;
      cachedTransform.localPosition = scratchPosition;

      float factor;     
      // factor rises from 0 to 1 over tFade, holds, then falls back to 0 after tComp.
      if (t < t1) {
        factor = t / t1;
      } else if (t > tComp) {
        factor = 1f - (t - tComp) / t1;
      } else {
        factor = 1f;
      }

      scratchScale.x = startingScale.x;
      // For factor 0.5 with heights 1 to 2, y scale becomes 1.5.
      scratchScale.y = factor * (maxScaleY - minScaleY) + minScaleY;
      scratchScale.z = startingScale.z;
      cachedTransform.localScale = scratchScale;

      sprite.SetAlpha(factor);

      if (t >= 1f) {
        isShowing = false;
        cooldown = Random.Range(minCooldown, maxCooldown);
      }
    } else {
      cooldown -= dt;
    }

  }

  public Vector3 GetPosition() {
    return startingPosition;
  }

  public void OnGridCellBecameActive() {
    enabled = true;
    manager.RegisterUpdate(this);
  }

  public void OnGridCellBecameInactive() {
    enabled = false;
    manager.UnregisterUpdate(this);
  }

  public void OnGridCellReset() {
    OnGridCellBecameInactive();
  }

  public WorldGridCell cell { get; set; }

}
