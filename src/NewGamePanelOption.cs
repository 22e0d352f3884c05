/*
 * One selectable row in the new-game panel: pointer enter, exit and click on its panel image are
 * raised again as C# events carrying this instance, and NewGamePanel listens to them. SetSelected
 * shows or hides the highlight by setting the panel alpha to 1 or 0 and toggling the gamepad hint.
 */
using System;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

public class NewGamePanelOption : MonoBehaviour {

	[SerializeField] private Image panel = null, icon = null;
	[SerializeField] private TextMeshProUGUI optionName = null, optionDescription = null;
	[SerializeField] private GamepadButton hint = null;

    public event Action<NewGamePanelOption> OnMouseOver;
    public event Action<NewGamePanelOption> OnMouseOut;
    public event Action<NewGamePanelOption> OnMouseClick;

	/// <summary>
	/// Fetched in Awake and read by GetSizeDelta.
	/// </summary>
	private RectTransform cachedTransform;

	void Awake()
	{
		cachedTransform = GetComponent<RectTransform>();
	}

	void Start()
	{
		panel.OnPointerEnterAsObservable().Subscribe(e => { if (OnMouseOver != null) OnMouseOver(this); });
		panel.OnPointerExitAsObservable().Subscribe(e => { if (OnMouseOut != null) OnMouseOut(this); });
		panel.OnPointerClickAsObservable().Subscribe(e => { if (OnMouseClick != null) OnMouseClick(this); });
	}

	public void SetName(string name)
	{
		optionName.text = name;
	}

	public void SetSelected(bool selected)
	{
		panel.SetAlpha(selected ? 1 : 0);
		hint.gameObject.SetActive(selected);
	}

	public Vector2 GetSizeDelta()
	{
		return cachedTransform.sizeDelta;
	}
}
