/*
 * Plays a two-stage skill upgrade animation and turns any left mouse press into a UI_NEXT player
 * action. ShowUpgradeAnimation shows the icon and fires Appear. The OnAppeared callback raises its
 * event and fires Open. OnOpened raises its own event and then runs the stored completion action.
 * Reset rewinds the Animator to the Empty state and hides the icon again.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class SkillAnimPanel : MonoBehaviour {

    /// Serialize fields

    [SerializeField] private Image panel;
    [SerializeField] private Animator animator;
    [SerializeField] private Image icon;

    /// Private variables

    private int appearTriggerHash;
    private int openTriggerHash;

    private Action onComplete;

    private string emptyState = "Empty";

    /// Events

    public event Action onAppearedEvent;
    public event Action onOpenedEvent;

    /// MonoBehaviour implementation

    void Awake() {
        appearTriggerHash = Animator.StringToHash("Appear");
        openTriggerHash = Animator.StringToHash("Open");
        icon.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs every frame while the component is enabled, so a click anywhere on screen advances the
    /// flow, not only clicks on this panel.
    /// </summary>
    void Update() {
        if (Input.GetMouseButtonDown(0)) {  
            Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_NEXT });
        }
    }

    /// Class implementation

    public void SetData(Skill skill) {
        icon.sprite = Game.instance.skillManager.GetSkillIcon(skill.data.skillId);
        // Sizes the icon to the sprite's native pixel rectangle.
        icon.rectTransform.sizeDelta = icon.sprite.rect.size;
    }

    public void ShowUpgradeAnimation(Action onComplete = null) {
        animator.SetTrigger(appearTriggerHash);
        icon.gameObject.SetActive(true);

        this.onComplete = onComplete;
    }

    public void Reset() {
        animator.Play(emptyState, -1, 0f);
        icon.gameObject.SetActive(false);
    }

    // Callback from animation event
    public void OnAppeared() {
        if (onAppearedEvent != null) {
            onAppearedEvent();
        }

        animator.SetTrigger(openTriggerHash);
    }

    // Callback from animation event
    public void OnOpened() {
        if (onOpenedEvent != null) {
            onOpenedEvent();
        }

        if (onComplete != null) {
            onComplete();
        }
    }
}
