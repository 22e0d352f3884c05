/*
 * Singleton that loads one language's strings from CSV text data, hands them out by id, and keeps
 * bound TextMeshPro texts and fonts in step when the language changes. The chosen language is
 * stored in PlayerPrefs under "Language" and restored in Awake. The settings' LanguageCodes list
 * is the index into parallel lists of text files, fonts, icons and title sprites, and an unknown
 * code falls back to index 0. SetLanguage reloads strings, refreshes bindings, raises
 * OnLanguageChanged and sets the font fallback tables.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{
    [SerializeField]
    private TMP_FontAsset primaryFontAsset;
    [SerializeField]
    private TMP_FontAsset secondaryFontAsset;
    [SerializeField]
    private LocalizationSettings defaultLocalizationSettings;
    [SerializeField]
    private LocalizationSettings telsalorLocalizationSettings;
    
    public static LocalizationManager instance;
    public event Action OnLanguageChanged;
    
    private string selectedLanguage;

    /// <summary>
    /// One-element lists reused as the font assets' fallback tables; SetLanguage swaps the element
    /// and assigns the list again.
    /// </summary>
    private List<TMP_FontAsset> primaryFallback = new List<TMP_FontAsset>() { null };
    private List<TMP_FontAsset> secondaryFallback = new List<TMP_FontAsset>() { null };

    private Dictionary<string, string> strings = new Dictionary<string, string>();
    private List<Dictionary<string, string>>languageSelectStrings = new List<Dictionary<string, string>>();

    /// <summary>
    /// Bindings are kept so UpdateBoundStrings can rewrite each text after a language change.
    /// </summary>
    private List<TMPBinding> bindings = new List<TMPBinding>();
    /// <summary>
    /// Scratch list for destroyed texts, cleared after each update pass.
    /// </summary>
    private List<TMPBinding> invalidBindings = new List<TMPBinding>();
    
    #region properties

    public List<string> SupportedLanguages
    {
        get {
            // Codes in this list line up by index with TextData, PrimaryFonts, SecondaryFonts,
            // LanguageIcons and TitleSprites.
            return localizationSettings.LanguageCodes;
        }
    }    

    private LocalizationSettings localizationSettings {
        // Every lookup goes through this property, which returns defaultLocalizationSettings.
        get { return defaultLocalizationSettings; }
    }

    public string currentLanguage
    {
        get {
            if (selectedLanguage == null) {
                // Falls back to the first listed code only when nothing has been selected yet.
                selectedLanguage = localizationSettings.LanguageCodes[0];
            }
            return selectedLanguage;
        }
    }

    public Sprite currentLanguageGlyph
    {
        get {
            // Uses the field directly; a null code gives index -1 and so the first icon.
            return GetLanguageSprite(selectedLanguage);
        }
    }

    private class TMPBinding
    {
        public TMP_Text tmp;
        public string id;
        public FontType fontType;
    }
    #endregion
    
    #region public methods

    private void Awake()
    {
        instance = this;

        selectedLanguage = PlayerPrefs.GetString("Language");
        // A stored code is used only if it is non-empty and listed; otherwise English is used, not
        // the first listed code.
        if (!string.IsNullOrEmpty(selectedLanguage) && localizationSettings.LanguageCodes.IndexOf(selectedLanguage) != -1) {
            LoadStrings(selectedLanguage);
        }
        else {
            selectedLanguage = LanguageCode.English;
            LoadStrings(selectedLanguage);
        }
    }

    private void LoadStrings(string languageCode)
    {
        // Cleared first so a reload keeps no strings from the previous language.
        strings.Clear();

        int index = localizationSettings.LanguageCodes.IndexOf(languageCode);
        if (index < 0) {
            index = 0;
        }

        // Each row is read through an "id" column and a column named by the language code.
        var rows = CSVReader.Read(localizationSettings.TextData[index]);
        for (int i = 0, length = rows.Count; i < length; i++) {
            var row = rows[i];
            var rowId = (string)row["id"];

            try {
                // Add throws on a duplicate id; that row, or any row whose read throws, is logged
                // and skipped, so the first value for an id wins.
                strings.Add(rowId, (string)row[languageCode]);
            }
            catch (Exception e) {
                Debug.LogErrorFormat("LocalizationManager::LoadStringsFromFile id: {0}, msg: {1}" , rows[i]["id"], e.ToString());
                continue;
            }
        }        
    }

    public string GetString(string id)
    {
        string value = null;
        // A missing id gives null, which Bind and UpdateBoundStrings write into the text as is.
        return strings.TryGetValue(id, out value) ? value : null;
    }

    public void SetLanguage(string languageCode)
    {
        if(localizationSettings.LanguageCodes.Contains(languageCode))
        {                    
            // Strings, bindings and listeners are refreshed only on an actual change, but the
            // preference is saved and the fallback fonts are set on every call with a supported
            // code.
            if (selectedLanguage != languageCode)
            {
                selectedLanguage = languageCode;
                LoadStrings(selectedLanguage);
                UpdateBoundStrings();

                OnLanguageChanged?.Invoke();
            }

            PlayerPrefs.SetString("Language", selectedLanguage);
            PlayerPrefs.Save();

            int index = localizationSettings.LanguageCodes.IndexOf(selectedLanguage);
            if (index < 0) {
                index = 0;
            }

            // The shared font assets stay in place and get the language's fonts as their only
            // fallback entry.
            primaryFallback[0] = localizationSettings.PrimaryFonts[index];
            primaryFontAsset.fallbackFontAssetTable = primaryFallback;

            secondaryFallback[0] = localizationSettings.SecondaryFonts[index];
            secondaryFontAsset.fallbackFontAssetTable = secondaryFallback;
        }
        else
        {
            Debug.LogWarningFormat("LocalizationManager::SetLanguage language with code {0} is not supported", languageCode);
        }        
    }

    public bool GetLanguageEnabled(string languageCode)
    {
        return localizationSettings.LanguageCodes.IndexOf(languageCode) != -1;
    }   
    
    public TMP_FontAsset GetPrimaryFont(string languageCode)
    {
        int index = localizationSettings.LanguageCodes.IndexOf(languageCode);
        if (index < 0) {
            index = 0;
        }

        return localizationSettings.PrimaryFonts[index];;
    }

    public TMP_FontAsset GetSecondaryFont(string languageCode)
    {
        int index = localizationSettings.LanguageCodes.IndexOf(languageCode);
        if (index < 0) {
            index = 0;
        }

        return localizationSettings.SecondaryFonts[index];
    }

    public Sprite GetLanguageSprite(string languageCode)
    {
        int index = localizationSettings.LanguageCodes.IndexOf(languageCode);
        if (index < 0) {
            index = 0;
        }

        return localizationSettings.LanguageIcons[index];
    }

    public Sprite GetTitleSprite(string languageCode)
    {
        int index = localizationSettings.LanguageCodes.IndexOf(languageCode);
        if (index < 0) {
            index = 0;
        }

        return localizationSettings.TitleSprites[index];
    }

    public void UpdateStrings()
    {
        UpdateBoundStrings();
    }

    #endregion
    #region private

    public void Bind(TMP_Text tmp, string id, FontType fontType)
    {
        // There is no duplicate check: binding the same text twice adds two entries, and Unbind
        // removes only the first.
        bindings.Add(new TMPBinding {
            tmp = tmp,
            id = id,
            fontType = fontType
        });

        // Text and font are applied at once; a FontType other than Primary or Secondary leaves the
        // font unchanged, and unlike UpdateBoundStrings no suffix is added to the title string
        // here.
        tmp.text = GetString(id);
        if (fontType == FontType.Primary) {
            tmp.font = GetPrimaryFont(selectedLanguage);
        }
        if (fontType == FontType.Secondary) {
            tmp.font = GetSecondaryFont(selectedLanguage);
        }
    }

    public void Unbind(TMP_Text tmp)
    {
        var index = -1;
        for (int i = 0, length = bindings.Count; i < length; ++i) {
            if (bindings[i].tmp == tmp) {
                index = i;
                break;
            }
        }
        if (index >= 0) {
            bindings.RemoveAt(index);
        }
    }
    
    private void UpdateBoundStrings()
    {
        var len = bindings.Count;

        for (int i = 0; i < len; ++i) {
            var binding = bindings[i];
            // Unity's overloaded equality makes a destroyed text compare equal to null, so such
            // bindings are collected here.
            if (binding.tmp != null) {
                var text = GetString(binding.id);
                binding.tmp.text = text;

                // The title string gets " +" appended when the Mew game is unlocked.
                if (binding.id == StringKey.TITLESCENE_01 && Game.instance.gameData.mew.isUnlocked.Value) {
                    binding.tmp.text = string.Format("{0} +", text);
                }

                if (binding.fontType == FontType.Primary) {
                    binding.tmp.font = GetPrimaryFont(selectedLanguage);
                }
                if (binding.fontType == FontType.Secondary) {
                    binding.tmp.font = GetSecondaryFont(selectedLanguage);
                }
            }
            else {
                invalidBindings.Add(binding);
            }
        }

        // Removal waits until after the loop so the list isn't changed while it is being indexed.
        len = invalidBindings.Count;
        for (int i = 0; i < len; ++i) {
            bindings.Remove(invalidBindings[i]);
        }
        invalidBindings.Clear();
    }
    #endregion
}
