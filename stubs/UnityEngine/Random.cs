// Stand-in for the Unity engine: Random, a seedable global random source (seed 0 at start, so runs repeat).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random(0);
        static int currentSeed = 0;

        public static void InitState(int seed)
        {
            currentSeed = seed;
            generator = new System.Random(seed);
        }

        // Uniform in 0..1 with both ends reachable (2^24 + 1 evenly spaced steps).
        public static float value
        {
            get { return generator.Next(0, 0x1000001) / 16777216f; }
        }

        static double NextDouble()
        {
            return generator.NextDouble();
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            if (t >= 1f)
                return maxInclusive;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // max is exclusive; when max <= min the result is min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
                return minInclusive;
            return generator.Next(minInclusive, maxExclusive);
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = NextDouble() * 2.0 - 1.0;
                double angle = NextDouble() * 2.0 * Math.PI;
                double r = Math.Sqrt(Math.Max(0.0, 1.0 - z * z));
                return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
            }
        }

        // Uniformly distributed rotation.

    }
}
