// Stand-in for Unity (UnityEngine): the serializer's rules (which fields, defaults of new objects, field copies for Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class CoreSerial
    {
        /// <summary>
        /// Nested [Serializable] classes stop at depth 7 in this stub, while Unity's serializer
        /// limit is 10 levels.
        /// </summary>
        const int MaxDepth = 7;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Serializable = new Dictionary<Type, bool>();

        internal static object Create(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // Public or [SerializeField] instance fields, not [NonSerialized], not readonly; base class fields first.
        internal static FieldInfo[] Fields(Type t)
        {
            if (s_Fields.TryGetValue(t, out var fs)) return fs;
            var chain = new List<Type>();
            for (var k = t; k != null && k != typeof(object) && !IsCoreType(k); k = k.BaseType) chain.Insert(0, k);
            var list = new List<FieldInfo>();
            foreach (var k in chain)
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))) list.Add(f);
            return s_Fields[t] = list.ToArray();
        }

        static bool IsCoreType(Type k) => k == typeof(Object) || k == typeof(Component) || k == typeof(Behaviour) ||
            k == typeof(MonoBehaviour) || k == typeof(ScriptableObject) || k == typeof(Transform) || k == typeof(GameObject);

        // A class the serializer writes in place: [Serializable], not generic, not an engine Object.
        internal static bool IsSerializableClass(Type t)
        {
            if (s_Serializable.TryGetValue(t, out var ok)) return ok;
            ok = t.IsClass && !t.IsAbstract && !t.IsGenericType && !t.IsArray && t != typeof(string) &&
                t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) &&
                !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
            return s_Serializable[t] = ok;
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        // What Unity's serializer does to a new object: null strings, arrays, lists and [Serializable] classes are created.
        internal static void ApplyDefaults(object obj, int depth)
        {
            foreach (var f in Fields(obj.GetType()))
            {
                var ft = f.FieldType;
                var v = f.GetValue(obj);
                if (v == null)
                {
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray && ft.GetArrayRank() == 1) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (IsList(ft)) v = Activator.CreateInstance(ft);
                    else if (IsSerializableClass(ft) && depth < MaxDepth) v = Create(ft);
                    else continue;
                    f.SetValue(obj, v);
                }
                if (IsSerializableClass(v.GetType()) && depth < MaxDepth) ApplyDefaults(v, depth + 1);
            }
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map, depth));
        }

        // Objects inside the cloned tree are remapped; arrays, lists and [Serializable] classes are deep-copied; the rest shared.
        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var clone) ? clone : o;
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth), i);
                return na;
            }
            if (IsList(t))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(Copy(e, map, depth));
                return nl;
            }
            if (IsSerializableClass(t) && depth < MaxDepth)
            {
                var n = Create(t);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            // A value of a type the serializer skips, such as a dictionary or a non-[Serializable]
            // class in a public field, is shared by reference with the clone. Unity's Instantiate
            // copies only serialized data, so on the clone such a field keeps its initializer
            // value.
            return v;
        }
    }
}
