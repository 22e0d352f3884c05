// Stand-in for Unity (UnityEngine): GameObject (components, activation, prefab templates).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed partial class GameObject : Object
    {
        internal Transform m_Transform;
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_Detached;   // a root that lives in no scene and gets no messages (prefab template, clone being built)
        internal bool m_Dying;
        internal SceneData m_Scene;  // set on roots only

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0, SceneManager.TargetForNew())
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool rect, SceneData scene)
        {
            m_Name = name;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (scene == null) m_Detached = true;
            else { m_Scene = scene; scene.roots.Add(this); }
        }

        // Host: a prefab template. It is in no scene and gets no messages; Instantiate gives a live copy.
        public static GameObject CreatePrefab(string name) => new GameObject(name, false, null);

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any value is stored here; Unity accepts only layers 0 to 31 and logs an error for
        /// others.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here; Unity throws a UnityException when the tag is not defined
        /// in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => !m_Destroyed && IsActive(true);
        public Scene scene => new Scene(Root.m_Scene);

        internal GameObject Root
        {
            get { var t = m_Transform; while (t.m_Parent != null) t = t.m_Parent; return t.m_GameObject; }
        }

        // Active chain up to the root; live also asks that the root is in a scene that is not being built.
        internal bool IsActive(bool live)
        {
            for (var t = m_Transform; ; t = t.m_Parent)
            {
                var go = t.m_GameObject;
                if (!go.m_ActiveSelf || go.m_Dying) return false;
                if (t.m_Parent == null) return !live || (!go.m_Detached && go.m_Scene != null && !go.m_Scene.building);
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            CoreLifecycle.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform)) MakeRect();
                return m_Transform;
            }
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && !r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)CoreSerial.Create(componentType);
            Attach(c);
            CoreSerial.ApplyDefaults(c, 0);
            CoreLifecycle.Refresh(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            c.m_Messages = CoreLifecycle.MessagesOf(c.GetType());
            CoreLifecycle.s_All.Add(c);
        }

        void MakeRect()
        {
            var old = m_Transform;
            var rt = new RectTransform { m_GameObject = this };
            rt.CopyLocal(old);
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            rt.m_Children.AddRange(old.m_Children);
            foreach (var ch in rt.m_Children) ch.m_Parent = rt;
            m_Components[0] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.IsActive(false)) return;
            foreach (var c in go.m_Components) if (c is T t && !c.m_Destroyed) list.Add(t);
            foreach (var ch in go.m_Transform.m_Children) Collect(ch.m_GameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.IsActive(false)) continue;
                var c = t.m_GameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = false;
            foreach (var c in m_Components.ToArray())
                if (!c.m_Destroyed) found |= CoreLifecycle.SendMessage(c, methodName, value);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>
        /// A tag that no object carries gives null here; Unity throws a UnityException for a tag
        /// that is not defined, and gives null only for a defined tag that no active object has.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var s in SceneManager.SearchOrder())
                foreach (var root in s.roots.ToArray())
                {
                    var found = FindTag(root, tag);
                    if (found != null) return found;
                }
            return null;
        }

        static GameObject FindTag(GameObject go, string tag)
        {
            if (!go.activeInHierarchy) return null;
            if (go.tag == tag) return go;
            foreach (var ch in go.m_Transform.m_Children)
            {
                var f = FindTag(ch.m_GameObject, tag);
                if (f != null) return f;
            }
            return null;
        }
    }
}
