// Stand-in for Unity UI (UnityEngine.UI): Selectable, Button, ScrollRect, layout and scaling components.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        // Unset, the target graphic is the object's own Graphic, as the Unity editor sets it.
        public Graphic targetGraphic { get => m_TargetGraphic != null ? m_TargetGraphic : GetComponent<Graphic>(); set => m_TargetGraphic = value; }
        public Image image { get => targetGraphic as Image; set => m_TargetGraphic = value; }
        public virtual bool IsInteractable() => m_Interactable && CanvasGroup.AllowedBy(gameObject, g => g.interactable);

        // Pointer state only changes the look (transitions).
        public virtual void OnPointerDown(PointerEventData eventData) { }
        /// <summary>
        /// Empty here, so no transition runs and the target graphic never changes color or sprite
        /// as it would in Unity.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public partial class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public partial class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick ??= new ButtonClickedEvent(); set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;

        /// <summary>
        /// Only the references are kept; no dragging, scrolling or clamping of content happens
        /// here, unlike Unity.
        /// </summary>
        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;

        public float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset m_Padding = new RectOffset();

        /// <summary>
        /// No child layout is computed here; Unity places children from the padding and their
        /// preferred sizes.
        /// </summary>
        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    [RequireComponent(typeof(RectTransform))]
    public partial class CanvasScaler : UIBehaviour
    {
        [SerializeField] private float m_ScaleFactor = 1f;

        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = value; }
    }
}
