// Stand-in for Unity (UnityEngine): 2D colliders (circle, box, polygon, edge) and collision data.
using System;

namespace UnityEngine
{
    public partial class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        public Bounds bounds
        {
            get
            {
                var s = GetShape();
                return new Bounds(new Vector3((s.min.x + s.max.x) / 2f, (s.min.y + s.max.y) / 2f, transform.position.z),
                    new Vector3(s.max.x - s.min.x, s.max.y - s.min.y, 0f));
            }
        }

        public bool IsTouching(Collider2D collider) => Physics2D.Touching(this, null, 0, collider);

        public bool IsTouchingLayers(int layerMask = Physics2D.AllLayers) => Physics2D.Touching(this, null, layerMask);

        public bool OverlapPoint(Vector2 point) => Physics2D.Contains(GetShape(), point);

        private void OnEnable() { if (!Physics2D.colliders.Contains(this)) Physics2D.colliders.Add(this); }

        private void OnDisable() => Physics2D.Remove(this);

        internal virtual Physics2D.Shape GetShape() => Physics2D.Shape.Circle(ToWorld(offset), 0f);

        internal Vector2 ToWorld(Vector2 local)
        {
            var s = transform.lossyScale;
            Vector3 v = transform.rotation * new Vector3(local.x * s.x, local.y * s.y, 0f);
            var p = transform.position;
            return new Vector2(p.x + v.x, p.y + v.y);
        }

        internal Physics2D.Shape Path(Vector2[] points, bool closed)
        {
            var w = new Vector2[points?.Length ?? 0];
            for (int i = 0; i < w.Length; i++) w[i] = ToWorld(points[i] + offset);
            return Physics2D.Shape.Path(w, closed);
        }
    }

    public partial class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Physics2D.Shape GetShape()
        {
            var s = transform.lossyScale;
            return Physics2D.Shape.Circle(ToWorld(offset), radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
        }
    }

    public partial class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Physics2D.Shape GetShape()
        {
            float x = size.x / 2f, y = size.y / 2f;
            return Path(new[] { new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y) }, true);
        }
    }

    public partial class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

        internal override Physics2D.Shape GetShape() => Path(points, true);
    }

    public partial class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        internal override Physics2D.Shape GetShape() => Path(points, false);
    }

    public partial struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
    }

    public partial class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; }
        /// <summary>
        /// The gameObject and transform getters always use the incoming collider here. In Unity,
        /// when that collider has a Rigidbody2D, they give the body's GameObject and Transform
        /// instead.
        /// </summary>
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
    }
}
