using System.Xml.Serialization;

// Text from the XML data: a localisation key, shown as the string it names, or as written when it names none.
public class LocalizedString
{
    [XmlText]
    public string key;

    public LocalizedString()
    {
    }

    public LocalizedString(string key)
    {
        this.key = key;
    }

    public override string ToString()
    {
        if (string.IsNullOrEmpty(key)) {
            return string.Empty;
        }
        string text = LocalizationManager.instance != null ? LocalizationManager.instance.GetString(key) : null;
        return text ?? key;
    }
}
