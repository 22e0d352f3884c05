/*
 * One equipped-skill slot. It shows a skill icon or an empty-slot image, pulses while selectable,
 * and raises OnSelect when its icon is pressed and released.
 */
using DG.Tweening;
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

public class SkillDetailSlotWidget : MonoBehaviour
{
    [SerializeField] private Image ring;
    [SerializeField] private Image icon;
    [SerializeField] private Image hint;


    public event Action<SkillDetailSlotWidget> OnSelect;

    public Skill skill { get; private set; }

    private Sprite baseSlotImage;

    public bool isSelectable { get; private set; }

    private void Awake()
    {
        baseSlotImage = SpriteLoader.Get("Sprites/ui", "UI_skill_empty");
        isSelectable = false;
        // Each pointer down sets up a one-shot pointer-up listener, so OnSelect fires once per
        // press-and-release pair.
        icon.OnPointerDownAsObservable().SubscribeWithState(this, (e, widget) => 
        {
            widget.icon.OnPointerUpAsObservable().Take(1).Subscribe(e2 => 
            {
                widget.OnSelect?.Invoke(widget);
            });
        });
    }

    public void SetSelectable(bool selectable)
    {
        isSelectable = selectable;
        if (selectable) {
            // Running tweens are killed first so an earlier loop or fade does not fight the new
            // one.
            ring.transform.DOKill();
            icon.transform.DOKill();
            // The infinite yoyo loop pulses the scale between its current value and 1.1 every 0.5
            // s.
            ring.transform.DOScale(1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
            icon.transform.DOScale(1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
            hint.DOKill();
            hint.DOFade(1f, 0.25f);
        } else {
            ring.transform.DOKill();
            icon.transform.DOKill();
            // When not selectable, the scale eases back to 1 and the hint dims to 40% alpha.
            ring.transform.DOScale(1f, 0.5f).SetEase(Ease.InSine);
            icon.transform.DOScale(1f, 0.5f).SetEase(Ease.InSine);
            hint.DOKill();
            hint.DOFade(0.4f, 0.25f);
        }
    }

    public void SetData(Skill skill)
    {
        this.skill = skill;
        if (skill != null) {
            icon.sprite = Game.instance.skillManager.GetSkillIcon(skill.data.id);
        } else {
            icon.sprite = baseSlotImage;
        }
    }

}
