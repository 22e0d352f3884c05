/*
 * Deserializes XML into typed objects from a file path, a string, or every TextAsset under a
 * Resources folder. All three share the same reader settings. LoadDatabase chains the other steps:
 * it loads each asset's text, deserializes it, and keys the result by its DatabaseEntry id.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

public class XMLUtils
{
    public static T Load<T>(string path)
    {
        var deserializer = new XmlSerializer(typeof(T));
        // FileMode.Open throws if the file does not exist; both the stream and the reader are
        // disposed when the method returns or throws.
        using (var stream = new FileStream(path, FileMode.Open))
        using (var reader = XmlReader.Create(stream, CreateReaderSettings()))
        {
            return (T)deserializer.Deserialize(reader);
        }
    }

    public static T LoadFromText<T>(string text)
    {
        var deserializer = new XmlSerializer(typeof(T));
        using (var reader = XmlReader.Create(new StringReader(text), CreateReaderSettings()))
        {
            return (T)deserializer.Deserialize(reader);
        }
    }

    public static Dictionary<string, T> LoadDatabase<T>(string path) where T : DatabaseEntry
    {
        var dictionary = new Dictionary<string, T>();

        TextAsset[] assets = Resources.LoadAll<TextAsset>(path);
        for (int i = 0, icount = assets.Length; icount > i; i++)
        {
            T deserialized = LoadFromText<T>(assets[i].text);
            // Dictionary.Add throws on a repeated id, so two assets with the same id stop the
            // whole load. A folder with no assets yields an empty dictionary.
            dictionary.Add(deserialized.id, deserialized);
        }

        return dictionary;
    }

    private static XmlReaderSettings CreateReaderSettings()
    {
        var settings = new XmlReaderSettings();
        // DTD declarations are skipped, and with no resolver the reader fetches no external
        // resource while parsing.
        settings.DtdProcessing = DtdProcessing.Ignore;
        settings.XmlResolver = null;
        return settings;
    }
}
