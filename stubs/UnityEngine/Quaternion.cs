// Stand-in for the Unity engine: Quaternion, a rotation (Euler order Z, then X, then Y, in degrees).
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Quaternion : IEquatable<Quaternion>, IFormattable
    {
        public const float kEpsilon = 0.000001f;

        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        // Euler angles in degrees, each in 0..360; reading inverts Euler(x, y, z).
        public Vector3 eulerAngles
        {
            get { return ToEuler(this); }
            set { this = Euler(value); }
        }

        public static Quaternion Normalize(Quaternion q)
        {
            float mag = (float)Math.Sqrt(Dot(q, q));
            if (mag < Mathf.Epsilon)
                return identity;
            return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
        }

        public static float Dot(Quaternion a, Quaternion b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * Math.PI / 360.0;
            double hy = y * Math.PI / 360.0;
            double hz = z * Math.PI / 360.0;
            double sx = Math.Sin(hx), cx = Math.Cos(hx);
            double sy = Math.Sin(hy), cy = Math.Cos(hy);
            double sz = Math.Sin(hz), cz = Math.Cos(hz);
            // q = qy * qx * qz : rotate about Z first, then X, then Y.
            double qw = cy * cx * cz + sy * sx * sz;
            double qx = cy * sx * cz + sy * cx * sz;
            double qy = sy * cx * cz - cy * sx * sz;
            double qz = cy * cx * sz - sy * sx * cz;
            return new Quaternion((float)qx, (float)qy, (float)qz, (float)qw);
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        static Vector3 ToEuler(Quaternion q)
        {
            double x = q.x, y = q.y, z = q.z, w = q.w;
            double norm = x * x + y * y + z * z + w * w;
            if (norm < 1e-12)
                return Vector3.zero;
            double inv = 1.0 / Math.Sqrt(norm);
            x *= inv; y *= inv; z *= inv; w *= inv;

            // Rotation matrix entries used to pull the angles back out of R = Ry * Rx * Rz.
            double m12 = 2.0 * (y * z - w * x);
            double sinX = -m12;
            double ax, ay, az;
            if (sinX >= 0.999999)
            {
                ax = Math.PI / 2.0;
                az = 0.0;
                ay = Math.Atan2(-2.0 * (x * z - w * y), 1.0 - 2.0 * (y * y + z * z));
            }
            else if (sinX <= -0.999999)
            {
                ax = -Math.PI / 2.0;
                az = 0.0;
                ay = Math.Atan2(-2.0 * (x * z - w * y), 1.0 - 2.0 * (y * y + z * z));
            }
            else
            {
                ax = Math.Asin(sinX);
                ay = Math.Atan2(2.0 * (x * z + w * y), 1.0 - 2.0 * (x * x + y * y));
                az = Math.Atan2(2.0 * (x * y + w * z), 1.0 - 2.0 * (x * x + z * z));
            }
            return new Vector3(WrapDegrees(ax), WrapDegrees(ay), WrapDegrees(az));
        }

        static float WrapDegrees(double radians)
        {
            double deg = radians * (180.0 / Math.PI);
            deg %= 360.0;
            if (deg < 0.0)
                deg += 360.0;
            float result = (float)deg;
            if (result >= 360f)
                result = 0f;
            return result;
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float mag = axis.magnitude;
            if (mag < Vector3.kEpsilon)
                return identity;
            double half = angle * Math.PI / 360.0;
            float s = (float)Math.Sin(half) / mag;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        public static Quaternion Inverse(Quaternion rotation)
        {
            float sqr = Dot(rotation, rotation);
            if (sqr < Mathf.Epsilon)
                return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
            return new Quaternion(-rotation.x / sqr, -rotation.y / sqr, -rotation.z / sqr, rotation.w / sqr);
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            return LookRotation(forward, Vector3.up);
        }

        // Rotation whose forward (+Z) is along forward and whose up (+Y) leans towards upwards.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized;
            if (f.sqrMagnitude < 0.5f)
                return identity;
            Vector3 r = Vector3.Cross(upwards, f);
            if (r.sqrMagnitude < 1e-12f)
                return FromToRotation(Vector3.forward, f);
            r = r.normalized;
            Vector3 u = Vector3.Cross(f, r);
            return FromBasis(r, u, f);
        }

        static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
        {
            double m00 = r.x, m10 = r.y, m20 = r.z;
            double m01 = u.x, m11 = u.y, m21 = u.z;
            double m02 = f.x, m12 = f.y, m22 = f.z;
            double trace = m00 + m11 + m22;
            double qx, qy, qz, qw;
            if (trace > 0.0)
            {
                double s = Math.Sqrt(trace + 1.0) * 2.0;
                qw = 0.25 * s;
                qx = (m21 - m12) / s;
                qy = (m02 - m20) / s;
                qz = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2.0;
                qw = (m21 - m12) / s;
                qx = 0.25 * s;
                qy = (m01 + m10) / s;
                qz = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2.0;
                qw = (m02 - m20) / s;
                qx = (m01 + m10) / s;
                qy = 0.25 * s;
                qz = (m12 + m21) / s;
            }
            else
            {
                double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2.0;
                qw = (m10 - m01) / s;
                qx = (m02 + m20) / s;
                qy = (m12 + m21) / s;
                qz = 0.25 * s;
            }
            return Normalize(new Quaternion((float)qx, (float)qy, (float)qz, (float)qw));
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 f = fromDirection.normalized;
            Vector3 t = toDirection.normalized;
            if (f.sqrMagnitude < 0.5f || t.sqrMagnitude < 0.5f)
                return identity;
            float d = Vector3.Dot(f, t);
            if (d >= 1f - kEpsilon)
                return identity;
            if (d <= -1f + kEpsilon)
            {
                Vector3 axis = Vector3.Cross(Vector3.right, f);
                if (axis.sqrMagnitude < 1e-6f)
                    axis = Vector3.Cross(Vector3.up, f);
                return AngleAxis(180f, axis);
            }
            Vector3 c = Vector3.Cross(f, t);
            return Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
        }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            // v' = v + w * t + q.xyz x t, where t = 2 * (q.xyz x v)
            float tx = 2f * (rotation.y * point.z - rotation.z * point.y);
            float ty = 2f * (rotation.z * point.x - rotation.x * point.z);
            float tz = 2f * (rotation.x * point.y - rotation.y * point.x);
            return new Vector3(
                point.x + rotation.w * tx + (rotation.y * tz - rotation.z * ty),
                point.y + rotation.w * ty + (rotation.z * tx - rotation.x * tz),
                point.z + rotation.w * tz + (rotation.x * ty - rotation.y * tx));
        }

        public static bool operator ==(Quaternion lhs, Quaternion rhs)
        {
            return Dot(lhs, rhs) > 1f - kEpsilon;
        }

        public static bool operator !=(Quaternion lhs, Quaternion rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            return other is Quaternion q && Equals(q);
        }

        public bool Equals(Quaternion other)
        {
            return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        }

        public override string ToString()
        {
            return ToString("F1", CultureInfo.InvariantCulture);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
                format = "F1";
            if (formatProvider == null)
                formatProvider = CultureInfo.InvariantCulture;
            return "(" + x.ToString(format, formatProvider) + ", " + y.ToString(format, formatProvider) + ", "
                + z.ToString(format, formatProvider) + ", " + w.ToString(format, formatProvider) + ")";
        }
    }
}
