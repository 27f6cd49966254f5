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

        internal float WorldRadius
        {
            get
            {
                Vector3 s = Abs(transform.lossyScale);
                return sphereRadius * Math.Max(s.x, Math.Max(s.y, s.z));
            }
        }

        internal override bool Overlaps(Collider _other)
        {
            // The sphere is centred on the object's position, while Unity's SphereCollider also
            // applies its center offset.
            Vector3 c = transform.position;
            float r = WorldRadius;
            SphereCollider s = (SphereCollider)_other;
            float sum = r + s.WorldRadius;
            return (s.transform.position - c).sqrMagnitude <= sum * sum;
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
            // A ray that starts inside the sphere reports its exit distance here, whereas Unity's
            // raycasts ignore colliders containing the ray's origin.
            float t = -b - root >= 0f ? -b - root : -b + root;
            return t >= 0f ? t : -1f;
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
        /// <summary>
        /// A fixed table stands in for the project's layer settings, which Unity reads instead.
        /// </summary>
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
                    // Pairs count with no Rigidbody on either side, and only entering is reported;
                    // Unity needs a Rigidbody on one side for trigger messages and also sends
                    // OnTriggerStay and OnTriggerExit.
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
