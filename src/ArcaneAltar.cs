/*
 * Waits for the first SCENE_ACTIVATED system event, then puts the altar and orb sprites on the
 * world-asset sorting layer, ordered by this object's y position, and gives the orb the shared
 * enemy body material.
 */
using UnityEngine;
using UniRx;
using DG.Tweening;

public class ArcaneAltar : MonoBehaviour
{
    public SpriteRenderer altar; 
    public SpriteRenderer orb;
    public Transform mageTransform;

	// Use this for initialization
	void Start ()
	{
        Game.gameStream.EventsOfType<SystemEvent>()
            .Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED)
            .Take(1)
            .Subscribe(e =>
            {
                altar.sortingLayerName = SortingLayerNames.WorldAssets;
                altar.sortingOrder = Formula.GetSortingOrder(transform.position.y);
                orb.sortingLayerName = SortingLayerNames.WorldAssets;
                // One step above the altar so the orb always draws over it.
                orb.sortingOrder = Formula.GetSortingOrder(transform.position.y) + 1; 
                orb.sharedMaterial = Game.instance.staticGameData.values.materials.enemyBodySpriteMaterial; 
            })
            .AddTo(this);
	}
}
