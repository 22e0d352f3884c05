/*
 * Makes a companion object follow the player's world-map position with smoothed movement. Awake
 * caches components, puts all child sprites on the world sorting layer, and subscribes to teleport
 * events. On a teleport the spirit jumps to a random point within followDistance of the player.
 * Start ties animator speed to the game's animation-pause flag. Each frame, Update moves the
 * spirit only while it is farther than followDistance from the player, and it re-sorts the sprites
 * by height.
 */
using UnityEngine;
using System;
using UniRx;

public class Spirit : MonoBehaviour
{
    #region Variables
    [SerializeField]
    private float followDistance = 0.35f;

    private SpriteRenderer[] renderers;
    private Vector3 velocity;
    private Vector3 targetPosition;
    private Animator animator;
    private Transform cachedTransform;
    #endregion

    #region Setup
    void Awake()
    {
        cachedTransform = transform;

        animator = GetComponentInChildren<Animator>();

        renderers = GetComponentsInChildren<SpriteRenderer>(true);
        // Passed by ref, so the loop below works on whatever array this call leaves.
        Formula.UpdateRendererMaterial(ref renderers);

        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sortingLayerName = SortingLayerNames.WorldAssets;
        }

        Game.gameStream.EventsOfType<PlayerEvent>()
            .Where(e => e.type == PlayerEvent.EventType.TELEPORTED)
            .Subscribe(e =>
            {
                targetPosition = Game.instance.gameData.player.worldmap.position.Value;

                // Random offset whose length is at most followDistance, for example up to 0.35
                // units.
                Vector2 pos = UnityEngine.Random.insideUnitCircle * followDistance;
                cachedTransform.position = new Vector3(targetPosition.x + pos.x, targetPosition.y + pos.y, 0);

                for (int i = 0; i < renderers.Length; i++)
                {
                    // Sorting order comes from y, so objects lower on screen draw in front.
                    renderers[i].sortingOrder = Formula.GetSortingOrder(cachedTransform.position.y);
                }
            }).AddTo(this);
    }
    void Start()
    {
        Game.instance.gameData.system.IsAnimationPaused
            .Subscribe(v => {
                // Pausing sets the speed to 0 rather than disabling the animator.
                animator.speed = v ? 0 : 1;
            }).AddTo(this);
    }
    #endregion

    #region Events
    void Update()
    {
        Vector3 direction = Game.instance.gameData.player.worldmap.position.Value - cachedTransform.position;

        // Squared lengths avoid a square root: a distance of 0.5 gives 0.25, which exceeds 0.35² =
        // 0.1225.
        if (direction.sqrMagnitude > followDistance * followDistance)
        {
            Vector3 pos = cachedTransform.position;
            // Aims at the point followDistance short of the player; at a distance of 1.0 the
            // target is 0.65 along the direction.
            targetPosition = pos + direction.normalized * (direction.magnitude - followDistance);

            // velocity is kept between frames so the damping stays continuous, reaching the target
            // over roughly 0.25 seconds.
            Vector3 result = Vector3.SmoothDamp(pos, targetPosition, ref velocity, 0.25f);

            cachedTransform.position = result;

            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].sortingOrder = Formula.GetSortingOrder(result.y);
            }
        }
    }

    #endregion
}
