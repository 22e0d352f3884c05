/*
 * A row of the modifier list showing one MewGameModifiers value. It raises OnMouseOver, OnMouseOut
 * and OnMouseClick, passing itself, when the pointer enters, leaves or clicks its panel. SetData
 * fills the row, SetSelected highlights it and ToggleCheckbox flips its check; a click only raises
 * the event and does not toggle the check.
 */
using System;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

// One Mew game modifier in MewGamePanel's list: icon, name, description and a checkbox.
public class ModifierScrollListItem : MonoBehaviour
{
    [SerializeField] private Image panel = null, icon = null;
    [SerializeField] private GameObject checkmark = null;
    [SerializeField] private TextMeshProUGUI modifierName = null, modifierDescription = null;

    public event Action<ModifierScrollListItem> OnMouseOver;
    public event Action<ModifierScrollListItem> OnMouseOut;
    public event Action<ModifierScrollListItem> OnMouseClick;

    public MewGameModifiers modifier { get; private set; }

    private bool m_Checked;

    void Start()
    {
        // These subscriptions end when this GameObject is destroyed, and an event with no
        // listeners is skipped.
        panel.OnPointerEnterAsObservable().Subscribe(e => { if (OnMouseOver != null) OnMouseOver(this); }).AddTo(this);
        panel.OnPointerExitAsObservable().Subscribe(e => { if (OnMouseOut != null) OnMouseOut(this); }).AddTo(this);
        panel.OnPointerClickAsObservable().Subscribe(e => { if (OnMouseClick != null) OnMouseClick(this); }).AddTo(this);
    }

    public void SetData(MewGameModifiers modifier)
    {
        this.modifier = modifier;
        icon.sprite = MewGameManager.Instance.GetModifierIcon(modifier);
        modifierName.text = MewGameManager.Instance.GetModifierName(modifier);
        modifierDescription.text = MewGameManager.Instance.GetModifierDesc(modifier);
        // The checked state is kept across SetData, so a refilled row shows its earlier check.
        checkmark.SetActive(m_Checked);
    }

    public void SetSelected(bool selected)
    {
        panel.SetAlpha(selected ? 1 : 0);
    }

    public void ToggleCheckbox()
    {
        m_Checked = !m_Checked;
        checkmark.SetActive(m_Checked);
    }

    public bool IsChecked()
    {
        return m_Checked;
    }

    public Vector2 GetSizeDelta()
    {
        return GetComponent<RectTransform>().sizeDelta;
    }
}
