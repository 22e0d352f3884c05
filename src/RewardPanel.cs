/*
 * Shows a reward banner with an icon, a title and up to three amounts, and its button publishes a
 * UI_YES player action. Awake loads the icons in the same order that SetData builds its amounts.
 * Index i therefore pairs each amount with the icon and the iconTexts entry at that index.
 */
using System;
using System.Collections.Generic;
using UniRx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RewardPanel : MonoBehaviour {

    /// Serialize fields

    [SerializeField] private Image bannerIcon;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private List<IconText> iconTexts;
    [SerializeField] private Button button;

    /// Private variables

    private Sprite[] icons;

    /// MonoBehaviour methods

    void Awake() {
        icons = new Sprite[3] {
                            SpriteLoader.Get("Sprites/ui", "UI_iconGold"),
                            SpriteLoader.Get("Sprites/ui", "UI_iconAttack"),
                            SpriteLoader.Get("Sprites/ui", "UI_iconGem")};
    }

    void Start() {
        button.OnClickAsObservable().Subscribe(_ => Game.gameStream
                .Publish(new PlayerAction { type = PlayerAction.ActionType.UI_YES }));
    }

    /// Class methods

    public void SetBannerIcon(Sprite icon) {
        this.bannerIcon.sprite = icon;
    }

    public void SetTitle(string title) {
        this.title.text = title;
    }

    public void SetData(int gold, int exp, int gem) {
        var amounts = new int[3] {gold, exp, gem};

        // Needs at least three iconTexts entries. Entries with zero or negative amounts are
        // hidden, but they are still filled in.
        for (int i=0; i<3; i++) {
            var iconText = iconTexts[i];
            iconText.gameObject.SetActive(amounts[i] > 0);
            iconText.Set(icons[i], amounts[i].ToString());
        }
    }
}
