// Stand-in for the Unity engine: 2D colliders (Collider2D, CircleCollider2D, BoxCollider2D) as world-space shapes.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The base of the 2D colliders. Its shape lives in the object's local space (offset, size, radius)
    /// and is placed in the world by the transform's position, rotation and lossy scale.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Collider2D()
        {
            Physics2D.EnsureHooked();
            Physics2D.Register(this);
        }

        /// <summary>The Rigidbody2D on this object or the nearest parent that has one.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                if (gameObject == null) return null;
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.gameObject.GetComponent<Rigidbody2D>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        /// <summary>The world-space box around the shape; z is the object's depth with no thickness.</summary>
        public Bounds bounds
        {
            get
            {
                if (gameObject == null) return new Bounds();
                Shape2D s = WorldShape();
                float z = transform.position.z;
                return new Bounds(new Vector3((s.min.x + s.max.x) * 0.5f, (s.min.y + s.max.y) * 0.5f, z),
                                  new Vector3(s.max.x - s.min.x, s.max.y - s.min.y, 0f));
            }
        }

        /// <summary>Whether queries and triggers see this collider now: enabled on an active, live object.</summary>
        internal bool Usable { get { return !destroyed && enabled && gameObject != null && gameObject.activeInHierarchy; } }

        /// <summary>The shape in world space; the base class has none.</summary>
        internal virtual Shape2D WorldShape() { return new Shape2D(); }

        /// <summary>A local point of the shape placed in the world (position, rotation and scale), in 2D.</summary>
        internal Vector2 ToWorld(float x, float y)
        {
            Vector3 p = transform.TransformPoint(new Vector3(x, y, 0f));
            return new Vector2(p.x, p.y);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        /// <summary>The circle's center is the offset placed in the world; its radius is scaled by the larger of |x| and |y| scale.</summary>
        internal override Shape2D WorldShape()
        {
            Vector3 scale = transform.lossyScale;
            float s = Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
            return Shape2D.Circle(ToWorld(offset.x, offset.y), radius * s);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        /// <summary>The box's four corners placed in the world, so rotation and scale (and flips) count.</summary>
        internal override Shape2D WorldShape()
        {
            float hx = size.x * 0.5f;
            float hy = size.y * 0.5f;
            return Shape2D.Polygon(new[]
            {
                ToWorld(offset.x - hx, offset.y - hy),
                ToWorld(offset.x + hx, offset.y - hy),
                ToWorld(offset.x + hx, offset.y + hy),
                ToWorld(offset.x - hx, offset.y + hy),
            });
        }
    }
}
