// Stand-in for the Unity engine: the few 3D physics types (Collider, BoxCollider, SphereCollider, Rigidbody,
// RaycastHit) and Physics queries, as geometry only; 3D trigger messages are sent from the 2D physics step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Collider()
        {
            Physics2D.EnsureHooked();
            Physics.Register(this);
        }

        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                if (gameObject == null) return null;
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        internal bool Usable { get { return !destroyed && enabled && gameObject != null && gameObject.activeInHierarchy; } }

        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

        /// <summary>The point of the shape nearest to p (p itself when inside).</summary>
        internal virtual Vector3 ClosestPoint(Vector3 p) { return transform.position; }

        /// <summary>A ray (unit direction) against the shape: entry distance, normal; starting inside hits at 0.</summary>
        internal virtual bool Raycast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        internal bool TouchesSphere(Vector3 center, float radius)
        {
            return (ClosestPoint(center) - center).sqrMagnitude <= radius * radius;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        /// <summary>The radius scaled by the largest of |x|, |y| and |z| scale.</summary>
        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal override Bounds WorldBounds()
        {
            float r = WorldRadius;
            return new Bounds(WorldCenter, new Vector3(2f * r, 2f * r, 2f * r));
        }

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = WorldCenter;
            float r = WorldRadius;
            Vector3 away = p - c;
            return away.sqrMagnitude <= r * r ? p : c + away.normalized * r;
        }

        internal override bool Raycast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            Vector3 c = WorldCenter;
            float r = WorldRadius;
            Vector3 d = ray.direction;
            Vector3 m = ray.origin - c;
            distance = 0f;
            normal = -d;
            float k = Vector3.Dot(m, m) - r * r;
            // A ray that starts inside the sphere counts as a hit at distance 0 here, with the
            // normal facing back along the ray; Unity's 3D raycasts do not detect a collider that
            // contains the ray's origin.
            if (k <= 0f) return true;
            float b = Vector3.Dot(m, d);
            if (b > 0f) return false;
            float disc = b * b - k;
            if (disc < 0f) return false;
            distance = -b - (float)Math.Sqrt(disc);
            if (distance > maxDistance) return false;
            normal = (ray.GetPoint(distance) - c).normalized;
            return true;
        }
    }

    /// <summary>A box turned with its transform: queries work in the box's own frame.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        Vector3 HalfExtents
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) * 0.5f;
            }
        }

        internal override Bounds WorldBounds()
        {
            Vector3 c = transform.TransformPoint(center);
            Quaternion rot = transform.rotation;
            Vector3 h = HalfExtents;
            var b = new Bounds(c, Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(c + rot * new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
            return b;
        }

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = transform.TransformPoint(center);
            Quaternion rot = transform.rotation;
            Vector3 h = HalfExtents;
            Vector3 local = Quaternion.Inverse(rot) * (p - c);
            Vector3 clamped = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
            return c + rot * clamped;
        }

        internal override bool Raycast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            Vector3 c = transform.TransformPoint(center);
            Quaternion rot = transform.rotation;
            Quaternion inverse = Quaternion.Inverse(rot);
            Vector3 h = HalfExtents;
            Ray local = new Ray(inverse * (ray.origin - c), inverse * ray.direction);
            normal = -ray.direction;
            if (!new Bounds(Vector3.zero, h * 2f).IntersectRay(local, out distance) || distance > maxDistance) return false;
            // A ray whose origin lies in the box counts as a hit here, as with the sphere; in
            // Unity a 3D raycast skips a collider that contains its origin.
            if (distance <= 0f) return true;
            // The face hit is the axis where the local hit point lies furthest out, relative to the box.
            Vector3 p = local.GetPoint(distance);
            int axis = 0;
            float most = -1f;
            for (int i = 0; i < 3; i++)
            {
                float rel = h[i] > 0f ? Math.Abs(p[i]) / h[i] : float.MaxValue;
                if (rel > most) { most = rel; axis = i; }
            }
            Vector3 n = Vector3.zero;
            n[axis] = p[axis] >= 0f ? 1f : -1f;
            normal = rot * n;
            return true;
        }
    }

    /// <summary>A 3D body: it holds its settings and moves nothing; a trigger needs one on either side, as in Unity.</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
    }

    /// <summary>
    /// Unity's RaycastHit exposes normal, transform, barycentric and texture data; this one has
    /// public getters only for point, distance, collider and rigidbody, and the stored normal
    /// cannot be read.
    /// </summary>
    public struct RaycastHit
    {
        Vector3 m_Point;
        Vector3 m_Normal;
        float m_Distance;
        Collider m_Collider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
        }

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }

    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool queriesHitTriggers { get; set; } = true;

        static readonly List<Collider> colliders = new List<Collider>();
        static Dictionary<long, Collider[]> contacts = new Dictionary<long, Collider[]>();

        internal static void Register(Collider c) { colliders.Add(c); }

        static List<Collider> Candidates(int layerMask)
        {
            var found = new List<Collider>();
            foreach (Collider c in colliders)
            {
                if (!c.Usable) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !queriesHitTriggers) continue;
                found.Add(c);
            }
            return found;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        /// <summary>Every collider the ray meets within the distance, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            if (ray.direction.sqrMagnitude == 0f || float.IsNaN(maxDistance) || maxDistance < 0f) return hits.ToArray();
            foreach (Collider c in Candidates(layerMask))
            {
                float distance;
                Vector3 normal;
                if (c.Raycast(ray, maxDistance, out distance, out normal))
                    hits.Add(new RaycastHit(c, ray.GetPoint(distance), normal, distance));
            }
            var order = new List<KeyValuePair<int, RaycastHit>>();
            for (int i = 0; i < hits.Count; i++) order.Add(new KeyValuePair<int, RaycastHit>(i, hits[i]));
            // The sort is by distance, with creation order breaking ties, so the result is nearest
            // first; Unity does not promise any order for RaycastAll.
            order.Sort((x, y) => x.Value.distance != y.Value.distance ? x.Value.distance.CompareTo(y.Value.distance) : x.Key.CompareTo(y.Key));
            return order.ConvertAll(p => p.Value).ToArray();
        }

        /// <summary>Every collider touching the sphere, in creation order.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var found = new List<Collider>();
            foreach (Collider c in Candidates(layerMask))
                if (c.TouchesSphere(position, radius)) found.Add(c);
            return found.ToArray();
        }

        static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider sa) return b.TouchesSphere(sa.WorldCenter, sa.WorldRadius);
            if (b is SphereCollider sb) return a.TouchesSphere(sb.WorldCenter, sb.WorldRadius);
            // Two boxes are compared by their world-aligned bounds, so turned boxes can count as
            // overlapping here where Unity's exact shape test would find a gap.
            return a.WorldBounds().Intersects(b.WorldBounds());
        }

        /// <summary>
        /// Run by the physics step after the 2D triggers: for overlapping 3D pairs where one is a trigger and
        /// one has a Rigidbody, sends OnTriggerEnter, OnTriggerStay and OnTriggerExit(Collider other).
        /// </summary>
        internal static void UpdateTriggers()
        {
            colliders.RemoveAll(c => c.destroyed);
            var live = colliders.FindAll(c => c.Usable);
            int n = live.Count;
            var owners = new Rigidbody[n];
            var boxes = new Bounds[n];
            for (int i = 0; i < n; i++)
            {
                owners[i] = live[i].attachedRigidbody;
                boxes[i] = live[i].WorldBounds();
            }

            var now = new Dictionary<long, Collider[]>();
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                {
                    Collider a = live[i], b = live[j];
                    // These pairs are never checked against a layer collision matrix; in Unity,
                    // layers set to ignore each other get no 3D trigger messages.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (owners[i] == null && owners[j] == null) continue;
                    if (owners[i] != null && ReferenceEquals(owners[i], owners[j])) continue;
                    if (!boxes[i].Intersects(boxes[j]) || !Overlap(a, b)) continue;
                    now[Physics2D.PairKey(a, b)] = new[] { a, b };
                }

            var entered = new List<Collider[]>();
            var stayed = new List<Collider[]>();
            var exited = new List<Collider[]>();
            foreach (var pair in now)
                (contacts.ContainsKey(pair.Key) ? stayed : entered).Add(pair.Value);
            foreach (var pair in contacts)
                if (!now.ContainsKey(pair.Key)) exited.Add(pair.Value);
            contacts = now;

            foreach (Collider[] p in entered) TriggerMessages.SendBoth(p[0], p[1], "OnTriggerEnter");
            foreach (Collider[] p in stayed) TriggerMessages.SendBoth(p[0], p[1], "OnTriggerStay");
            foreach (Collider[] p in exited) TriggerMessages.SendBoth(p[0], p[1], "OnTriggerExit");
        }
    }
}
