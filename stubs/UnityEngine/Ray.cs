// Stand-in for UnityEngine's Ray (headless engine stand-in).
namespace UnityEngine
{
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

        internal Vector3 origin { get; }
        /// <summary>Unit length.</summary>
        internal Vector3 direction { get; }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }
}
