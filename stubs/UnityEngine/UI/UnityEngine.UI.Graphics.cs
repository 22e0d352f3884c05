// Stand-in for Unity UI (UnityEngine.UI): Graphic, Image, RawImage, Text; they keep their values.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ICanvasElement { }

    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UIBehaviour, ICanvasElement
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Material material { get => m_Material; set => m_Material = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>
        /// Empty here; Unity's Image resizes its rect to the sprite's size.
        /// </summary>
        public virtual void SetNativeSize() { }
    }

    public abstract partial class MaskableGraphic : Graphic { }

    public partial class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public partial class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    public partial class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform => transform as RectTransform;
    }
}
