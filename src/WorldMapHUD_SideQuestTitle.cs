/*
 * Shows this object only while the player is on a side quest, and sets its text to the current
 * side quest's title each time it turns on.
 */
using TMPro;
using UniRx;
using UnityEngine;

public class WorldMapHUD_SideQuestTitle : MonoBehaviour
{
    #pragma warning disable 0649, 0169

    [SerializeField]
    private TextMeshProUGUI title;

    #pragma warning restore 0169, 0649

    private void Start()
    {
        // Deactivating the object does not end this subscription, because AddTo ties it to
        // destruction, so it can turn the object back on later.
        Game.instance.gameData.player.quest.isOnSideQuest.Subscribe(v => 
        {
            this.gameObject.SetActive(v);
            if (v)
            {
                this.title.text = Game.instance.gameData.player.quest.currentSideQuest.title.ToString();
            }
        }).AddTo(this);
    }
}
