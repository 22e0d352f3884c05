/*
 * Drifts a cloud sprite and its shadow sideways across a fixed span around its starting point,
 * fading both in and out, then waits a random cooldown before the next pass. A CloudManager
 * supplies the tuning values and calls UpdateCloud each frame for clouds whose world grid cell is
 * active; the grid-cell callbacks register and unregister the cloud. Init must run before Start,
 * since Start reads the manager and camera. Opening the minimap tweens a showing cloud out and
 * closing it tweens it back in, and the per-frame update is skipped while either tween runs.
 */
using UnityEngine;
using UniRx;
using DG.Tweening;

public class CloudRenderer : MonoBehaviour, IWorldGridCellElement {

  public SpriteRenderer cloudShadowSprite;
  public SpriteRenderer cloudSprite;
  Camera camera;
  Transform cachedCameraTransform;

  bool overrideOpacity = false;
  float cachedOpacity, cachedShadowOpacity;

  Vector3 startingPosition;
  Transform cachedTransform;

  bool isShowing = false;
  float t;
  float tComp;
  float cooldown;

  CloudManager manager;

  public void Init(CloudManager manager) {
    this.manager = manager;
    cooldown = Random.Range(manager.minCooldown, manager.maxCooldown);
    // tComp is where the fade-out begins; with tFade 0.2 it starts at t 0.8.
    tComp = 1f - manager.tFade;
    camera = Game.instance != null ? Game.instance.worldCamera : Camera.main;
    cachedCameraTransform = camera.transform;

    cachedTransform = transform;
    startingPosition = cachedTransform.position;
  }

  void Start() {
    cloudSprite.transform.localRotation = camera.transform.rotation;
    cloudSprite.flipX = cloudShadowSprite.flipX;

    GameStream gs = Game.gameStream;
    gs.EventsOfType<PlayerAction>()
      .Where(a => a.type == PlayerAction.ActionType.OPEN_MINIMAP && isShowing)
      .Subscribe(a => {
        // These alphas are what FadeIn restores when the minimap closes.
        cachedOpacity = cloudSprite.color.a;
        cachedShadowOpacity = cloudShadowSprite.color.a;
        FadeOut();
      })
      .AddTo(this);

    gs.EventsOfType<PlayerAction>()
      .Where(a => a.type == PlayerAction.ActionType.CLOSE_MINIMAP && isShowing)
      .Subscribe(a => {
        FadeIn();
      })
      .AddTo(this);

    // The cloud starts invisible until its first pass fades it in.
    UpdateOpacity(0f);
    cooldown = Random.Range(manager.minCooldown, manager.maxCooldown);
    tComp = 1f - manager.tFade;
  }

  public void UpdateCloud(float dt) {
    // Returning here also stops the cooldown from counting down while paused or during a minimap
    // tween.
    if (overrideOpacity || Game.instance.gameData.system.IsAnimationPaused.Value)
      return;

    if (cell != null && cell.isActive && !isShowing && cooldown <= 0f) {
      isShowing = true;
      t = 0f;
    }

    if (isShowing) {
      // t is progress through one pass, from 0 to 1 over moveDuration seconds.
      t += dt / manager.moveDuration;

      UpdatePosition(t);

      float fT = manager.tFade;
      // With tFade 0.2, t 0.1 gives factor 0.5, and t 0.9 gives 1 - (0.9 - 0.8) / 0.2 = 0.5.
      if (t < fT) {
        UpdateOpacity(t / fT);
      } else if (t > tComp) {
        UpdateOpacity(1f - (t - tComp) / fT);
      } else {
        UpdateOpacity(1f); 
      }

      if (t >= 1f) {
        isShowing = false;
        cooldown = Random.Range(manager.minCooldown, manager.maxCooldown);
      }
    } else {
      cooldown -= dt;
    }
  }

  void FadeIn(System.Action onComplete = null) {
    cloudShadowSprite.DOFade(cachedShadowOpacity, 0.5f).SetEase(Ease.InOutCubic);
    cloudSprite.DOFade(cachedOpacity, 0.5f)
      .SetEase(Ease.InOutCubic)
      .OnStart(() => {
        overrideOpacity = true;
      })
      .OnComplete(() => {
        overrideOpacity = false;
      });
  }

  void FadeOut(System.Action onComplete = null) {
    cloudShadowSprite.DOFade(0f, 0.5f).SetEase(Ease.InOutCubic);
    cloudSprite.DOFade(0f, 0.5f)
      .SetEase(Ease.InOutCubic)
      .OnStart(() => {
        overrideOpacity = true;
      })
      .OnComplete(() => {
        overrideOpacity = false;
      });
  }
  
  void UpdatePosition(float t) {
    // x moves from half of moveDistance left of the start to half right as t goes from 0 to 1.
    cachedTransform.localPosition = new Vector3(
      startingPosition.x - manager.moveDistance / 2f + t * manager.moveDistance, 
      startingPosition.y,
      startingPosition.z
    );
  }

  void UpdateOpacity(float factor = 1f) {
    float cameraY = cachedCameraTransform.position.y;
    float nearMax = cameraY + manager.nearYOffset;
    float farMax = cameraY + manager.farYOffset;

    // Alpha interpolates between minOpacity and maxOpacity by where the cloud's local y sits
    // between the camera-relative near and far heights, and Lerp clamps that fraction to 0..1. The
    // shadow alpha ignores height and is 0.6 times the factor.
    float opacity = factor * Mathf.Lerp(manager.minOpacity, manager.maxOpacity, (cachedTransform.localPosition.y - nearMax) / (farMax - nearMax));
    cloudSprite.SetAlpha(opacity);
    cloudShadowSprite.SetAlpha(factor * 0.6f);
  }

  /// <summary>
  /// This is the fixed start point, not the current drifted position.
  /// </summary>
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
