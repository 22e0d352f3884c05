// Stand-in for Unity (UnityEngine): Object, the base of every engine object (fake null, Instantiate, Destroy).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        static int s_NextId;
        internal int m_InstanceID;
        internal string m_Name = "";
        internal bool m_Destroyed;

        /// <summary>
        /// Instance IDs here are positive and count up from 1 in creation order, and clones share
        /// the same counter. Unity gives objects created at runtime negative IDs, so the sign and
        /// order of these IDs differ from Unity's.
        /// </summary>
        public Object() { m_InstanceID = ++s_NextId; }

        public string name
        {
            get => this is Component c && c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name;
            set { if (this is Component c && c.m_GameObject != null) c.m_GameObject.m_Name = value; else m_Name = value; }
        }

        public int GetInstanceID() => m_InstanceID;

        internal static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => m_InstanceID;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static Object Instantiate(Object original) => Clone(original, null, true);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays);

        public static void Destroy(Object obj) => CoreLifecycle.QueueDestroy(obj);
        public static void DestroyImmediate(Object obj) => CoreLifecycle.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => SceneManagement.SceneManager.MoveToDontDestroy(target);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            // Only the components in CoreLifecycle.s_All are scanned. Asking for GameObject, or
            // any type that is not a component, therefore gives null in this stub, unlike Unity,
            // which can return a GameObject. A component on an inactive object is skipped, as in
            // Unity.
            foreach (var c in CoreLifecycle.s_All)
                if (!c.m_Destroyed && type.IsInstanceOfType(c) && c.m_GameObject.activeInHierarchy) return c;
            return null;
        }

        static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.m_GameObject;
            if (go == null)
            {
                var copy = (Object)original.MemberwiseClone();
                copy.m_InstanceID = ++s_NextId;
                copy.m_Name = original.m_Name + "(Clone)";
                CoreSerial.CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance), 0);
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(go, map);
            foreach (var pair in map)
                if (pair.Key is Component oc && !(oc is Transform))
                {
                    CoreSerial.CopyFields(oc, pair.Value, map, 0);
                    CoreSerial.ApplyDefaults(pair.Value, 0);
                }
            root.m_Name = go.m_Name + "(Clone)";
            Transform t = root.m_Transform, o = go.m_Transform;
            if (parent != null && !worldPositionStays) t.CopyLocal(o);
            else { t.CopyLocal(o); t.m_LocalPosition = o.position; t.m_LocalRotation = o.rotation; }
            root.m_Detached = false;
            if (parent != null) t.SetParentRaw(parent, worldPositionStays);
            else { root.m_Scene = SceneManagement.SceneManager.TargetForNew(); root.m_Scene.roots.Add(root); }
            CoreLifecycle.RefreshTree(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.m_Name, src.m_Transform is RectTransform, null);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.layer = src.layer;
            dst.tag = src.tag;
            map[src] = dst;
            map[src.m_Transform] = dst.m_Transform;
            dst.m_Transform.CopyLocal(src.m_Transform);
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var n = (Component)CoreSerial.Create(c.GetType());
                if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
                dst.Attach(n);
                map[c] = n;
            }
            foreach (var child in src.m_Transform.m_Children)
            {
                var cc = CloneTree(child.m_GameObject, map);
                cc.m_Detached = false;
                cc.m_Transform.m_Parent = dst.m_Transform;
                dst.m_Transform.m_Children.Add(cc.m_Transform);
            }
            return dst;
        }
    }
}
