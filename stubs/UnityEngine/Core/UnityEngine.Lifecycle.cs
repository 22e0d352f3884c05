// Stand-in for Unity (UnityEngine): the lifecycle messages (Awake, OnEnable, Start, Update..., OnDestroy) and Destroy.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class CoreLifecycle
    {
        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
        }

        internal static readonly List<Component> s_All = new List<Component>();
        static readonly List<Component> s_PendingStart = new List<Component>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly HashSet<Component> s_Awaking = new HashSet<Component>();
        static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Methods = new Dictionary<(Type, string), MethodInfo[]>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Messages MessagesOf(Type t)
        {
            if (s_Messages.TryGetValue(t, out var m)) return m;
            m = new Messages
            {
                Awake = Find(t, "Awake"), OnEnable = Find(t, "OnEnable"), Start = Find(t, "Start"), Update = Find(t, "Update"),
                FixedUpdate = Find(t, "FixedUpdate"), LateUpdate = Find(t, "LateUpdate"), OnDisable = Find(t, "OnDisable"),
                OnDestroy = Find(t, "OnDestroy"), OnApplicationQuit = Find(t, "OnApplicationQuit"),
            };
            return s_Messages[t] = m;
        }

        // The most derived method of that name with no parameters, any access level.
        static MethodInfo Find(Type t, string name)
        {
            foreach (var m in Candidates(t, name)) if (m.GetParameters().Length == 0) return m;
            return null;
        }

        // Methods of that name (0 or 1 parameter) declared in the class or a base, most derived first.
        static MethodInfo[] Candidates(Type t, string name)
        {
            if (s_Methods.TryGetValue((t, name), out var found)) return found;
            var list = new List<MethodInfo>();
            for (var k = t; k != null && k != typeof(Object) && k != typeof(object); k = k.BaseType)
                foreach (var m in k.GetMethods(Flags))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) list.Add(m);
            return s_Methods[(t, name)] = list.ToArray();
        }

        internal static void Invoke(Object target, MethodInfo m, object arg = null)
        {
            if (m == null) return;
            try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null); }
            catch (Exception e) { Debug.LogException(e, target); }
        }

        internal static bool SendMessage(Component c, string name, object arg)
        {
            foreach (var m in Candidates(c.GetType(), name))
            {
                var ps = m.GetParameters();
                if (ps.Length == 1 && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg)) continue;
                Invoke(c, m, arg);
                return true;
            }
            return false;
        }

        // Sends Awake, OnEnable or OnDisable as the component's state now asks.
        internal static void Refresh(Component c)
        {
            if (c.m_Destroyed || c is Transform || c.m_GameObject == null || s_Awaking.Contains(c)) return;
            var go = c.m_GameObject;
            bool active = go.activeInHierarchy;
            if (active && !c.m_Awoken)
            {
                c.m_Awoken = true;
                s_Awaking.Add(c);
                Invoke(c, c.m_Messages.Awake);
                s_Awaking.Remove(c);
                if (c.m_Destroyed) return;
                active = go.activeInHierarchy;
            }
            bool want = active && c.EnabledFlag;
            if (want && !c.m_Live)
            {
                c.m_Live = true;
                Invoke(c, c.m_Messages.OnEnable);
                if (!c.m_Started && !c.m_StartQueued) { c.m_StartQueued = true; s_PendingStart.Add(c); }
            }
            else if (!want && c.m_Live)
            {
                c.m_Live = false;
                Invoke(c, c.m_Messages.OnDisable);
            }
            if (!go.activeInHierarchy && c is MonoBehaviour mb) CoreCoroutines.StopAll(mb);
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray()) Refresh(c);
            foreach (var ch in go.m_Transform.m_Children.ToArray()) RefreshTree(ch.m_GameObject);
        }

        internal static void RunStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                var batch = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (var c in batch)
                {
                    c.m_StartQueued = false;
                    if (c.m_Destroyed || !c.m_Live || c.m_Started) continue;
                    c.m_Started = true;
                    // Start is called by reflection and its result is dropped, so a Start written
                    // as an IEnumerator never runs its body here; Unity runs such a Start as a
                    // coroutine.
                    Invoke(c, c.m_Messages.Start);
                }
            }
        }

        // Update, FixedUpdate or LateUpdate on every started, enabled component.
        internal static void Call(Func<Messages, MethodInfo> pick)
        {
            foreach (var c in s_All.ToArray())
            {
                var m = pick(c.m_Messages);
                if (m != null && c.m_Started && c.m_Live && !c.m_Destroyed) Invoke(c, m);
            }
        }

        internal static void SendApplicationQuit()
        {
            foreach (var c in s_All.ToArray())
                if (c.m_Awoken && !c.m_Destroyed) Invoke(c, c.m_Messages.OnApplicationQuit);
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!Object.IsNull(obj) && !s_PendingDestroy.Contains(obj)) s_PendingDestroy.Add(obj);
        }

        internal static void FlushDestroys()
        {
            while (s_PendingDestroy.Count > 0)
            {
                var batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            s_All.RemoveAll(c => c.m_Destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                go.m_Dying = true;
                RefreshTree(go);
                SendDestroy(go);
                var t = go.m_Transform;
                if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
                else go.m_Scene?.roots.Remove(go);
            }
            else if (obj is Transform)
                Debug.LogError("Destroying the Transform component is not allowed.");
            else if (obj is Component c)
            {
                // There is no RequireComponent check here; Unity refuses to destroy a component
                // that another component on the same object requires, and logs an error instead.
                if (c.m_Live) { c.m_Live = false; Invoke(c, c.m_Messages.OnDisable); }
                if (c is MonoBehaviour mb) CoreCoroutines.StopAll(mb);
                if (c.m_Awoken) Invoke(c, c.m_Messages.OnDestroy);
                c.m_GameObject.m_Components.Remove(c);
                c.m_Destroyed = true;
            }
            else
            {
                // A destroyed ScriptableObject gets only OnDestroy here; Unity also sends it
                // OnDisable first.
                if (obj is ScriptableObject) Invoke(obj, MessagesOf(obj.GetType()).OnDestroy);
                obj.m_Destroyed = true;
            }
        }

        static void SendDestroy(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Awoken && !c.m_Destroyed) Invoke(c, c.m_Messages.OnDestroy);
                c.m_Destroyed = true;
            }
            foreach (var ch in go.m_Transform.m_Children.ToArray()) SendDestroy(ch.m_GameObject);
            go.m_Destroyed = true;
        }
    }
}
