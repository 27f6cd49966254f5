// Stand-in for UnityEngine's Rect (headless engine stand-in).
namespace UnityEngine
{
    public struct Rect
    {
        internal Rect(float width, float height) { this.width = width; this.height = height; }

        internal float width { get; }
        internal float height { get; }
        public Vector2 size => new Vector2(width, height);
    }
}
