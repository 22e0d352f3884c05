/*
 * Window for the world map, holding a dungeon button, stat labels and two buttons for adding to HP
 * or damage. Initialize wires the HP button to ClickAddStat with index 0 and the damage button
 * with index 1, then calls RefreshStats. OnDestroy removes every listener from the three buttons.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CatQuest.UI
{
    public class WorldMapWindow : Window
    {
        #pragma warning disable 0649, 0109

        [SerializeField]
        private Button m_DungeonButton;
        [SerializeField]
        private Text m_LevelUpText;
        [SerializeField]
        private Text m_PointsText;
        [SerializeField]
        private Text m_LevelText;
        [SerializeField]
        private Text m_HpText;
        [SerializeField]
        private Text m_DmgText;
        [SerializeField]
        private Button m_AddHpButton;
        [SerializeField]
        private Button m_AddDmgButton;

        #pragma warning restore 0109, 0649

        /// <summary>
        /// Unity's null check skips buttons that are unassigned or already destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (this.m_DungeonButton)
            {
                this.m_DungeonButton.onClick.RemoveAllListeners();
            }
            if (this.m_AddHpButton)
            {
                this.m_AddHpButton.onClick.RemoveAllListeners();
            }
            if (this.m_AddDmgButton)
            {
                this.m_AddDmgButton.onClick.RemoveAllListeners();
            }
        }

        public override void Initialize(Game game)
        {
            this.m_AddHpButton.onClick.AddListener(() => this.ClickAddStat(0));
            this.m_AddDmgButton.onClick.AddListener(() => this.ClickAddStat(1));
            this.RefreshStats();
        }

        private void ClickAddStat(int index)
        {

        }

        private void RefreshStats()
        {

        }
    }
}
