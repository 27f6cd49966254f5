// Stand-in for UnityEngine's Quaternion (headless engine stand-in).
using System;

namespace UnityEngine
{
    /// <summary>Unit rotation; Euler angles in degrees, applied Z, then X, then Y (left-handed, y up).</summary>
    public struct Quaternion
    {
        const float Deg = 180f / MathF.PI, Rad = MathF.PI / 180f;

        /// <summary>
        /// The components are internal here, while Unity exposes x, y, z and w as public fields.
        /// </summary>
        internal float x, y, z, w;

        /// <summary>
        /// This constructor is private here, while Unity's four-float constructor is public.
        /// </summary>
        Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion Euler(float x, float y, float z)
        {
            float hx = x * Rad * 0.5f, hy = y * Rad * 0.5f, hz = z * Rad * 0.5f;
            return new Quaternion(0f, MathF.Sin(hy), 0f, MathF.Cos(hy))
                * new Quaternion(MathF.Sin(hx), 0f, 0f, MathF.Cos(hx))
                * new Quaternion(0f, 0f, MathF.Sin(hz), MathF.Cos(hz));
        }

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        /// <summary>
        /// This property can only be read in this stub, while Unity's eulerAngles can also be set.
        /// </summary>
        public Vector3 eulerAngles
        {
            get
            {
                float m10 = 2f * (x * y + w * z), m11 = 1f - 2f * (x * x + z * z);
                float cx = MathF.Sqrt(m10 * m10 + m11 * m11), ay, az = 0f;
                float ax = MathF.Atan2(2f * (w * x - y * z), cx);
                if (cx > 1e-4f)
                {
                    ay = MathF.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
                    az = MathF.Atan2(m10, m11);
                }
                else
                    ay = MathF.Atan2(2f * (w * y - x * z), 1f - 2f * (y * y + z * z));
                return new Vector3(Wrap(ax * Deg), Wrap(ay * Deg), Wrap(az * Deg));
            }
        }

        static float Wrap(float deg)
        {
            deg %= 360f;
            return deg < 0f ? deg + 360f : deg;
        }

        static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        static Quaternion Normalized(Quaternion q)
        {
            float m = MathF.Sqrt(Dot(q, q));
            return m < 1e-12f ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        public static Quaternion Inverse(Quaternion q)
        {
            float n = Dot(q, q);
            return n < 1e-12f ? q : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 a = fromDirection.normalized, b = toDirection.normalized;
            float d = Vector3.Dot(a, b);
            if (d < -0.999999f)
            {
                Vector3 axis = Vector3.Cross(Vector3.right, a);
                if (axis.sqrMagnitude < 1e-6f)
                    axis = Vector3.Cross(Vector3.up, a);
                axis = axis.normalized;
                return new Quaternion(axis.x, axis.y, axis.z, 0f);
            }
            Vector3 c = Vector3.Cross(a, b);
            return Normalized(new Quaternion(c.x, c.y, c.z, 1f + d));
        }

        /// <summary>
        /// Only the two-argument form exists here, while Unity also has an overload whose upwards
        /// defaults to Vector3.up.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized;
            if (f.sqrMagnitude == 0f)
                return identity;
            Vector3 r = Vector3.Cross(upwards, f);
            if (r.sqrMagnitude < 1e-12f)
                return FromToRotation(Vector3.forward, f);
            r = r.normalized;
            Vector3 u = Vector3.Cross(f, r);
            // Rotation matrix with columns r, u, f.
            float trace = r.x + u.y + f.z;
            Quaternion q;
            if (trace > 0f)
            {
                float s = MathF.Sqrt(trace + 1f) * 2f;
                q = new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
            }
            else if (r.x > u.y && r.x > f.z)
            {
                float s = MathF.Sqrt(1f + r.x - u.y - f.z) * 2f;
                q = new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            else if (u.y > f.z)
            {
                float s = MathF.Sqrt(1f + u.y - r.x - f.z) * 2f;
                q = new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            else
            {
                float s = MathF.Sqrt(1f + f.z - r.x - u.y) * 2f;
                q = new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, 0.25f * s, (r.y - u.x) / s);
            }
            return Normalized(q);
        }

        /// <summary>
        /// Angle and SlerpUnclamped are private here, while Unity makes both public, as it does
        /// Dot.
        /// </summary>
        static float Angle(Quaternion a, Quaternion b)
        {
            float d = MathF.Min(MathF.Abs(Dot(a, b)), 1f);
            return d > 0.999999f ? 0f : 2f * MathF.Acos(d) * Deg;
        }

        static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float d = Dot(a, b);
            if (d < 0f)
            {
                d = -d;
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            }
            float wa = 1f - t, wb = t;
            if (d < 0.9995f)
            {
                float th = MathF.Acos(d), s = MathF.Sin(th);
                wa = MathF.Sin(wa * th) / s;
                wb = MathF.Sin(wb * th) / s;
            }
            return Normalized(new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w));
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => SlerpUnclamped(a, b, Mathf.Clamp01(t));

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            return angle == 0f ? to : SlerpUnclamped(from, to, MathF.Min(1f, maxDegreesDelta / angle));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2f * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }
    }
}
