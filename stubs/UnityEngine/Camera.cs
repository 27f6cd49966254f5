// Stand-in for UnityEngine's Camera and RectTransformUtility: a perspective camera (60° vertical view) on a 1280x720 screen (headless).
using System;

namespace UnityEngine
{
    /// <summary>Looks along its transform's forward axis; maps between world, screen and viewport points.</summary>
    public class Camera : Behaviour
    {
        private static readonly float tanHalf = (float)Math.Tan(Math.PI / 6.0);

        public RenderTexture targetTexture { get; set; }

        private static float aspect { get { return Screen.width / (float)Screen.height; } }

        /// <summary>x, y in pixels (origin bottom left), z the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 _position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (_position - transform.position);
            if (local.z == 0f)
            {
                return new Vector3(0f, 0f, 0f);
            }
            float nx = local.x / (local.z * tanHalf * aspect);
            float ny = local.y / (local.z * tanHalf);
            return new Vector3((nx + 1f) / 2f * Screen.width, (ny + 1f) / 2f * Screen.height, local.z);
        }

        /// <summary>The ray from the camera through the viewport point (0..1 on both axes).</summary>
        public Ray ViewportPointToRay(Vector3 _position)
        {
            Vector3 dir = new Vector3((_position.x * 2f - 1f) * tanHalf * aspect, (_position.y * 2f - 1f) * tanHalf, 1f);
            return new Ray(transform.position, (transform.rotation * dir).normalized);
        }

        public Ray ScreenPointToRay(Vector3 _position)
        {
            return ViewportPointToRay(new Vector3(_position.x / Screen.width, _position.y / Screen.height, 0f));
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>The screen point of a world point; without a camera (overlay UI) world x, y are screen pixels.</summary>
        public static Vector2 WorldToScreenPoint(Camera _cam, Vector3 _worldPoint)
        {
            Vector3 p = _cam == null ? _worldPoint : _cam.WorldToScreenPoint(_worldPoint);
            return new Vector2(p.x, p.y);
        }

        /// <summary>Whether the screen point falls inside the rectangle, seen through the camera (or directly without one).</summary>
        public static bool RectangleContainsScreenPoint(RectTransform _rect, Vector2 _screenPoint, Camera _cam)
        {
            Vector3 world;
            if (_cam == null)
            {
                world = new Vector3(_screenPoint.x, _screenPoint.y, _rect.position.z);
            }
            else
            {
                Ray ray = _cam.ScreenPointToRay(new Vector3(_screenPoint.x, _screenPoint.y, 0f));
                Plane plane = new Plane(_rect.rotation * Vector3.forward, _rect.position);
                if (!plane.Raycast(ray, out float enter))
                {
                    return false;
                }
                world = ray.GetPoint(enter);
            }
            Vector3 local = Quaternion.Inverse(_rect.rotation) * (world - _rect.position);
            Vector3 s = _rect.lossyScale;
            Rect r = _rect.rect;
            float x = s.x == 0f ? 0f : local.x / s.x;
            float y = s.y == 0f ? 0f : local.y / s.y;
            return x >= -r.size.x / 2f && x <= r.size.x / 2f && y >= -r.size.y / 2f && y <= r.size.y / 2f;
        }
    }
}
