// Stand-in for Unity (UnityEngine): Canvas, CanvasGroup and RectOffset.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas : Behaviour
    {
        [SerializeField] private Camera m_Camera;
        [SerializeField] private int m_SortingOrder;

        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        /// <summary>
        /// Does nothing here; in Unity it runs pending canvas layout and rebuild updates.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public partial class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }

        // Whether every enabled group on go and above it has the flag (interactable, blocksRaycasts) set.
        internal static bool AllowedBy(GameObject go, Func<CanvasGroup, bool> flag)
        {
            // Checks every ancestor; Unity stops at a group with ignoreParentGroups set, a flag
            // this stub lacks.
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !flag(group)) return false;
            }
            return true;
        }
    }

    [Serializable]
    public partial class RectOffset
    {
        [SerializeField] private int m_Left, m_Right, m_Top, m_Bottom;

        public int left { get => m_Left; set => m_Left = value; }
        public int right { get => m_Right; set => m_Right = value; }
        public int top { get => m_Top; set => m_Top = value; }
        public int bottom { get => m_Bottom; set => m_Bottom = value; }
    }
}
