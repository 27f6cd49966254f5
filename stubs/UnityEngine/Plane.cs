// Stand-in for UnityEngine's Plane (headless engine stand-in).
namespace UnityEngine
{
    public struct Plane
    {
        Vector3 normal;
        float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        /// <summary>
        /// False with enter 0 when the ray runs parallel; false with a negative enter when the plane lies behind the ray.
        /// </summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(along) < 1e-6f)
            {
                enter = 0f;
                return false;
            }
            enter = -(Vector3.Dot(ray.origin, normal) + distance) / along;
            return enter > 0f;
        }
    }
}
