// Stand-in for Unity (UnityEngine): art assets (blank placeholders that keep their values).
namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public partial class Texture : Object
    {
        [SerializeField] int m_Width;
        [SerializeField] int m_Height;

        public Texture() { }

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public Vector2 texelSize => new Vector2(1f / width, 1f / height);
    }

    public partial class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { format = textureFormat; }

        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        // No image decoding here: the data is not read, and the call reports that nothing was loaded.
        public bool LoadImage(byte[] data) => false;
        /// <summary>
        /// Empty here; Unity uploads the texture's pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture() { }
        /// <summary>
        /// The depth argument is dropped, unlike Unity, which keeps it.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public partial class Sprite : Object
    {
        [SerializeField] Rect m_Rect;
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Vector2 m_Pivot;

        public Sprite() { }

        public Rect rect { get => m_Rect; set => m_Rect = value; }
        public Texture2D texture { get => m_Texture; set => m_Texture = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
    }

    public partial class Material : Object
    {
        [SerializeField] Color m_Color = Color.white;

        public Material() { }
        /// <summary>
        /// Only the name and color are copied; Unity copies the shader and every property.
        /// </summary>
        public Material(Material source) { name = source.name; m_Color = source.m_Color; }

        public Color color { get => m_Color; set => m_Color = value; }
    }

    public partial class AudioClip : Object
    {
        [SerializeField] float m_Length;

        public AudioClip() { }

        public float length { get => m_Length; set => m_Length = value; }
    }
}
