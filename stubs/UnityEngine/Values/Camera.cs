// Stand-in for Unity (UnityEngine): Camera, with the screen/world maths of a perspective or orthographic camera.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TransparencySortMode { Default = 0, Perspective = 1, Orthographic = 2, CustomAxis = 3 }

    public partial class Camera : Behaviour
    {
        static readonly List<Camera> s_Enabled = new List<Camera>();

        [SerializeField] Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_Aspect;
        [SerializeField] RenderTexture m_TargetTexture;
        [SerializeField] TransparencySortMode m_TransparencySortMode;
        [SerializeField] UnityEngine.Rendering.OpaqueSortMode m_OpaqueSortMode;

        // The first enabled camera tagged MainCamera, else the first enabled camera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in s_Enabled)
                    if (c.gameObject.tag == "MainCamera") return c;
                // Unity gives null when no enabled camera is tagged MainCamera. This stub instead
                // falls back to the first camera that was enabled.
                return s_Enabled.Count > 0 ? s_Enabled[0] : null;
            }
        }

        void OnEnable() { if (!s_Enabled.Contains(this)) s_Enabled.Add(this); }
        void OnDisable() { s_Enabled.Remove(this); }

        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float aspect { get => m_Aspect > 0f ? m_Aspect : (float)Screen.width / Screen.height; set => m_Aspect = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
        public TransparencySortMode transparencySortMode { get => m_TransparencySortMode; set => m_TransparencySortMode = value; }
        public UnityEngine.Rendering.OpaqueSortMode opaqueSortMode { get => m_OpaqueSortMode; set => m_OpaqueSortMode = value; }

        // Half the view's height at distance 1 (perspective) or in world units (orthographic).
        float HalfHeight => m_Orthographic ? m_OrthographicSize : (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);

        // The offset from the camera, in world space, of a viewport point at depth 1 (perspective) or 0 (orthographic).
        Vector3 ViewportOffset(Vector3 viewport)
        {
            Quaternion rot = transform.rotation;
            float h = HalfHeight;
            Vector3 side = rot * Vector3.right * ((viewport.x * 2f - 1f) * h * aspect) + rot * Vector3.up * ((viewport.y * 2f - 1f) * h);
            return m_Orthographic ? side : side + rot * Vector3.forward;
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 offset = ViewportOffset(position);
            return m_Orthographic
                ? transform.position + offset + transform.rotation * Vector3.forward * position.z
                : transform.position + offset * position.z;
        }

        /// <summary>
        /// Screen positions are always divided by Screen.width and Screen.height here. Unity
        /// measures them in the camera's own pixel size, which follows its targetTexture when one
        /// is set.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 offset = ViewportOffset(new Vector3(pos.x / Screen.width, pos.y / Screen.height, 0f));
            return m_Orthographic
                ? new Ray(transform.position + offset, transform.rotation * Vector3.forward)
                : new Ray(transform.position, offset);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 local = inv * (position - transform.position);
            float h = HalfHeight;
            float scale = m_Orthographic ? 1f : (local.z != 0f ? local.z : 1E-06f);
            return new Vector3(local.x / (scale * h * aspect) * 0.5f + 0.5f, local.y / (scale * h) * 0.5f + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum OpaqueSortMode { Default = 0, FrontToBack = 1, NoDistanceSort = 2 }
}
