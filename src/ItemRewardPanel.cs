/*
 * Displays an equipment reward: the item's sprite, name and level, plus four stat entries in the
 * fixed order defense, health, attack, magic. That order matches the icons loaded in Awake.
 * SetData computes each stat with Formula.GetStatValue using the configured equipment multiplier.
 * When the level equals prevLevel, it shows the values directly. Otherwise it shows the
 * previous-level values and animates them, and the level number, to the current ones. Clicks
 * publish UI_NEXT.
 */
using CatQuest.Data.Static;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ItemRewardPanel : MonoBehaviour {

	[SerializeField] private TextMeshProUGUI itemName;
	[SerializeField] private Image itemImage;
	[SerializeField] private TextMeshProUGUI itemLevel;
	[SerializeField] private Image panel;
	[SerializeField] private Image arrow;
	/// <summary>
	/// Needs at least four entries; entry i shows the stat and icon at index i.
	/// </summary>
	[SerializeField] private List<IconText> iconTexts;

	private Sprite[] icons;

	private Equipment equipment;

	private float equipmentStatMultiplier;

	[SerializeField] private TextMeshProUGUI hint;

	void Awake() {
		icons = new Sprite[4] {
			SpriteLoader.Get("Sprites/ui", "UI_statDef"),
			SpriteLoader.Get("Sprites/ui", "UI_statHeart"),
			SpriteLoader.Get("Sprites/ui","UI_statDamage"),
			SpriteLoader.Get("Sprites/ui", "UI_statMagic"),
		};

		equipmentStatMultiplier = Game.instance.staticGameData.values.playerStats.equipmentStatMultiplier;
	}

	void Start() {

		var stream = Game.gameStream;

		// The arrow bobs continuously from Start onward.
		arrow.rectTransform
			.DOLocalMoveY(-15, 0.2f)
			.SetLoops(-1, LoopType.Yoyo);
	}

	void Update() {
		if(Input.GetMouseButtonDown(0)) {
			Game.gameStream.Publish(new PlayerAction() { type = PlayerAction.ActionType.UI_NEXT });
		}
	}

	public void SetData(Equipment equipment) {

		// Equal levels show the item's current stats as they are; any difference takes the
		// animated branch from prevLevel to the current level.
		if (equipment.level.Value == equipment.prevLevel) {

			var staticData = equipment.staticData;
			itemImage.sprite = SpriteLoader.Get("Sprites/player", staticData.GetFirstSpriteName());
			itemName.text = staticData.name;
			itemImage.SetAlpha(0.0f);
			itemImage.DOFade(1.0f, 0.5f);

			itemName.alpha = 0.0f;
			itemName.DOFade(1.0f, 0.5f);

			int[] stats = new int[4] {
				Formula.GetStatValue(staticData.stats.defense, equipmentStatMultiplier, equipment.level.Value),
				Formula.GetStatValue(staticData.stats.health, equipmentStatMultiplier, equipment.level.Value),
				Formula.GetStatValue(staticData.stats.attack, equipmentStatMultiplier, equipment.level.Value),
				Formula.GetStatValue(staticData.stats.magic, equipmentStatMultiplier, equipment.level.Value),
			};

			var textColor = Game.instance.staticGameData.values.typography.brownTextColor;

			itemLevel.color = textColor;
			itemLevel.text = equipment.level.Value.ToString();

			for (int i = 0; i < 4; i++) {
				var item = iconTexts[i];
				// Stats that compute to zero are hidden.
				item.gameObject.SetActive(stats[i] != 0);
				item.SetIcon(icons[i]);
				item.SetTextColor(textColor);
				item.SetText(stats[i].ToString());
			}

		} else {

			var staticData = equipment.staticData;
			itemImage.sprite = SpriteLoader.Get("Sprites/player", staticData.GetFirstSpriteName());
			itemName.text = staticData.name;
			itemImage.SetAlpha(0.0f);
			itemImage.DOFade(1.0f, 0.5f);

			itemName.alpha = 0.0f;
			itemName.DOFade(1.0f, 0.5f);

			int[] statsPrev = new int[4] {
				Formula.GetStatValue(staticData.stats.defense, equipmentStatMultiplier, equipment.prevLevel),
				Formula.GetStatValue(staticData.stats.health, equipmentStatMultiplier, equipment.prevLevel),
				Formula.GetStatValue(staticData.stats.attack, equipmentStatMultiplier, equipment.prevLevel),
				Formula.GetStatValue(staticData.stats.magic, equipmentStatMultiplier, equipment.prevLevel),
			};

			int[] stats = new int[4] {
				Formula.GetStatValue(staticData.stats.defense, equipmentStatMultiplier, equipment.level.Value),
				Formula.GetStatValue(staticData.stats.health, equipmentStatMultiplier, equipment.level.Value),
				Formula.GetStatValue(staticData.stats.attack, equipmentStatMultiplier, equipment.level.Value),
				Formula.GetStatValue(staticData.stats.magic, equipmentStatMultiplier, equipment.level.Value),
			};

			var textColor = Game.instance.staticGameData.values.typography.brownTextColor;
			var positiveColor = Game.instance.staticGameData.values.typography.mediumGreenTextColor;
			var negativeColor = Game.instance.staticGameData.values.typography.redTextColor;

			for (int i = 0; i < 4; i++) {
				var item = iconTexts[i];
				item.gameObject.SetActive(stats[i] != 0);
				item.SetIcon(icons[i]);
				item.SetText(statsPrev[i].ToString());
				// Each entry starts at its previous value and animates to the new one, passing
				// brown as the base color and red as the highlight for a negative new value, green
				// otherwise.
				item.SetTextAnimated(stats[i].ToString(), 0.5f, textColor, (stats[i]<0) ? negativeColor : positiveColor);
			}

			// The level text starts at the previous level so AnimateText can count it up to the
			// current value.
			itemLevel.text = equipment.prevLevel.ToString();
			AnimationUtils.AnimateText(ref itemLevel, equipment.level.Value, 0.5f, 0.5f, textColor, positiveColor);
		}
	}

}
