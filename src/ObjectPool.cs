/*
 * Reuses instances of one prefab. Create instantiates initialSize copies up front. Get hands out
 * the first object that IsActive calls inactive, and instantiates more only while canGrow allows
 * and maxSize is not reached. Return and Reset run the caller's hooks. The pool itself never
 * activates or deactivates objects, so the hooks or the caller must change what IsActive sees.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class ObjectPool
{
    public class Settings
    {
        public int initialSize;
        /// <summary>
        /// -1, or any negative value, means no limit.
        /// </summary>
        public int maxSize = -1;
        public bool canGrow;
        public Action<GameObject> OnCreate;
        public Func<GameObject, bool> IsActive;
        public Action<GameObject> OnReset;
        public Action<GameObject> OnReturn;
    }

    private GameObject m_Prefab;
    private Settings m_Settings;
    private List<GameObject> m_Objects = new List<GameObject>();

    public static ObjectPool Create(GameObject prefab, Settings settings)
    {
        var pool = new ObjectPool { m_Prefab = prefab, m_Settings = settings };
        for (int i = 0; i < settings.initialSize; i++) {
            pool.Add();
        }
        return pool;
    }

    // An object not in use, or a new one while the pool may grow; null when all are in use.
    public GameObject Get()
    {
        // Destroyed objects compare equal to null in Unity and are dropped before the search.
        m_Objects.RemoveAll(obj => obj == null);
        for (int i = 0; i < m_Objects.Count; i++) {
            // The object is not marked in use here: unless the caller activates it, the next Get
            // returns it again.
            if (!IsActive(m_Objects[i])) {
                return m_Objects[i];
            }
        }
        // The limit counts every object, so maxSize 5 with 5 objects all active gives null.
        if (m_Settings.canGrow && (m_Settings.maxSize < 0 || m_Objects.Count < m_Settings.maxSize)) {
            return Add();
        }
        return null;
    }

    public void Return(GameObject obj)
    {
        if (m_Settings.OnReset != null) m_Settings.OnReset(obj);
        if (m_Settings.OnReturn != null) m_Settings.OnReturn(obj);
    }

    public void Reset()
    {
        ForEach(obj => { if (m_Settings.OnReset != null) m_Settings.OnReset(obj); });
    }

    public void ForEach(Action<GameObject> action)
    {
        m_Objects.RemoveAll(obj => obj == null);
        for (int i = 0; i < m_Objects.Count; i++) {
            action(m_Objects[i]);
        }
    }

    private bool IsActive(GameObject obj)
    {
        return m_Settings.IsActive != null ? m_Settings.IsActive(obj) : obj.activeSelf;
    }

    private GameObject Add()
    {
        var obj = Object.Instantiate(m_Prefab);
        m_Objects.Add(obj);
        if (m_Settings.OnCreate != null) m_Settings.OnCreate(obj);
        return obj;
    }
}
