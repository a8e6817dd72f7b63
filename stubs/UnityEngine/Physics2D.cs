// Stand-in for the Unity engine: Physics2D queries (overlap, raycast, circle cast), RaycastHit2D, and the
// physics step that moves Rigidbody2Ds and sends the 2D and 3D trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's RaycastHit2D also exposes point, normal, centroid, fraction and transform; this one
    /// has getters only for distance, collider and rigidbody, so the other stored values cannot be
    /// read.
    /// </summary>
    public struct RaycastHit2D
    {
        Vector2 m_Centroid;
        Vector2 m_Point;
        Vector2 m_Normal;
        float m_Distance;
        float m_Fraction;
        Collider2D m_Collider;

        internal RaycastHit2D(Collider2D collider, Vector2 centroid, Vector2 point, Vector2 normal, float distance, float fraction)
        {
            m_Collider = collider;
            m_Centroid = centroid;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
            m_Fraction = fraction;
        }

        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Collider2D collider { get { return m_Collider; } }
        public Rigidbody2D rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesStartInColliders { get; set; } = true;

        static readonly List<Collider2D> colliders = new List<Collider2D>();
        static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        /// <summary>
        /// No code here writes to this matrix, so GetIgnoreLayerCollision reports every valid layer
        /// pair as colliding; in Unity, Physics2D.IgnoreLayerCollision and the project settings
        /// fill it in.
        /// </summary>
        static readonly int[] ignoredLayers = new int[32];
        static Dictionary<long, Collider2D[]> contacts = new Dictionary<long, Collider2D[]>();
        static bool hooked;

        #region Registration and the step

        /// <summary>Hooks the physics step into the frame loop once; every collider and body calls it when made.</summary>
        internal static void EnsureHooked()
        {
            if (hooked) return;
            hooked = true;
            Engine.PhysicsStep += Step;
        }

        internal static void Register(Collider2D c) { colliders.Add(c); }

        internal static void Register(Rigidbody2D b) { bodies.Add(b); }

        static void Step()
        {
            colliders.RemoveAll(c => c.destroyed);
            bodies.RemoveAll(b => b.destroyed);
            float dt = Time.deltaTime;
            foreach (Rigidbody2D body in bodies.ToArray())
                if (body.Live) body.Step(dt);
            UpdateTriggers();
            Physics.UpdateTriggers();
        }

        /// <summary>
        /// Finds the overlapping pairs where one is a trigger and one has a body, then sends Enter for new
        /// pairs, Stay for kept ones and Exit for pairs that parted or lost a collider.
        /// </summary>
        static void UpdateTriggers()
        {
            var live = new List<Collider2D>();
            foreach (Collider2D c in colliders)
                if (c.Usable) live.Add(c);
            int n = live.Count;
            var shapes = new Shape2D[n];
            var owners = new Rigidbody2D[n];
            for (int i = 0; i < n; i++)
            {
                shapes[i] = live[i].WorldShape();
                owners[i] = live[i].attachedRigidbody;
            }

            var now = new Dictionary<long, Collider2D[]>();
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (owners[i] == null && owners[j] == null) continue;
                    if (owners[i] != null && ReferenceEquals(owners[i], owners[j])) continue;
                    if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
                    if (!Geometry2D.Overlaps(shapes[i], shapes[j])) continue;
                    now[PairKey(a, b)] = new[] { a, b };
                }

            var entered = new List<Collider2D[]>();
            var stayed = new List<Collider2D[]>();
            var exited = new List<Collider2D[]>();
            foreach (var pair in now)
                (contacts.ContainsKey(pair.Key) ? stayed : entered).Add(pair.Value);
            foreach (var pair in contacts)
                if (!now.ContainsKey(pair.Key)) exited.Add(pair.Value);
            contacts = now;

            foreach (Collider2D[] p in entered) TriggerMessages.SendBoth(p[0], p[1], "OnTriggerEnter2D");
            foreach (Collider2D[] p in stayed) TriggerMessages.SendBoth(p[0], p[1], "OnTriggerStay2D");
            foreach (Collider2D[] p in exited) TriggerMessages.SendBoth(p[0], p[1], "OnTriggerExit2D");
        }

        internal static long PairKey(Object a, Object b)
        {
            long x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x << 32) | (uint)y : (y << 32) | (uint)x;
        }

        #endregion

        #region Layer collision matrix

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return false;
            return (ignoredLayers[layer1] & (1 << layer2)) != 0;
        }

        #endregion

        #region Queries

        /// <summary>The colliders a query can see, in creation order: usable, on a layer in the mask, triggers only if queries hit them.</summary>
        static List<Collider2D> Candidates(int layerMask)
        {
            var found = new List<Collider2D>();
            foreach (Collider2D c in colliders)
            {
                if (!c.Usable) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !queriesHitTriggers) continue;
                found.Add(c);
            }
            return found;
        }

        static List<Collider2D> Overlapping(Shape2D query, int layerMask)
        {
            var found = new List<Collider2D>();
            foreach (Collider2D c in Candidates(layerMask))
                if (Geometry2D.Overlaps(c.WorldShape(), query)) found.Add(c);
            return found;
        }

        static Shape2D Area(Vector2 pointA, Vector2 pointB)
        {
            Vector2 lo = Vector2.Min(pointA, pointB), hi = Vector2.Max(pointA, pointB);
            return Shape2D.Polygon(new[] { lo, new Vector2(hi.x, lo.y), hi, new Vector2(lo.x, hi.y) });
        }

        /// <summary>Fills the array from the start with as many as fit; slots past the count are left as they were.</summary>
        static int Fill<T>(List<T> found, T[] results)
        {
            if (results == null) return 0;
            int count = Math.Min(found.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = found[i];
            return count;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Overlapping(Shape2D.Circle(point, radius), layerMask).ToArray();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            return Fill(Overlapping(Shape2D.Circle(point, radius), layerMask), results);
        }

        /// <summary>Every collider whose shape contains the point.</summary>
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            var found = new List<Collider2D>();
            foreach (Collider2D c in Candidates(layerMask))
                if (Geometry2D.Contains(c.WorldShape(), point)) found.Add(c);
            return found.ToArray();
        }

        /// <summary>The first collider overlapping the box between two corners (in any order), or null.</summary>
        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers)
        {
            List<Collider2D> found = Overlapping(Area(pointA, pointB), layerMask);
            return found.Count > 0 ? found[0] : null;
        }

        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers)
        {
            return Overlapping(Area(pointA, pointB), layerMask).ToArray();
        }

        public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            return Fill(Overlapping(Area(pointA, pointB), layerMask), results);
        }

        /// <summary>The nearest collider along the ray within the distance; a ray starting inside one hits it at distance 0.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = Cast(origin, 0f, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        /// <summary>Sweeps a circle along the direction; fills the results nearest first and returns the count.</summary>
        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Fill(Cast(origin, radius, direction, distance, layerMask), results);
        }

        /// <summary>Every collider a ray (radius 0) or circle meets within the distance, nearest first.</summary>
        static List<RaycastHit2D> Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            if (float.IsNaN(distance) || distance < 0f) return hits;
            Vector2 dir = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
            radius = Math.Abs(radius);
            foreach (Collider2D c in Candidates(layerMask))
            {
                Shape2D shape = c.WorldShape();
                float t;
                Vector2 normal, point;
                bool hit = radius > 0f
                    ? Geometry2D.CircleCast(shape, origin, radius, dir, distance, out t, out normal, out point)
                    : Geometry2D.Raycast(shape, origin, dir, distance, out t, out normal, out point);
                if (!hit) continue;
                if (t <= 0f && !queriesStartInColliders) continue;
                float fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance;
                hits.Add(new RaycastHit2D(c, origin + dir * t, point, normal, t, fraction));
            }
            // A stable sort keeps creation order among equal distances.
            var order = new List<KeyValuePair<int, RaycastHit2D>>();
            for (int i = 0; i < hits.Count; i++) order.Add(new KeyValuePair<int, RaycastHit2D>(i, hits[i]));
            order.Sort((x, y) => x.Value.distance != y.Value.distance ? x.Value.distance.CompareTo(y.Value.distance) : x.Key.CompareTo(y.Key));
            return order.ConvertAll(p => p.Value);
        }

        #endregion
    }

    /// <summary>Delivers a trigger message to the scripts of a collider's object and of its body's object.</summary>
    internal static class TriggerMessages
    {
        internal static void SendBoth(Collider2D a, Collider2D b, string message)
        {
            Send(a, a.attachedRigidbody, message, b);
            Send(b, b.attachedRigidbody, message, a);
        }

        internal static void SendBoth(Collider a, Collider b, string message)
        {
            Send(a, a.attachedRigidbody, message, b);
            Send(b, b.attachedRigidbody, message, a);
        }

        /// <summary>
        /// Calls the message on every MonoBehaviour of the collider's object and, if the body sits on
        /// another object, of the body's object too. As in Unity, disabled scripts hear trigger messages;
        /// objects that are inactive or destroyed do not.
        /// </summary>
        static void Send(Component self, Component body, string message, Component other)
        {
            if (ReferenceEquals(self, null)) return;
            GameObject go = self.gameObject;
            Deliver(go, message, other);
            if (!ReferenceEquals(body, null) && !body.destroyed && body.gameObject != go) Deliver(body.gameObject, message, other);
        }

        static void Deliver(GameObject go, string message, Component other)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Engine.CallMessage(mb, message, other);
        }
    }

    /// <summary>A world-space 2D shape: a circle, or a convex polygon with its corners counter-clockwise.</summary>
    internal struct Shape2D
    {
        public int kind;            // 0 none, 1 circle, 2 polygon
        public Vector2 center;
        public float radius;
        public Vector2[] points;
        public Vector2 min, max;

        public static Shape2D Circle(Vector2 center, float radius)
        {
            radius = Math.Abs(radius);
            Vector2 r = new Vector2(radius, radius);
            return new Shape2D { kind = 1, center = center, radius = radius, min = center - r, max = center + r };
        }

        public static Shape2D Polygon(Vector2[] points)
        {
            float area = 0f;
            for (int i = 0; i < points.Length; i++)
                area += Geometry2D.Cross(points[i], points[(i + 1) % points.Length]);
            if (area < 0f) Array.Reverse(points);
            Vector2 lo = points[0], hi = points[0];
            foreach (Vector2 p in points)
            {
                lo = Vector2.Min(lo, p);
                hi = Vector2.Max(hi, p);
            }
            return new Shape2D { kind = 2, points = points, min = lo, max = hi, center = (lo + hi) * 0.5f };
        }
    }

    internal static class Geometry2D
    {
        const float Eps = 1e-6f;

        internal static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }

        static float Dot(Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }

        /// <summary>The outward unit normal of a counter-clockwise polygon's edge, or zero for a point-like edge.</summary>
        static Vector2 OutwardNormal(Vector2 a, Vector2 b)
        {
            Vector2 e = b - a;
            float len = (float)Math.Sqrt(e.x * e.x + e.y * e.y);
            return len < Eps ? Vector2.zero : new Vector2(e.y / len, -e.x / len);
        }

        static Vector2 ClosestOnSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 e = b - a;
            float len2 = Dot(e, e);
            if (len2 < Eps * Eps) return a;
            float s = Math.Max(0f, Math.Min(1f, Dot(p - a, e) / len2));
            return a + e * s;
        }

        static bool BoxesTouch(Shape2D a, Shape2D b)
        {
            return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;
        }

        internal static bool Contains(Shape2D s, Vector2 p)
        {
            switch (s.kind)
            {
                case 1:
                    return (p - s.center).sqrMagnitude <= s.radius * s.radius;
                case 2:
                    if (p.x < s.min.x || p.x > s.max.x || p.y < s.min.y || p.y > s.max.y) return false;
                    for (int i = 0; i < s.points.Length; i++)
                    {
                        Vector2 a = s.points[i], b = s.points[(i + 1) % s.points.Length];
                        if (Cross(b - a, p - a) < -Eps) return false;
                    }
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Touching counts as overlapping.</summary>
        internal static bool Overlaps(Shape2D a, Shape2D b)
        {
            if (a.kind == 0 || b.kind == 0 || !BoxesTouch(a, b)) return false;
            if (a.kind == 1 && b.kind == 1)
            {
                float r = a.radius + b.radius;
                return (a.center - b.center).sqrMagnitude <= r * r;
            }
            if (a.kind == 1) return CircleTouchesPolygon(a.center, a.radius, b);
            if (b.kind == 1) return CircleTouchesPolygon(b.center, b.radius, a);
            return !Separated(a.points, b.points) && !Separated(b.points, a.points);
        }

        static bool CircleTouchesPolygon(Vector2 c, float r, Shape2D poly)
        {
            if (Contains(poly, c)) return true;
            for (int i = 0; i < poly.points.Length; i++)
            {
                Vector2 q = ClosestOnSegment(c, poly.points[i], poly.points[(i + 1) % poly.points.Length]);
                if ((q - c).sqrMagnitude <= r * r) return true;
            }
            return false;
        }

        /// <summary>Whether one of p's edge normals separates the two polygons.</summary>
        static bool Separated(Vector2[] p, Vector2[] q)
        {
            for (int i = 0; i < p.Length; i++)
            {
                Vector2 n = OutwardNormal(p[i], p[(i + 1) % p.Length]);
                if (n == Vector2.zero) continue;
                float pMin = float.MaxValue, pMax = float.MinValue, qMin = float.MaxValue, qMax = float.MinValue;
                foreach (Vector2 v in p) { float d = Dot(v, n); pMin = Math.Min(pMin, d); pMax = Math.Max(pMax, d); }
                foreach (Vector2 v in q) { float d = Dot(v, n); qMin = Math.Min(qMin, d); qMax = Math.Max(qMax, d); }
                if (pMax < qMin || qMax < pMin) return true;
            }
            return false;
        }

        /// <summary>A ray (unit direction) against a shape: the entry distance within maxDistance, the surface normal and point. Starting inside hits at 0 facing back along the ray.</summary>
        internal static bool Raycast(Shape2D s, Vector2 o, Vector2 d, float maxDistance, out float t, out Vector2 normal, out Vector2 point)
        {
            t = 0f;
            normal = -d;
            point = o;
            if (s.kind == 1)
            {
                Vector2 m = o - s.center;
                float c = Dot(m, m) - s.radius * s.radius;
                if (c <= 0f) return true;
                float b = Dot(m, d);
                if (b > 0f) return false;
                float disc = b * b - c;
                if (disc < 0f) return false;
                t = -b - (float)Math.Sqrt(disc);
                if (t > maxDistance) return false;
                point = o + d * t;
                normal = (point - s.center).normalized;
                return true;
            }
            if (s.kind != 2) return false;

            // Clip the ray against each edge's half-plane (Cyrus-Beck).
            float tEnter = 0f, tExit = maxDistance;
            Vector2 nEnter = -d;
            for (int i = 0; i < s.points.Length; i++)
            {
                Vector2 a = s.points[i];
                Vector2 n = OutwardNormal(a, s.points[(i + 1) % s.points.Length]);
                if (n == Vector2.zero) continue;
                float num = Dot(n, a - o);
                float den = Dot(n, d);
                if (Math.Abs(den) < Eps)
                {
                    if (num < 0f) return false;
                    continue;
                }
                float tt = num / den;
                if (den < 0f)
                {
                    if (tt > tEnter) { tEnter = tt; nEnter = n; }
                }
                else if (tt < tExit) tExit = tt;
                if (tEnter > tExit) return false;
            }
            t = tEnter;
            normal = nEnter;
            point = o + d * t;
            return true;
        }

        /// <summary>A circle swept along a unit direction against a shape; the point is on the shape's surface. Starting overlapped hits at 0.</summary>
        internal static bool CircleCast(Shape2D s, Vector2 o, float r, Vector2 d, float maxDistance, out float t, out Vector2 normal, out Vector2 point)
        {
            t = 0f;
            normal = -d;
            point = o;
            if (s.kind == 1)
            {
                if (!Raycast(Shape2D.Circle(s.center, s.radius + r), o, d, maxDistance, out t, out normal, out point)) return false;
                if (t > 0f) point = s.center + normal * s.radius;
                else
                {
                    Vector2 away = o - s.center;
                    point = away.sqrMagnitude > 0f ? s.center + away.normalized * Math.Min(s.radius, away.magnitude) : s.center;
                }
                return true;
            }
            if (s.kind != 2) return false;

            if (CircleTouchesPolygon(o, r, s))
            {
                point = Contains(s, o) ? o : ClosestOnPolygon(o, s.points);
                return true;
            }

            // The swept circle meets the polygon grown by r: its edges pushed out, and circles at its corners.
            float best = float.PositiveInfinity;
            for (int i = 0; i < s.points.Length; i++)
            {
                Vector2 a = s.points[i], b = s.points[(i + 1) % s.points.Length];
                Vector2 n = OutwardNormal(a, b);
                if (n == Vector2.zero) continue;
                float den = Dot(n, d);
                if (den >= 0f) continue;
                Vector2 a2 = a + n * r;
                float tt = Dot(n, a2 - o) / den;
                if (tt < 0f || tt > maxDistance || tt >= best) continue;
                Vector2 e = b - a;
                float along = Dot(o + d * tt - a2, e) / Dot(e, e);
                if (along < 0f || along > 1f) continue;
                best = tt;
                normal = n;
                point = a + e * along;
            }
            foreach (Vector2 corner in s.points)
            {
                float tt;
                Vector2 n, p;
                if (!Raycast(Shape2D.Circle(corner, r), o, d, maxDistance, out tt, out n, out p) || tt >= best) continue;
                best = tt;
                normal = n;
                point = corner;
            }
            if (float.IsInfinity(best)) return false;
            t = best;
            return true;
        }

        static Vector2 ClosestOnPolygon(Vector2 p, Vector2[] points)
        {
            Vector2 best = points[0];
            float bestD = float.MaxValue;
            for (int i = 0; i < points.Length; i++)
            {
                Vector2 q = ClosestOnSegment(p, points[i], points[(i + 1) % points.Length]);
                float dd = (q - p).sqrMagnitude;
                if (dd < bestD) { bestD = dd; best = q; }
            }
            return best;
        }
    }
}
