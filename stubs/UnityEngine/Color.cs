// Stand-in for UnityEngine's Color (headless engine stand-in).
namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        /// <summary>
        /// Private here; Unity's four-value constructor is public.
        /// </summary>
        Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f, 1f);

        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
    }
}
