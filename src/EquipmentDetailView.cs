/*
 * Shows how each of four stats (health, attack, defense and magic) would change if the selected
 * equipment replaced whatever is equipped in the same slot. Gains are shown green with a plus
 * sign, losses red, and unchanged stats are hidden. It also keeps the lives counter current
 * through a subscription, and shows the counter group only while the NineLives modifier is active.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;

public class EquipmentDetailView : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI hp;

	[SerializeField]
	private TextMeshProUGUI atk;

	[SerializeField]
	private TextMeshProUGUI def;

    [SerializeField]
    private TextMeshProUGUI mag;

    Color textColorPos, textColorNeg;

	private TextMeshProUGUI[] texts;

    [SerializeField]
    private CanvasGroup nineLivesGroup;

    [SerializeField]
    private TextMeshProUGUI lifeCounter;

    void Awake()
    {
        // This order fixes the stat index used by SetData: 0 health, 1 attack, 2 defense, 3 magic.
        texts = new TextMeshProUGUI[] { hp, atk, def, mag };
        textColorPos = Game.instance.staticGameData.values.typography.mediumGreenTextColor;
        textColorNeg = Game.instance.staticGameData.values.typography.redTextColor;
    }

    void Start() {
        Game.instance.gameData.mew.livesLeft.Subscribe(v => {
            lifeCounter.text = v.ToString();
        }).AddTo(this);
    }

	public void SetData(Equipment selectedEquip)
	{
        nineLivesGroup.alpha = MewGameManager.Instance.IsModifierActive(MewGameModifiers.NineLives) ? 1 : 0;
        if (selectedEquip == null)
        {
            for (int i = 0; i < 4; i++) {
                texts[i].gameObject.SetActive(false);
            }
            return;
        }

		int[] values = new int[4];

        int[] equipped = Game.instance.gameData.player.equipment.equipped;
		// The equipped array is indexed by part type and holds an equipment index, or -1 for an
		// empty slot.
		int idx = equipped[(byte)selectedEquip.staticData.partType];

        if (idx != -1)
        {
            Equipment equippedItem = Game.instance.equipmentManager.GetEquipment(idx);
            // Example: a selected attack of 12 against an equipped attack of 8 gives +4, shown
            // green.
            values[0] = selectedEquip.health - equippedItem.health;
            values[1] = selectedEquip.attack - equippedItem.attack;
            values[2] = selectedEquip.defense - equippedItem.defense;
            values[3] = selectedEquip.magic - equippedItem.magic;
        }
        else
        {
            values[0] = selectedEquip.health;
            values[1] = selectedEquip.attack;
            values[2] = selectedEquip.defense;
            values[3] = selectedEquip.magic;
        }

		for(int i = 0; i < 4; i++)
		{
			int val = values[i];
			TextMeshProUGUI t = texts[i];

            // Rows with no difference are hidden, so their stale text and color are never seen.
            t.gameObject.SetActive(val != 0);

			if(val > 0)   
			{
				t.color = textColorPos;
                t.text = string.Format("+{0}", val);
			}
			else if(val < 0)
			{
                t.color = textColorNeg;
                t.text = string.Format("{0}", val);
			}
   		}
   	}	
}
