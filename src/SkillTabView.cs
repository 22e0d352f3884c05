/*
 * Shows details for the inventory skill widget chosen through SetSelectedEquipWidget: its name,
 * one headline number with a label, its description and an equip or unequip button. Pressing and
 * releasing the button publishes an unequip action for an equipped skill and an equip action
 * otherwise.
 */
using System.Text;
using DG.Tweening;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

public class SkillTabView : InventoryTabView 
{

    [SerializeField] private GameObject descGroup;
    [SerializeField] private TextMeshProUGUI skillName;
    [SerializeField] private TextMeshProUGUI description;
    [SerializeField] private Button equipButton;
    [SerializeField] private TextMeshProUGUI number;
    [SerializeField] private TextMeshProUGUI text;

    private InventorySkillWidget widget;
    private Sprite noSprite;
    private Sprite okSprite;

    /// <summary>
    /// Reused between refreshes and cleared by setting Length to 0 before each build.
    /// </summary>
    private StringBuilder sb = new StringBuilder();

    private static readonly string healFormat = "+{0}";
    private static readonly string dmgFormat = "{0}";
    private static readonly string buffFormat = "+{0}%";

    void Awake()
    {
        noSprite = SpriteLoader.Get("Sprites/ui", "UI_button_NO");
        okSprite = SpriteLoader.Get("Sprites/ui", "UI_button_OK");
    }

    void Start()
    {
        equipButton.OnPointerDownAsObservable().Subscribe(_ => 
        {
            equipButton.OnPointerUpAsObservable().Take(1).Subscribe(e2 => 
            {
                if (widget != null) {
                    // Releases are ignored while no widget is selected.
                    Game.gameStream.Publish(new SkillAction(){type = widget.isEquipped ? SkillAction.ActionType.INVENTORY_UNEQUIP_SKILL : SkillAction.ActionType.INVENTORY_EQUIP_SKILL, skill = Game.instance.skillManager.GetSkill(widget.data.id)});
                }
            });
        });
    }

    public void SetSelectedEquipWidget(InventorySkillWidget widget)
    {
        this.widget = widget;
        UpdateDescGroup();
    }

    private void UpdateDescGroup()
    {
        // A null widget hides the whole description group.
        bool visible = this.widget != null;
        this.descGroup.SetActive(visible);
        if (visible) {

            sb.Length = 0;
            Skill skill = Game.instance.skillManager.GetSkill(widget.data.id);
            this.skillName.text = skill.data.name.ToString();

            StaticSkillData_v2 data = skill.data;
            // Most branches break out at the first effect that yields a number; the trap branch's
            // break only leaves its inner loop, so the outer loop goes on.
            for (int i = 0; i < data.effects.Count; i++) {
                Effect effect = data.effects[i];
                if (effect is DamageEffect || effect is AstropawEffect) {
                    // Damage scales with magic: effectiveValue 150 and magic 20 give floor(150 *
                    // 0.01 * 20) = 30, and a result below 1, such as 0.3, is raised to 1.
                    int damage = Mathf.Max(1, Mathf.FloorToInt(effect.effectiveValue * 0.01f * Game.instance.gameData.player.combat.magic.Value));
                    sb.AppendFormat(dmgFormat, damage);
                    this.number.SetText(sb);
                    text.text = LocalizationManager.instance.GetString(StringKey.GNR_DMG);
                    break;
                } else if (effect is HealEffect) {
                    int healAmount = effect.effectiveValue;
                    sb.AppendFormat(healFormat, healAmount);
                    this.number.SetText(sb);
                    text.text = LocalizationManager.instance.GetString(StringKey.GNR_HP);
                    break;
                } else if (effect is TrapEffect) {
                    TrapEffect trapEffect = effect as TrapEffect;
                    // Looks inside the trap for its first damage effect and formats it like direct
                    // damage. Afterwards effect holds the last inner effect checked, and the
                    // stat-modifier test below sees that one.
                    for (int j = 0; j < trapEffect.effects.Count; j++) {
                        effect = trapEffect.effects[j];
                        if (effect is DamageEffect) {
                            int damage = Mathf.Max(1, Mathf.FloorToInt(effect.effectiveValue * 0.01f * Game.instance.gameData.player.combat.magic.Value));
                            sb.AppendFormat(dmgFormat, damage);
                            this.number.SetText(sb);
                            text.text = LocalizationManager.instance.GetString(StringKey.GNR_DMG);
                            break;
                        }
                    }
                }

                // Physical or magical buffs show as a percentage, so 25 becomes +25%, labelled
                // with the damage string.
                StatModifierEffect modifierEffect = effect as StatModifierEffect;
                if (modifierEffect != null) {

                    if (modifierEffect.stat == StatType.PhysicalBuff || modifierEffect.stat == StatType.MagicalBuff) {
                        sb.AppendFormat(buffFormat, modifierEffect.effectiveValue);
                        this.number.SetText(sb);
                        text.text = LocalizationManager.instance.GetString(StringKey.GNR_DMG);
                        break;
                    }
                }
            }
            this.description.text = Game.instance.skillManager.GetSkillDescription(skill);
            // An equipped skill gets the NO sprite for unequipping, and an unequipped one gets the
            // OK sprite.
            this.equipButton.image.sprite = widget.isEquipped ? noSprite : okSprite;
        }
    }

}
