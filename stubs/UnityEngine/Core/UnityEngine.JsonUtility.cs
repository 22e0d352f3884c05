// Stand-in for Unity (UnityEngine): JsonUtility with the serializer's field rules, ISerializationCallbackReceiver.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static partial class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            CoreJson.WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            var obj = CoreSerial.Create(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrWhiteSpace(json)) return;
            var p = new CoreJson.Parser(json);
            var tree = p.ParseValue();
            if (!(tree is Dictionary<string, object> d) || !p.AtEnd()) throw new ArgumentException("JSON parse error: the text is not one JSON object.");
            CoreJson.Apply(objectToOverwrite, d);
        }
    }

    internal static class CoreJson
    {
        const int MaxDepth = 10;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        sealed class Raw { public string Text; }

        static FieldInfo[] Fields(Type t)
        {
            if (s_Fields.TryGetValue(t, out var fs)) return fs;
            return s_Fields[t] = Array.FindAll(CoreSerial.Fields(t), f => IsJsonType(f.FieldType, true));
        }

        static bool IsJsonType(Type t, bool collections)
        {
            if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || CoreSerial.IsSerializableClass(t)) return true;
            if (t.IsArray) return collections && t.GetArrayRank() == 1 && IsJsonType(t.GetElementType(), false);
            if (CoreSerial.IsList(t)) return collections && IsJsonType(t.GetGenericArguments()[0], false);
            return t.IsValueType && !t.IsGenericType && !(t.Namespace ?? "").StartsWith("System");
        }

        static void NewLine(StringBuilder sb, bool pretty, int indent)
        {
            if (pretty) sb.Append('\n').Append(' ', indent * 4);
        }

        internal static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
        {
            if (obj is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
            var fields = Fields(obj.GetType());
            if (fields.Length == 0 || depth > MaxDepth) { sb.Append("{}"); return; }
            sb.Append('{');
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0) sb.Append(',');
                NewLine(sb, pretty, depth + 1);
                WriteString(sb, fields[i].Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, fields[i].GetValue(obj), fields[i].FieldType, pretty, depth + 1);
            }
            NewLine(sb, pretty, depth);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int depth)
        {
            if (t == typeof(string)) WriteString(sb, (string)v ?? "");
            else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
            else if (t.IsEnum) sb.Append(Convert.ToInt64(v, Inv).ToString(Inv));
            else if (t == typeof(float)) sb.Append(((float)v).ToString("R", Inv));
            else if (t == typeof(double)) sb.Append(((double)v).ToString("R", Inv));
            else if (t == typeof(char)) sb.Append(((int)(char)v).ToString(Inv));
            else if (t.IsPrimitive) sb.Append(Convert.ToString(v, Inv));
            else if (typeof(Object).IsAssignableFrom(t)) sb.Append("{\"instanceID\":").Append(Object.IsNull((Object)v) ? 0 : ((Object)v).GetInstanceID()).Append('}');
            else if (t.IsArray || CoreSerial.IsList(t))
            {
                var list = (IList)v;
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                if (list == null || list.Count == 0) { sb.Append("[]"); return; }
                sb.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    NewLine(sb, pretty, depth + 1);
                    WriteValue(sb, list[i], et, pretty, depth + 1);
                }
                NewLine(sb, pretty, depth);
                sb.Append(']');
            }
            else WriteObject(sb, v ?? CoreSerial.Create(t), pretty, depth);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        internal static void Apply(object target, Dictionary<string, object> d)
        {
            foreach (var f in Fields(target.GetType()))
                if (d.TryGetValue(f.Name, out var j)) f.SetValue(target, Read(j, f.FieldType, f.GetValue(target)));
            if (target is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
        }

        static object Read(object j, Type t, object existing)
        {
            string text = j is Raw raw ? raw.Text : j as string;
            if (t == typeof(string)) return text ?? "";
            if (t == typeof(bool)) return text == "true" || (text != "false" && existing is bool b && b);
            if (t.IsEnum) return text == null ? existing : Enum.ToObject(t, long.Parse(text, NumberStyles.Integer, Inv));
            if (t.IsPrimitive)
            {
                if (text == null) return existing;
                if (t == typeof(float)) return float.Parse(text, NumberStyles.Float, Inv);
                if (t == typeof(double)) return double.Parse(text, NumberStyles.Float, Inv);
                if (long.TryParse(text, NumberStyles.Integer, Inv, out long l)) return Convert.ChangeType(l, t, Inv);
                return Convert.ChangeType(double.Parse(text, NumberStyles.Float, Inv), t, Inv);
            }
            if (typeof(Object).IsAssignableFrom(t)) return existing;
            if (t.IsArray || CoreSerial.IsList(t))
            {
                var items = j as List<object> ?? new List<object>();
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                IList result = t.IsArray ? Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                {
                    var v = Read(items[i], et, et.IsValueType ? Activator.CreateInstance(et) : null);
                    if (t.IsArray) result[i] = v; else result.Add(v);
                }
                return result;
            }
            if (j is Dictionary<string, object> d)
            {
                var o = existing ?? CoreSerial.Create(t);
                Apply(o, d);
                return o;
            }
            return existing;
        }

        internal sealed class Parser
        {
            readonly string s;
            int i;

            public Parser(string text) { s = text; }

            void SkipWs() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
            public bool AtEnd() { SkipWs(); return i >= s.Length; }
            Exception Error() => new ArgumentException("JSON parse error at position " + i + ".");

            public object ParseValue()
            {
                SkipWs();
                if (i >= s.Length) throw Error();
                char c = s[i];
                if (c == '{')
                {
                    var d = new Dictionary<string, object>();
                    i++;
                    SkipWs();
                    if (i < s.Length && s[i] == '}') { i++; return d; }
                    while (true)
                    {
                        SkipWs();
                        if (i >= s.Length || s[i] != '"') throw Error();
                        var key = ParseString();
                        SkipWs();
                        if (i >= s.Length || s[i++] != ':') throw Error();
                        d[key] = ParseValue();
                        SkipWs();
                        if (i >= s.Length) throw Error();
                        if (s[i] == ',') { i++; continue; }
                        if (s[i++] == '}') return d;
                        throw Error();
                    }
                }
                if (c == '[')
                {
                    var list = new List<object>();
                    i++;
                    SkipWs();
                    if (i < s.Length && s[i] == ']') { i++; return list; }
                    while (true)
                    {
                        list.Add(ParseValue());
                        SkipWs();
                        if (i >= s.Length) throw Error();
                        if (s[i] == ',') { i++; continue; }
                        if (s[i++] == ']') return list;
                        throw Error();
                    }
                }
                if (c == '"') return ParseString();
                // Any bare token is kept as raw text without checking that it is a number, true,
                // false or null. A field then parses it, or a string field takes it as it stands.
                // Unity's parser rejects such text with a JSON parse error.
                int start = i;
                while (i < s.Length && s[i] != ',' && s[i] != '}' && s[i] != ']' && !char.IsWhiteSpace(s[i])) i++;
                if (i == start) throw Error();
                var tok = s.Substring(start, i - start);
                return tok == "null" ? null : new Raw { Text = tok };
            }

            string ParseString()
            {
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= s.Length) throw Error();
                    char c = s[i++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    if (i >= s.Length) throw Error();
                    char e = s[i++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (i + 4 > s.Length) throw Error();
                            // Hex that is not valid makes int.Parse throw FormatException here,
                            // not the ArgumentException that other parse errors give.
                            sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, Inv));
                            i += 4;
                            break;
                        // An unknown escape just keeps its character here (for example, \q gives
                        // q). Unity's parser rejects an invalid escape as a parse error.
                        default: sb.Append(e); break;
                    }
                }
            }
        }
    }
}
