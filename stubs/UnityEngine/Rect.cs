// Stand-in for UnityEngine's Rect (headless engine stand-in).
namespace UnityEngine
{
    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public float x { get; }
        public float y { get; }
        public float width { get; }
        public float height { get; }
        public Vector2 size => new Vector2(width, height);
    }
}
