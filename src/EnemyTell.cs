/*
 * Shows an enemy attack warning as two circles, scaling the inner one by a 0–1 progress value
 * relative to the outer range circle. Its sprites share one sorting layer and order, and are
 * hidden while the minimap is open, driven by player actions on the game event stream.
 */
using UnityEngine;
using UniRx;
using System;

public class EnemyTell : MonoBehaviour
{
    [SerializeField]
    private GameObject rangeCircle;

    [SerializeField]
    private GameObject durationCircle;

    [RangeReactiveProperty(0, 1)]
    public FloatReactiveProperty progress;

    private SpriteRenderer[] renderers;

    private void Awake()
    {
        // Includes inactive children so every sprite is sorted and toggled.
        renderers = this.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < renderers.Length; i++) {
            renderers[i].sortingLayerName = SortingLayerNames.WorldAssets;
            renderers[i].sortingOrder = SortingLayerOrder.EnemyTell;
        }
    }

    private void Start()
    {
        this.progress
            .Select(f => Mathf.Clamp01(f))
            .SubscribeWithState2(this.rangeCircle.transform, this.durationCircle.transform, (v, rangeTransform, durationTransform) => {
                // Example: progress 0.5 with a range scale of (4,4,1) gives the inner circle a
                // scale of (2,2,0.5).
                durationTransform.localScale = v * rangeTransform.localScale;
            });
        Game.gameStream.EventsOfType<PlayerAction>()
            .Where(a => a.type == PlayerAction.ActionType.OPEN_MINIMAP)
            .Subscribe(a => {
                for (int i = 0; i < renderers.Length; i++) {
                    renderers[i].enabled = false;
                }
            }).AddTo(this);
        Game.gameStream.EventsOfType<PlayerAction>()
            .Where(a => a.type == PlayerAction.ActionType.CLOSE_MINIMAP)
            .Subscribe(a => {
                for (int i = 0; i < renderers.Length; i++) {
                    renderers[i].enabled = true;
                }
            }).AddTo(this);
    }
}
