/// <summary>
/// Language code strings that are matched against the localization settings' code list and used as
/// CSV column names when strings are loaded; English is the fallback in LocalizationManager.Awake.
/// </summary>
public class LanguageCode
{
    public static readonly string English = "en";
    public static readonly string French = "fr";
    public static readonly string Italian = "it";
    public static readonly string German = "de";
    public static readonly string Spanish = "es";
    public static readonly string ChineseSimplified = "zh-Hans";
    public static readonly string ChineseTraditional = "zh-Hant";
    public static readonly string Japanese = "jp";
    public static readonly string Thai = "th";
    public static readonly string Russian = "ru";
}
