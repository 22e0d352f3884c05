/*
 * Plays a squash-and-stretch on the object and a rustle sound when something enters its edge
 * trigger. This happens at most once until an exit clears the entered flag.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UniRx;

[RequireComponent(typeof(EdgeCollider2D))]
public class TreeShakeTrigger : GameTrigger {
    private EdgeCollider2D edgeCollider;
    private Transform rendererTransform;
    private Vector3 cachedScale;
    private bool entered;
    private string sfx_rustle;

    protected override void Awake() {
        gameObject.layer = LayerMask.NameToLayer("GameTrigger");
        edgeCollider = GetComponent<EdgeCollider2D>();
        edgeCollider.isTrigger = true;
        // The object's own transform is scaled, and cachedScale is the rest pose that every tween
        // returns to.
        rendererTransform = transform;
        cachedScale = rendererTransform.localScale;
        sfx_rustle = "sfx_rustle";
    }

    public override void OnEnter() {
        if (entered) return;
        
        entered = true;
        rendererTransform.DOKill();
        // Example: a rest scale of (1,1,1) goes to (1.05,0.95,1), then (0.95,1.05,1), then back,
        // at 0.1 seconds per step.
        Vector3 scaleTo0 = new Vector3(cachedScale.x * 1.05f, cachedScale.y * 0.95f, cachedScale.z);
        Vector3 scaleTo1 = new Vector3(cachedScale.x * 0.95f, cachedScale.y * 1.05f, cachedScale.z);
        Sequence seq = DOTween.Sequence();
        seq.Append(rendererTransform.DOScale(scaleTo0, 0.1f));
        seq.Append(rendererTransform.DOScale(scaleTo1, 0.1f));
        seq.Append(rendererTransform.DOScale(cachedScale, 0.1f));
        // Restores the rest scale whenever the sequence is killed.
        seq.OnKill(() => {
            rendererTransform.localScale = cachedScale;
        });
        Game.instance.audioManager.PlayEffect(sfx_rustle);
    }

    public override void OnExit() {
        entered = false;
    }

}
