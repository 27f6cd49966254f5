// Stand-in for UnityEngine's colliders, Rigidbody, Physics queries, RaycastHit and LayerMask (headless: simple shapes, no dynamics).
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    /// <summary>A shape around its object's world position; a trigger reports contacts through OnTriggerEnter.</summary>
    public abstract class Collider : Component
    {
        [SerializeField] private bool trigger;

        public bool isTrigger { get { return trigger; } set { trigger = value; } }

        /// <summary>The world box around the shape (centre, half extents).</summary>
        internal abstract void Bounds(out Vector3 _centre, out Vector3 _half);

        internal abstract bool Overlaps(Collider _other);

        /// <summary>Distance along the ray to the shape, or -1 when missed.</summary>
        internal abstract float Hit(Ray _ray);

        internal static Vector3 Abs(Vector3 _v)
        {
            return new Vector3(Math.Abs(_v.x), Math.Abs(_v.y), Math.Abs(_v.z));
        }
    }

    public sealed class SphereCollider : Collider
    {
        [SerializeField] private float sphereRadius = 0.5f;

        public float radius { get { return sphereRadius; } set { sphereRadius = value; } }

        internal float WorldRadius
        {
            get
            {
                Vector3 s = Abs(transform.lossyScale);
                return sphereRadius * Math.Max(s.x, Math.Max(s.y, s.z));
            }
        }

        internal override void Bounds(out Vector3 _centre, out Vector3 _half)
        {
            _centre = transform.position;
            float r = WorldRadius;
            _half = new Vector3(r, r, r);
        }

        internal override bool Overlaps(Collider _other)
        {
            Vector3 c = transform.position;
            float r = WorldRadius;
            if (_other is SphereCollider s)
            {
                float sum = r + s.WorldRadius;
                return (s.transform.position - c).sqrMagnitude <= sum * sum;
            }
            _other.Bounds(out Vector3 oc, out Vector3 oh);
            Vector3 d = new Vector3(Clamp(c.x, oc.x, oh.x), Clamp(c.y, oc.y, oh.y), Clamp(c.z, oc.z, oh.z)) - c;
            return d.sqrMagnitude <= r * r;
        }

        private static float Clamp(float _v, float _c, float _h)
        {
            return Math.Clamp(_v, _c - _h, _c + _h);
        }

        internal override float Hit(Ray _ray)
        {
            Vector3 oc = _ray.GetPoint(0f) - transform.position;
            Vector3 dir = (_ray.GetPoint(1f) - _ray.GetPoint(0f)).normalized;
            float b = oc.x * dir.x + oc.y * dir.y + oc.z * dir.z;
            float r = WorldRadius;
            float disc = b * b - (oc.sqrMagnitude - r * r);
            if (disc < 0f)
            {
                return -1f;
            }
            float root = (float)Math.Sqrt(disc);
            float t = -b - root >= 0f ? -b - root : -b + root;
            return t >= 0f ? t : -1f;
        }
    }

    /// <summary>An axis-aligned box of size (scaled, not rotated) around the object's position.</summary>
    public sealed class BoxCollider : Collider
    {
        [SerializeField] private Vector3 boxSize = Vector3.one;

        public Vector3 size { get { return boxSize; } set { boxSize = value; } }

        internal override void Bounds(out Vector3 _centre, out Vector3 _half)
        {
            _centre = transform.position;
            Vector3 s = Abs(transform.lossyScale);
            _half = new Vector3(boxSize.x * s.x / 2f, boxSize.y * s.y / 2f, boxSize.z * s.z / 2f);
        }

        internal override bool Overlaps(Collider _other)
        {
            if (_other is SphereCollider)
            {
                return _other.Overlaps(this);
            }
            Bounds(out Vector3 c, out Vector3 h);
            _other.Bounds(out Vector3 oc, out Vector3 oh);
            return Math.Abs(c.x - oc.x) <= h.x + oh.x && Math.Abs(c.y - oc.y) <= h.y + oh.y
                && Math.Abs(c.z - oc.z) <= h.z + oh.z;
        }

        internal override float Hit(Ray _ray)
        {
            Bounds(out Vector3 c, out Vector3 h);
            float near = 0f;
            float far = float.MaxValue;
            Vector3 ro = _ray.GetPoint(0f);
            Vector3 rd = (_ray.GetPoint(1f) - ro).normalized;
            float[] o = { ro.x, ro.y, ro.z };
            float[] d = { rd.x, rd.y, rd.z };
            float[] lo = { c.x - h.x, c.y - h.y, c.z - h.z };
            float[] hi = { c.x + h.x, c.y + h.y, c.z + h.z };
            for (int i = 0; i < 3; i++)
            {
                if (d[i] == 0f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        return -1f;
                    }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i];
                float t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far ? near : -1f;
        }
    }

    /// <summary>Flags only: nothing moves by physics here.</summary>
    public sealed class Rigidbody : Component
    {
        [SerializeField] private bool kinematic;
        [SerializeField] private bool gravity = true;

        public bool isKinematic { get { return kinematic; } set { kinematic = value; } }

        public bool useGravity { get { return gravity; } set { gravity = value; } }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }

        internal float distance;
    }

    public static class LayerMask
    {
        private static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Player", "Enemy", "Projectile",
            "EnemyProjectile", "Chest"
        };

        /// <summary>The layer's index, or -1 for an unknown name.</summary>
        public static int NameToLayer(string _layerName)
        {
            return string.IsNullOrEmpty(_layerName) ? -1 : Array.IndexOf(names, _layerName);
        }
    }

    /// <summary>Ray queries and trigger contacts over the colliders of active objects in loaded scenes.</summary>
    public static class Physics
    {
        private static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Ray _ray, out RaycastHit _hitInfo, float _maxDistance, int _layerMask)
        {
            RaycastHit[] hits = RaycastAll(_ray, _maxDistance, _layerMask);
            _hitInfo = default(RaycastHit);
            foreach (RaycastHit h in hits)
            {
                if (_hitInfo.collider == null || h.distance < _hitInfo.distance)
                {
                    _hitInfo = h;
                }
            }
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray _ray, float _maxDistance, int _layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in LiveColliders())
            {
                if ((_layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                float t = c.Hit(_ray);
                if (t >= 0f && t <= _maxDistance)
                {
                    hits.Add(new RaycastHit { collider = c, distance = t });
                }
            }
            return hits.ToArray();
        }

        private static List<Collider> LiveColliders()
        {
            List<Collider> all = new List<Collider>();
            foreach (GameObject root in Engine.Roots.ToArray())
            {
                all.AddRange(root.GetComponentsInChildren<Collider>());
            }
            return all;
        }

        /// <summary>Sends OnTriggerEnter to both sides of each overlapping pair (one a trigger) whose contact begins now.</summary>
        internal static void StepTriggers()
        {
            List<Collider> all = LiveColliders();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i];
                    Collider b = all[j];
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.Overlaps(b))
                    {
                        now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                    }
                }
            }
            foreach ((Collider a, Collider b) in now)
            {
                if (!contacts.Contains((a, b)))
                {
                    Engine.SendTrigger(a, b);
                    Engine.SendTrigger(b, a);
                }
            }
            contacts.Clear();
            contacts.UnionWith(now);
        }

        internal static void Clear()
        {
            contacts.Clear();
        }
    }
}
