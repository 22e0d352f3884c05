// Stand-in for Unity (UnityEngine): the 2D physics step (bodies, trigger and collision callbacks) and queries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class Physics2D
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = -5;

        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        private static readonly int[] ignoredLayers = new int[32];
        private static Dictionary<long, Pair> pairs = new Dictionary<long, Pair>();
        private static readonly List<Entry> live = new List<Entry>();

        static Physics2D() { EngineLoop.FixedStep += Step; }

        internal struct Shape
        {
            public Vector2 c, min, max;
            public float r;
            public Vector2[] pts;
            public bool closed;

            public static Shape Circle(Vector2 c, float r) =>
                new Shape { c = c, r = r, min = new Vector2(c.x - r, c.y - r), max = new Vector2(c.x + r, c.y + r) };

            public static Shape Path(Vector2[] pts, bool closed)
            {
                var s = new Shape { pts = pts, closed = closed };
                if (pts.Length == 0) return s;
                s.min = s.max = pts[0];
                foreach (var p in pts) { s.min = Vector2.Min(s.min, p); s.max = Vector2.Max(s.max, p); s.c += p / pts.Length; }
                return s;
            }
        }

        private sealed class Pair { public Collider2D a, b; public Rigidbody2D ra, rb; public bool trigger; }

        private struct Entry { public Collider2D c; public Rigidbody2D rb; public Shape s; }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignoredLayers[layer1] |= 1 << layer2; ignoredLayers[layer2] |= 1 << layer1; }
            else { ignoredLayers[layer1] &= ~(1 << layer2); ignoredLayers[layer2] &= ~(1 << layer1); }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (ignoredLayers[layer1] & (1 << layer2)) != 0;

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            var hits = Query(Shape.Circle(point, radius), layerMask, results.GetType().GetElementType());
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            Query(Shape.Circle(point, radius), layerMask, null).ToArray();

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) =>
            colliders.FirstOrDefault(c => Queryable(c, layerMask) && Contains(c.GetShape(), point));

        public static int GetContacts(Collider2D collider, ContactPoint2D[] contacts)
        {
            int n = 0;
            foreach (var p in pairs.Values)
            {
                if (p.trigger || n >= contacts.Length) continue;
                if (ReferenceEquals(p.a, collider)) contacts[n++] = Contact(collider, p.b);
                else if (ReferenceEquals(p.b, collider)) contacts[n++] = Contact(collider, p.a);
            }
            return n;
        }

        private static List<Collider2D> Query(Shape q, int layerMask, Type type)
        {
            var hits = new List<Collider2D>();
            foreach (var c in colliders)
                if (Queryable(c, layerMask) && (type == null || type.IsInstanceOfType(c)) && Overlap(q, c.GetShape())) hits.Add(c);
            return hits;
        }

        private static bool Queryable(Collider2D c, int layerMask)
        {
            if (c == null || !c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) return false;
            var rb = c.attachedRigidbody;
            return rb == null || rb.simulated;
        }

        // Contacts of the last step: of one collider (col) or of any collider of a body, with another collider or layers.
        internal static bool Touching(Collider2D col, Rigidbody2D body, int layerMask, Collider2D other = null)
        {
            foreach (var p in pairs.Values)
                for (int side = 0; side < 2; side++)
                {
                    var self = side == 0 ? p.a : p.b;
                    var them = side == 0 ? p.b : p.a;
                    if (col != null ? !ReferenceEquals(self, col) : !ReferenceEquals(side == 0 ? p.ra : p.rb, body)) continue;
                    if (other != null ? ReferenceEquals(them, other) : (layerMask & (1 << them.gameObject.layer)) != 0) return true;
                }
            return false;
        }

        // A body touching a solid collider (a collision pair of the last step) does not move further into it:
        // the part of its move against the contact normal is refused, the rest (along or away) is kept.
        internal static Vector2 Refuse(Rigidbody2D body, Vector2 move)
        {
            foreach (var p in pairs.Values)
                for (int side = 0; side < 2 && !p.trigger; side++)
                {
                    if (!ReferenceEquals(side == 0 ? p.ra : p.rb, body)) continue;
                    var n = Contact(side == 0 ? p.a : p.b, side == 0 ? p.b : p.a).normal;
                    float d = Vector2.Dot(move, n);
                    if (d < 0f) move -= n * d;
                }
            return move;
        }

        private static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var body in bodies.ToArray())
                if (body != null) body.Step(dt);

            live.Clear();
            foreach (var c in colliders)
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                var rb = c.attachedRigidbody;
                if (rb == null || rb.simulated) live.Add(new Entry { c = c, rb = rb, s = c.GetShape() });
            }
            live.Sort((x, y) => x.s.min.x.CompareTo(y.s.min.x));

            // This step only records overlapping pairs and sends callbacks. It applies no contact
            // response, whereas Unity's solver separates colliding bodies.
            var now = new Dictionary<long, Pair>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count && live[j].s.min.x <= live[i].s.max.x; j++)
                {
                    var a = live[i];
                    var b = live[j];
                    if (a.s.min.y > b.s.max.y || b.s.min.y > a.s.max.y) continue;
                    if (a.rb == null && b.rb == null || ReferenceEquals(a.rb, b.rb)) continue;
                    if (GetIgnoreLayerCollision(a.c.gameObject.layer, b.c.gameObject.layer) || !Overlap(a.s, b.s)) continue;
                    if (a.c.GetInstanceID() > b.c.GetInstanceID()) (a, b) = (b, a);
                    now[((long)a.c.GetInstanceID() << 32) | (uint)b.c.GetInstanceID()] = new Pair { a = a.c, b = b.c, ra = a.rb, rb = b.rb, trigger = a.c.isTrigger || b.c.isTrigger };
                }

            var old = pairs;
            pairs = now;
            foreach (var p in old)
                if (!now.ContainsKey(p.Key)) Notify(p.Value, "Exit");
            foreach (var p in now.ToArray())
                if (pairs.ContainsKey(p.Key) && !(old.ContainsKey(p.Key) && Resting(p.Value))) Notify(p.Value, old.ContainsKey(p.Key) ? "Stay" : "Enter");
        }

        // Bodies at rest sleep: a touching collision pair sends no Stay while neither body moved this step.
        private static bool Resting(Pair p) =>
            !p.trigger && (p.ra == null || p.ra.stepVelocity == Vector2.zero) && (p.rb == null || p.rb.stepVelocity == Vector2.zero);

        // A collider disabled, deactivated or destroyed leaves its pairs at once (Unity's callbacks on disable).
        internal static void Remove(Collider2D c)
        {
            colliders.Remove(c);
            foreach (var p in pairs.ToArray())
                if ((ReferenceEquals(p.Value.a, c) || ReferenceEquals(p.Value.b, c)) && pairs.Remove(p.Key)) Notify(p.Value, "Exit");
        }

        private static void Notify(Pair p, string phase)
        {
            string message = (p.trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            Deliver(p.a, p.ra, p.b, p.rb, message, p.trigger);
            Deliver(p.b, p.rb, p.a, p.ra, message, p.trigger);
        }

        private static void Deliver(Collider2D self, Rigidbody2D selfBody, Collider2D other, Rigidbody2D otherBody, string message, bool trigger)
        {
            if (self == null) return;
            object arg = other;
            // Each Collision2D here has exactly one contact, found from the shapes' centres, while
            // Unity reports the contact points of the collision manifold, up to two in 2D.
            if (!trigger)
                arg = new Collision2D
                {
                    collider = other, otherCollider = self,
                    relativeVelocity = (otherBody != null ? otherBody.stepVelocity : Vector2.zero) - (selfBody != null ? selfBody.stepVelocity : Vector2.zero),
                    contacts = new[] { Contact(self, other) },
                };
            var go = self.gameObject;
            if (go.activeInHierarchy) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (selfBody != null && selfBody.gameObject != go && selfBody.gameObject.activeInHierarchy)
                selfBody.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        // Contact of self with other: the point on other nearest to self's centre, the normal pointing from other to self.
        private static ContactPoint2D Contact(Collider2D self, Collider2D other)
        {
            Shape s = self.GetShape(), o = other.GetShape();
            var point = Closest(o, s.c);
            var normal = (s.c - point).normalized;
            if (normal == Vector2.zero || Contains(o, s.c)) normal = (s.c - o.c).normalized;
            return new ContactPoint2D { point = point, normal = normal, collider = other, otherCollider = self };
        }

        internal static bool Contains(Shape s, Vector2 p)
        {
            if (s.pts == null) return (p - s.c).sqrMagnitude <= s.r * s.r;
            if (!s.closed || s.pts.Length < 3) return false;
            bool inside = false;
            for (int i = 0, j = s.pts.Length - 1; i < s.pts.Length; j = i++)
            {
                Vector2 a = s.pts[i], b = s.pts[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }

        private static int Segments(Shape s) => s.pts.Length < 2 ? 0 : s.closed ? s.pts.Length : s.pts.Length - 1;

        private static Vector2 Closest(Shape s, Vector2 p)
        {
            if (s.pts == null) { var d = (p - s.c).normalized; return s.c + d * s.r; }
            if (s.pts.Length == 1) return s.pts[0];
            Vector2 best = s.c;
            float bestD = float.MaxValue;
            for (int i = 0; i < Segments(s); i++)
            {
                Vector2 a = s.pts[i], ab = s.pts[(i + 1) % s.pts.Length] - a;
                float len = ab.sqrMagnitude;
                var q = a + ab * (len > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / len) : 0f);
                float d = (p - q).sqrMagnitude;
                if (d < bestD) { bestD = d; best = q; }
            }
            return best;
        }

        private static bool Overlap(Shape a, Shape b)
        {
            if (a.pts == null && b.pts == null) { float r = a.r + b.r; return (a.c - b.c).sqrMagnitude <= r * r; }
            if (b.pts == null) (a, b) = (b, a);
            if (a.pts == null) return Contains(b, a.c) || (b.pts.Length > 0 && (Closest(b, a.c) - a.c).sqrMagnitude <= a.r * a.r);
            for (int i = 0; i < Segments(a); i++)
                for (int j = 0; j < Segments(b); j++)
                    if (Cross(a.pts[i], a.pts[(i + 1) % a.pts.Length], b.pts[j], b.pts[(j + 1) % b.pts.Length])) return true;
            return a.pts.Length > 0 && Contains(b, a.pts[0]) || b.pts.Length > 0 && Contains(a, b.pts[0]);
        }

        private static bool Cross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            if (Math.Max(a.x, b.x) < Math.Min(c.x, d.x) || Math.Max(c.x, d.x) < Math.Min(a.x, b.x)) return false;
            if (Math.Max(a.y, b.y) < Math.Min(c.y, d.y) || Math.Max(c.y, d.y) < Math.Min(a.y, b.y)) return false;
            float Side(Vector2 p, Vector2 q, Vector2 r) => (q.x - p.x) * (r.y - p.y) - (q.y - p.y) * (r.x - p.x);
            return Side(c, d, a) * Side(c, d, b) <= 0f && Side(a, b, c) * Side(a, b, d) <= 0f;
        }
    }
}
