// Stand-in for Unity (UnityEngine): PlayerPrefs in one file, Resources read from beside the program, TextAsset.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string s_File;

        // Loaded from persistentDataPath/playerprefs.txt: one "i|f|s<TAB>key<TAB>value" a line, escaped.
        static Dictionary<string, object> Values
        {
            get
            {
                var file = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
                if (s_Values != null && file == s_File) return s_Values;
                s_File = file;
                s_Values = new Dictionary<string, object>();
                if (!File.Exists(file)) return s_Values;
                foreach (var line in File.ReadAllLines(file))
                {
                    var p = line.Split('\t');
                    if (p.Length != 3) continue;
                    string key = Unescape(p[1]), v = Unescape(p[2]);
                    if (p[0] == "i" && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) s_Values[key] = i;
                    else if (p[0] == "f" && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) s_Values[key] = f;
                    else if (p[0] == "s") s_Values[key] = v;
                }
                return s_Values;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Every set and delete rewrites the whole file at once, while Unity keeps changes in
        /// memory and writes them on Save or when the application quits.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }

        public static void Save()
        {
            var values = Values;
            var sb = new StringBuilder();
            foreach (var kv in values)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
            }
            File.WriteAllText(s_File, sb.ToString());
        }
    }

    public partial class TextAsset : Object
    {
        string m_Text = "";

        public TextAsset() { }
        public TextAsset(string text) { m_Text = text ?? ""; }

        public string text => m_Text;
        public override string ToString() => m_Text;

        internal static TextAsset FromFile(string file) => new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
    }

    public static partial class Resources
    {
        static readonly string[] s_TextExtensions = { ".xml", ".csv", ".txt", ".json", ".bytes" };

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));

        // A TextAsset is read from Resources/<path>.xml|.csv|.txt|.json|.bytes; other types are blank placeholders named after the path.
        public static Object Load(string path, Type systemTypeInstance)
        {
            var t = systemTypeInstance;
            if (t == typeof(TextAsset) || t == typeof(Object))
            {
                foreach (var ext in s_TextExtensions)
                {
                    var file = Path.Combine(Root, path + ext);
                    if (File.Exists(file)) return TextAsset.FromFile(file);
                }
                return null;
            }
            // When no asset exists at the path, Unity returns null. Here any type other than
            // TextAsset or Object yields a new placeholder, and only an abstract type gives null.
            var name = path.Substring(path.LastIndexOf('/') + 1);
            if (t == typeof(GameObject)) return GameObject.CreatePrefab(name);
            if (typeof(Component).IsAssignableFrom(t)) return GameObject.CreatePrefab(name).AddComponent(t);
            if (t.IsAbstract) return null;
            var o = (Object)CoreSerial.Create(t);
            o.name = name;
            return o;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            var dir = Path.Combine(Root, path);
            // Only text files are returned, and only when T is TextAsset or a base of it; for any
            // other T this gives an empty array, unlike Unity.
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir))
            {
                var files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
                foreach (var f in files)
                    if (Array.IndexOf(s_TextExtensions, Path.GetExtension(f).ToLowerInvariant()) >= 0) list.Add((T)(Object)TextAsset.FromFile(f));
            }
            return list.ToArray();
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { m_Asset = Load(path, type) };
            // The request is already done when it is returned, while Unity's ResourceRequest
            // finishes over later frames.
            r.Complete();
            return r;
        }
    }
}
