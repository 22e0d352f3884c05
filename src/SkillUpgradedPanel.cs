/*
 * Shows a skill's name, icon and new level with a bouncing arrow, and turns any left mouse press
 * into a UI_NEXT player action. Awake stores the arrow's starting position. Each SetData can then
 * kill the previous bounce and restart it from that same place.
 */
using UnityEngine;
using UnityEngine.Serialization;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class SkillUpgradedPanel : MonoBehaviour {

    /// Serialize fields

    [SerializeField] private Image panel;
    [SerializeField] private Image icon;
    [SerializeField] [FormerlySerializedAs("name")] private TextMeshProUGUI skillName;
    [SerializeField] private TextMeshProUGUI level;
    [SerializeField] private Image arrow;
    [SerializeField] private TextMeshProUGUI hint;

    /// Private variables

    private string equipSkillHintText;

    // Cached variables
    private Vector2 cachedArrowPosition;

    /// MonoBehaviour implementation

    void Awake() {
        equipSkillHintText = LocalizationManager.instance.GetString(StringKey.GNR_EQUIP_SKILL_HINT);
        cachedArrowPosition = arrow.rectTransform.anchoredPosition;
    }

    void Update() {
        if (Input.GetMouseButtonDown(0)) {  
            Game.gameStream.Publish(new PlayerAction { type = PlayerAction.ActionType.UI_NEXT });
        }
    }

    /// Class implementation

    public void SetData(Skill skill) {
        arrow.rectTransform.DOKill();
        arrow.rectTransform.anchoredPosition = cachedArrowPosition;
        // Bobs the arrow to a local y of -15 and back every 0.2 seconds, looping until the next
        // SetData kills it.
        arrow.rectTransform.DOLocalMoveY(-15f, 0.2f)
            .SetLoops(-1, LoopType.Yoyo);


        skillName.text = skill.data.name.ToString();

        icon.sprite = Game.instance.skillManager.GetSkillIcon(skill.data.skillId);

        var brownTextColor = Game.instance.staticGameData.values.typography.brownTextColor;
        var greenTextColor = Game.instance.staticGameData.values.typography.mediumGreenTextColor;

        // Writes the previous level first, one below skill.level (2 for a level-3 skill).
        // AnimateText is then given the new level and the brown and green colours.
        level.text = (skill.level - 1).ToString();
        AnimationUtils.AnimateText<int>(ref level, skill.level, 0.5f, 0.50f, 
                    brownTextColor, greenTextColor);
    }
}
