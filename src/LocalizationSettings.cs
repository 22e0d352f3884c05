using System.Collections.Generic;
using TMPro;
using UnityEngine;

// Per language, by index: code, icon, fonts, the Resources path of its strings CSV and the title sprite.
public class LocalizationSettings : ScriptableObject
{
    public List<string> LanguageCodes = new List<string>();
    public List<Sprite> LanguageIcons = new List<Sprite>();
    public List<TMP_FontAsset> PrimaryFonts = new List<TMP_FontAsset>();
    public List<TMP_FontAsset> SecondaryFonts = new List<TMP_FontAsset>();
    public List<string> TextData = new List<string>();
    public List<Sprite> TitleSprites = new List<Sprite>();
}
