/*
 * Fades every child sprite to transparent over 0.5 seconds when any collider enters this circle
 * trigger, and back to opaque when one exits. No layer filter is applied. Awake puts the object on
 * the GameTrigger layer and makes the collider a trigger.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(CircleCollider2D))]
public class HideSpriteTrigger : MonoBehaviour {
    private SpriteRenderer[] renderers;
    private CircleCollider2D collider;

    private void Awake() {
        gameObject.layer = LayerMask.NameToLayer("GameTrigger");
        renderers = GetComponentsInChildren<SpriteRenderer>();
        collider = GetComponent<CircleCollider2D>();
        collider.isTrigger = true;
    }

    private void OnTriggerEnter2D(Collider2D collider) {
        for (int i = 0; i < renderers.Length; i++) {
            renderers[i].DOFade(0f, 0.5f);
        }
    }

    private void OnTriggerExit2D(Collider2D collider) {
        for (int i = 0; i < renderers.Length; i++) {
            renderers[i].DOFade(1f, 0.5f);
        }
    }
}
