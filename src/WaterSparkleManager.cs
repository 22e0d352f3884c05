/*
 * Holds the shared motion and timing settings for the water sparkles under it. Awake adds a
 * WaterSparkle to every child, gives its sprite a shared material and initialises it. On each
 * Overworld scene activation it clears the active list and adds every sparkle to the world grid.
 * Sparkles register themselves when their cell activates, and Update advances each registered
 * sparkle.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class WaterSparkleManager : MonoBehaviour {

  public float moveDistance, moveDuration;
  public float minCooldown, maxCooldown;
  public float tFade;
  public float minScaleFactor;

  List<WaterSparkle> active = new List<WaterSparkle>();

  WaterSparkle[] sparkles;

  void Awake() {
    sparkles = GetComponentsInChildren<WaterSparkle>();
    int count = transform.childCount;
    sparkles = new WaterSparkle[count];
    for (int i = 0; i < count; ++i) {
      Transform child = transform.GetChild(i);
      SpriteRenderer sr = child.gameObject.GetComponent<SpriteRenderer>();
      sr.material = Game.instance.staticGameData.values.materials.enemyBodySpriteMaterial;
      WaterSparkle ws = child.gameObject.AddComponent<WaterSparkle>();
      sparkles[i] = ws;
      ws.Init(this);
    }
  }

  void Start() {
    Game.gameStream.EventsOfType<SystemEvent>()
      .Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED &&
        Game.instance.sceneManager.currentScene.type == SceneType.Overworld)
      .Subscribe(e => {
        // Clearing drops registrations left over from before this activation.
        active.Clear();
        int elementCount = sparkles.Length;
        for (int i = 0; i < elementCount; ++i) {
          Game.instance.gameData.world.grid.AddElement(sparkles[i]);
        }
      })
      .AddTo(this);
  }

	void Update () {
    int count = active.Count;
    for (int i = 0; i < count; ++i) {
      active[i].UpdateSparkle(Time.deltaTime);
    }
  }

  public void RegisterUpdate(WaterSparkle sparkle) {
    active.Add(sparkle);
  }

  public void UnregisterUpdate(WaterSparkle sparkle) {
    active.Remove(sparkle);
  }
}
