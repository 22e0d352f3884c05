/*
 * Swaps the button image to one sprite on enable and another on disable.
 */
using UnityEngine;

public class ToggleButton : IconButton
{
	public Sprite enabledSprite;
	public Sprite disabledSprite;

	protected override void OnEnable()
	{
		this.button.image.sprite = this.enabledSprite;
	}

	protected override void OnDisable()
	{
		this.button.image.sprite = this.disabledSprite;
	}
}
