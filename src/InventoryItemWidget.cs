/*
 * Base inventory slot: it wraps a button and an item image, reports clicks and hover through
 * events, and hides itself when given no data. Subclasses override Initialize, SetSelected,
 * HandleClick and Reset to add item-specific visuals.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

using UniRx;
using UniRx.Triggers;

public class InventoryItemWidget : MonoBehaviour
{
    [SerializeField]
    Image m_BaseImage;
	public Image baseImage => m_BaseImage;

	[SerializeField]
	Button m_BaseButton;

	[SerializeField]
    Image m_ItemImage;

	public InventoryItemData data { get; private set; }

	public event Action<InventoryItemWidget> OnSelected;
    public event Action<InventoryItemWidget> OnMouseOver;
    public event Action<InventoryItemWidget> OnMouseOut;

    void Start()
    {
		// A click counts only as a press followed by a release, and each press waits for a single
		// release. The outer subscriptions are tied to this object's lifetime by AddTo.
		m_BaseButton.OnPointerDownAsObservable()
            .Subscribe(e => {
				m_BaseButton.OnPointerUpAsObservable()
					.Take(1)
					.Subscribe(e2 =>
					{
						HandleClick();
					});
            }).AddTo(this);

        m_BaseButton.OnPointerEnterAsObservable()
            .Subscribe(e =>
            {
                if (OnMouseOver != null)
                    OnMouseOver(this);
            }).AddTo(this);

		m_BaseButton.OnPointerExitAsObservable()
			.Subscribe(e =>
			{
                if (OnMouseOut != null)
                    OnMouseOut(this);
			}).AddTo(this);
    }

    public virtual void Initialize(InventoryItemData data)
	{
		// Null data hides the button and leaves the data property as it was.
		if (data == null)
		{
			SetEmpty();
			return;
		}

		this.data = data;

		m_BaseButton.gameObject.SetActive(true);
	}

    public void SetItemSprite(Sprite sprite, bool nativeSize=false, float scale=1)
	{
        m_ItemImage.sprite = sprite;
        if (nativeSize)
            m_ItemImage.SetNativeSize();
        // The scale is applied uniformly, after any native-size reset of the image rect.
        m_ItemImage.transform.localScale = Vector3.one * scale;
	}

	public void SetEmpty()
	{
		m_BaseButton.gameObject.SetActive(false);
	}

    public virtual void SetSelected(bool value)
    {
        m_BaseImage.color = value ? Color.grey : Color.white;
    }

    public virtual void HandleClick()
    {
        if (OnSelected != null)
            OnSelected(this);
    }

    public virtual void Reset()
    {

    }
}
