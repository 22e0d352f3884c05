/*
 * Plays an Animator clip once per request. The Animator stays disabled from Awake until
 * PlayAnimation enables it and fires the Play trigger. When the end callback arrives, it runs the
 * stored action, and Reset then rewinds to the Empty state and disables the Animator again.
 */
using System;
using UnityEngine;

public class PlayOnceAnimation : MonoBehaviour {

    private Animator animator;

    private int playHash;
    private int emptyStateHash;
   
    Action onAnimationEnd;

    void Awake() {
        animator = GetComponent<Animator>();
        animator.enabled = false;

        // component setup
        playHash = Animator.StringToHash("Play");
        emptyStateHash = Animator.StringToHash("Empty");
    }

    public void PlayAnimation(Action onAnimationEnd = null) {
        animator.enabled = true;
        animator.SetTrigger(playHash);

        // Only one pending action is kept, so a second call before the clip ends replaces the
        // first.
        this.onAnimationEnd = onAnimationEnd;
    }

    // Callback from animation event
    void OnAnimationEnd() {
        if (onAnimationEnd != null) {
            onAnimationEnd();
        }

        Reset();
    }

    public void Reset() {
        animator.ResetTrigger(playHash);
        animator.Play(emptyStateHash, -1, 0f);
        animator.enabled = false;
    }
}
