/*
 * Shows one equipped skill as an orb that fills with rage. Clicking publishes a USE SkillAction
 * for the bound skill. RAGE_GENERATED and USED skill events refresh the fill. UpdateButton binds a
 * skill, or hides the orb for null.
 */
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class SkillOrb : MonoBehaviour {
    private Skill skill;

    [SerializeField] private Button button;
    [SerializeField] private RectMask2D mask;
    [SerializeField] private Image image;

    void Awake() {
        image = gameObject.GetComponent<Image>();
        mask = gameObject.GetComponentInChildren<RectMask2D>();
        button = mask.gameObject.GetComponentInChildren<Button>();
    }

    void Start() {
        var stream = Game.gameStream;
        button.OnClickAsObservable().Subscribe(
            _ => {
                if (skill == null) return;
                stream.Publish(new SkillAction() {
                    type = SkillAction.ActionType.USE,
                    skill = skill
                });
            }
        );

        // AddTo(this) ends the event subscription when the orb is destroyed.
        stream.EventsOfType<SkillEvent>()
              .Where(e => e.type == SkillEvent.EventType.RAGE_GENERATED
                          || e.type == SkillEvent.EventType.USED)
              .Subscribe(e => { UpdateButtonRage(); }).AddTo(this);
    }

    public void UpdateButton(Skill skill) {
        this.skill = skill;
        gameObject.SetActive(skill != null);

        if (skill != null) {
            button.image.sprite = Game.instance.skillManager.GetSkillIcon(skill.data.iconId);
            image.sprite = Game.instance.skillManager.GetSkillIcon(skill.data.iconId);
            image.color = new Color(0.3f, 0.3f, 0.3f);

            UpdateButtonRage();
        }
    }

    public void UpdateButtonRage() {
        if (skill != null) {
            // The button is clickable only once rage reaches the cost. pct is rage over cost, so 5
            // of 10 gives 0.5 and the mask tweens to 1 plus half the button's height.
            button.interactable = skill.rage >= skill.data.rageCost;
            var pct = (float) skill.rage / skill.data.rageCost;

            var orig = button.GetComponent<RectTransform>().sizeDelta;
            mask.rectTransform.DOSizeDelta(new Vector2(orig.x, 1 + (pct * orig.y)), 0.25f);
        }
    }
}
