// Stand-in for Unity (UnityEngine): renderers (they keep their values; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        static readonly List<string> s_SortingLayers = new List<string> { "Default" };

        [SerializeField] bool m_Enabled = true;
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] int m_SortingOrder;
        [SerializeField] Material m_SharedMaterial;
        [SerializeField] Bounds m_Bounds;
        bool m_OwnsMaterial;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value ?? "Default"; }

        public int sortingLayerID
        {
            get
            {
                // Any unknown layer name is added to the list on first read, and the ID is its
                // index in that list. Unity does not add sorting layers this way.
                if (!s_SortingLayers.Contains(m_SortingLayerName)) s_SortingLayers.Add(m_SortingLayerName);
                return s_SortingLayers.IndexOf(m_SortingLayerName);
            }
            set { m_SortingLayerName = value >= 0 && value < s_SortingLayers.Count ? s_SortingLayers[value] : "Default"; }
        }

        public Material sharedMaterial
        {
            get => m_SharedMaterial;
            set { m_SharedMaterial = value; m_OwnsMaterial = false; }
        }

        // As Unity: reading material gives this renderer its own copy of the shared one.
        public Material material
        {
            get
            {
                if (!m_OwnsMaterial)
                {
                    m_SharedMaterial = m_SharedMaterial != null ? new Material(m_SharedMaterial) : new Material();
                    m_OwnsMaterial = true;
                }
                return m_SharedMaterial;
            }
            set { m_SharedMaterial = value; m_OwnsMaterial = true; }
        }

        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
    }

    public partial class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] Transform[] m_Bones = new Transform[0];

        public Transform[] bones { get => m_Bones; set => m_Bones = value ?? new Transform[0]; }
    }

    public partial class LineRenderer : Renderer { }
}
