/*
 * Window subclass whose Initialize does nothing; when destroyed, it removes every click listener
 * from its leave button.
 */
using Database;
using UnityEngine;
using UnityEngine.UI;

namespace CatQuest.UI
{
    public class DungeonWindow : Window
    {
        [SerializeField] private Button m_LeaveButton = null;

        public override void Initialize(Game game)
        {
        }

        private void OnDestroy()
        {
            m_LeaveButton.onClick.RemoveAllListeners();
        }
    }
}
