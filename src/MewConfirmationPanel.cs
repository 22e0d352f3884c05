/*
 * Fills a confirmation dialog with the number of enabled modifiers and one icon for each enabled
 * modifier flag. It then passes the title and confirmation text to the base SetData with yes/no
 * buttons.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class MewConfirmationPanel : ConfirmationPanel
{
    [SerializeField]
	private TextMeshProUGUI modifierCount;

	[SerializeField]
	private Image[] modifierIcons;

	[SerializeField]
	private GameObject modifierIconGroup;

	public void SetData(string title, MewGameModifiers modifiers, string confirmation)
	{
		var count = MewGameManager.Instance.GetNumberOfEnabledModifiers(modifiers);

        modifierCount.font = LocalizationManager.instance.GetPrimaryFont(
        LocalizationManager.instance.currentLanguage);
        // For these five languages the count is wrapped in a size-60 rich-text tag, and other
        // languages show it at normal size.
        if (string.Equals(LocalizationManager.instance.currentLanguage, LanguageCode.English)
        || string.Equals(LocalizationManager.instance.currentLanguage, LanguageCode.French)
        || string.Equals(LocalizationManager.instance.currentLanguage, LanguageCode.Italian)
        || string.Equals(LocalizationManager.instance.currentLanguage, LanguageCode.German)
        || string.Equals(LocalizationManager.instance.currentLanguage, LanguageCode.Spanish))  { 
        		modifierCount.text = string.Format("{0} x <size=60>{1}</size>", LocalizationManager.instance.GetString(StringKey.MEW_PANEL_TITLE), count);
		}
		else  {
		modifierCount.text = string.Format("{0} x {1}", LocalizationManager.instance.GetString(StringKey.MEW_PANEL_TITLE), count);
		}	

		// The icon row is hidden when no modifiers are enabled.
		modifierIconGroup.SetActive(count > 0);

		for(var i = 0; i < modifierIcons.Length; i++)
		{
			// Icon slot i maps to flag bit i, so slot 0 is 1 and slot 2 is 4, and the array must
			// follow the flag order. Every slot gets its sprite, but only enabled ones are shown.
			var modifier = (MewGameModifiers)(1 << i);

			modifierIcons[i].sprite = MewGameManager.Instance.GetModifierIcon(modifier);
			modifierIcons[i].gameObject.SetActive(MewGameManager.Instance.IsModifierEnabled(modifiers, modifier));
		}

		SetData(title, confirmation, Buttons.YES_NO);
	}
}
