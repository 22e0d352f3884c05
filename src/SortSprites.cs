/*
 * On the first scene activation only, walks every sprite renderer under the object tagged Scene,
 * inactive ones included. WorldAssets sprites with non-negative order get an order from their
 * world y. Road sprites move into WorldAssets with the fixed Roads order, and then materials are
 * updated over the whole array.
 */
using UnityEngine;
using UniRx;

public class SortSprites : MonoBehaviour {

  void Awake() {
    Game.gameStream.EventsOfType<SystemEvent>()
      .Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED)
      .Take(1)
      .Subscribe(e => {
        GameObject scene = GameObject.FindGameObjectWithTag("Scene");
        SpriteRenderer[] spriteRenderers = scene.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = spriteRenderers.Length - 1; i >= 0; --i) {        
          SpriteRenderer spriteRenderer = spriteRenderers[i];
          if (spriteRenderer.sortingLayerName == SortingLayerNames.WorldAssets) {
            // Negative orders are left as they were set.
            if (spriteRenderer.sortingOrder >= 0) {
              spriteRenderer.sortingOrder = Formula.GetSortingOrder(spriteRenderer.transform.position.y);
            }
          } else if (spriteRenderer.sortingLayerName == SortingLayerNames.Roads) {
              spriteRenderer.sortingLayerName = SortingLayerNames.WorldAssets;
              spriteRenderer.sortingOrder = SortingLayerOrder.Roads;            
          }
        }

        Formula.UpdateRendererMaterial(ref spriteRenderers);

      }).AddTo(this);  
  }
}
