/*
 * Base for MonoBehaviour singletons: Instance looks up an existing T in loaded scenes, or
 * otherwise creates a GameObject named after T. It runs Initialize once, on the access that first
 * resolves the instance.
 */
using UnityEngine;

/// <summary>
/// Singleton mono behaviour. 
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
    /// <summary>
    /// Instance.
    /// </summary>
    private static T m_instance;
    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static T Instance
    {
        get
        {
            CheckInstance();
            return m_instance;
        }
    }

    private void Awake()
    {
        // Awake removes a second copy only when Instance has already been resolved; copies that
        // wake earlier are left alone.
        if (m_instance != null && m_instance != this)
        {
            DestroyImmediate(this.gameObject);
        }
    }

    protected bool initialized { get; set; }

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    protected virtual void Initialize() { }

    /// <summary>
    /// Checks the instance.
    /// </summary>
    private static void CheckInstance()
    {
        if (null == m_instance)
        {
            m_instance = FindObjectOfType<T>();
            if (m_instance == null)
            {
                // Only a created instance is marked DontDestroyOnLoad; one found in a scene keeps
                // that scene's lifetime.
                var go = new GameObject(typeof(T).Name);
                m_instance = go.AddComponent<T>();
                DontDestroyOnLoad(go);
            }

            // The initialized flag keeps Initialize from running twice on the same object.
            if (!m_instance.initialized)
            {
                m_instance.Initialize();
                m_instance.initialized = true;
            }
        }
    }

}
