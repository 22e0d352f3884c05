/*
 * Shows a quest-complete panel with experience and gold rewards and plays its Animator sequence.
 * SetData hides each reward entry whose amount is zero or less. PlayAnimation rewinds to the Empty
 * state before firing Play, so the sequence restarts from the beginning. OnAnimationEnd runs the
 * stored action but leaves the Animator where it stopped.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class QuestCompletePanel : MonoBehaviour {

    /// Serialize fields

    [SerializeField] private Image stamp;
    [SerializeField] private IconText exp;
    [SerializeField] private IconText gold;

    /// Private variables

    private Animator animator;

    // State hash values
    private int playHash;

    // Events
    Action onAnimationEnd;

    /// MonoBehaviour implementation

    void Awake() {
        animator = GetComponent<Animator>();

        playHash = Animator.StringToHash("Play");
    }

    /// Class implementation

    public void SetData(int exp, int gold) {
        this.exp.gameObject.SetActive(exp > 0);
        this.exp.SetText(exp.ToString());

        this.gold.gameObject.SetActive(gold > 0);
        this.gold.SetText(gold.ToString());
    }

    public void PlayAnimation(Action onAnimationEnd = null) {
        animator.Play("Empty", -1, 0f);
        animator.SetTrigger(playHash);

        this.onAnimationEnd = onAnimationEnd;
    }

    private void OnAnimationEnd() {
        if (onAnimationEnd != null) {
            onAnimationEnd();
        }
    }
}
