// Stand-in for Unity (UnityEngine): the 3D colliders and the one 3D raycast (tap-to-target).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal static readonly List<Collider> all = new List<Collider>();

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        private void Awake() { if (!all.Contains(this)) all.Add(this); }

        private void OnDestroy() => all.Remove(this);
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                var extent = Vector3.Scale(size, s);
                // Rotation is ignored here, both for the box and for its centre offset, while
                // Unity's bounds enclose the rotated box.
                return new Bounds(transform.position + Vector3.Scale(center, s), new Vector3(Math.Abs(extent.x), Math.Abs(extent.y), Math.Abs(extent.z)));
            }
        }
    }

    public partial struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;

        // Ray against the bounds of every enabled collider on an active object in the mask, nearest first.
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Collider.all)
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (Hit(ray, c.bounds, out float d) && d <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) });
            }
            // Hits are sorted nearest first, while Unity leaves the order of RaycastNonAlloc
            // results unspecified.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        private static bool Hit(Ray ray, Bounds b, out float distance)
        {
            float near = 0f, far = float.PositiveInfinity;
            Vector3 o = ray.origin, d = ray.direction, min = b.min, max = b.max;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z, da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z, hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                if (Math.Abs(da) < 1e-9f) { if (oa < lo || oa > hi) { distance = 0f; return false; } continue; }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            // An origin inside the bounds gives a hit at distance 0, while Unity's raycasts skip
            // colliders that contain the origin.
            distance = near;
            return near <= far;
        }
    }
}
