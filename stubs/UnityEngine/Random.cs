// Stand-in for UnityEngine's Random (headless engine stand-in).
using System;

namespace UnityEngine
{
    /// <summary>Seeded generator so that runs are repeatable.</summary>
    public static class Random
    {
        const int DefaultSeed = 12345;
        static System.Random rng = new System.Random(DefaultSeed);

        internal static void Reseed(int seed) { rng = new System.Random(seed); }

        /// <summary>In [0, 1]; the float rounding of values just below 1 can give exactly 1.</summary>
        public static float value => (float)rng.NextDouble();

        /// <summary>Both ends included.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;

        /// <summary>max excluded; min when max is not above min.</summary>
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = 2f * (float)rng.NextDouble() - 1f, phi = 2f * MathF.PI * (float)rng.NextDouble();
                float r = MathF.Sqrt(MathF.Max(0f, 1f - z * z));
                return new Vector3(r * MathF.Cos(phi), r * MathF.Sin(phi), z);
            }
        }
    }
}
