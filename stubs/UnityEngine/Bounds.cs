// Stand-in for the Unity engine: Bounds, an axis-aligned box given by its center and extents.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Bounds : IEquatable<Bounds>, IFormattable
    {
        Vector3 m_Center;
        Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Extents * 2f; }
            set { m_Extents = value * 0.5f; }
        }

        public Vector3 extents
        {
            get { return m_Extents; }
            set { m_Extents = value; }
        }

        public Vector3 min
        {
            get { return m_Center - m_Extents; }
            set { SetMinMax(value, max); }
        }

        public Vector3 max
        {
            get { return m_Center + m_Extents; }
            set { SetMinMax(min, value); }
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            m_Extents = (max - min) * 0.5f;
            m_Center = min + m_Extents;
        }

        // Points on the faces count as inside.

        public bool Intersects(Bounds bounds)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            Vector3 otherLo = bounds.min;
            Vector3 otherHi = bounds.max;
            return lo.x <= otherHi.x && hi.x >= otherLo.x
                && lo.y <= otherHi.y && hi.y >= otherLo.y
                && lo.z <= otherHi.z && hi.z >= otherLo.z;
        }

        public void Encapsulate(Vector3 point)
        {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }

        // Grows the size (not the extents) by amount on every axis.

        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            return new Vector3(
                Mathf.Clamp(point.x, lo.x, hi.x),
                Mathf.Clamp(point.y, lo.y, hi.y),
                Mathf.Clamp(point.z, lo.z, hi.z));
        }

        // Slab test; distance is where the ray enters the box (0 when it starts inside).
        public bool IntersectRay(Ray ray, out float distance)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            Vector3 o = ray.origin;
            Vector3 d = ray.direction;
            double tMin = double.NegativeInfinity;
            double tMax = double.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                double t1 = (lo[i] - o[i]) / (double)d[i];
                double t2 = (hi[i] - o[i]) / (double)d[i];
                if (t1 > t2)
                {
                    double tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                if (t1 > tMin)
                    tMin = t1;
                if (t2 < tMax)
                    tMax = t2;
                if (tMin > tMax)
                {
                    distance = 0f;
                    return false;
                }
            }
            if (tMax < 0.0)
            {
                distance = 0f;
                return false;
            }
            distance = (float)Math.Max(0.0, tMin);
            return true;
        }

        public static bool operator ==(Bounds lhs, Bounds rhs)
        {
            return lhs.center == rhs.center && lhs.extents == rhs.extents;
        }

        public static bool operator !=(Bounds lhs, Bounds rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            return other is Bounds b && Equals(b);
        }

        public bool Equals(Bounds other)
        {
            return m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents);
        }

        public override int GetHashCode()
        {
            return m_Center.GetHashCode() ^ (m_Extents.GetHashCode() << 2);
        }

        public override string ToString()
        {
            return ToString("F1", CultureInfo.InvariantCulture);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return "Center: " + m_Center.ToString(format, formatProvider) + ", Extents: " + m_Extents.ToString(format, formatProvider);
        }
    }
}
