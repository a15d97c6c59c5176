// Stand-in for UnityEngine.Random: a seeded xorshift128 generator (InitState, state), and the values drawn from it.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] internal uint s0, s1, s2, s3;
        }

        static State s;

        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            s.s0 = (uint)seed;
            s.s1 = s.s0 * 1812433253u + 1u;
            s.s2 = s.s1 * 1812433253u + 1u;
            s.s3 = s.s2 * 1812433253u + 1u;
        }
        public static State state { get { return s; } set { s = value; } }

        static uint Next()
        {
            uint t = s.s0 ^ (s.s0 << 11);
            s.s0 = s.s1; s.s1 = s.s2; s.s2 = s.s3;
            s.s3 = s.s3 ^ (s.s3 >> 19) ^ t ^ (t >> 8);
            return s.s3;
        }

        // In [0, 1], both ends included.
        public static float value { get { return (Next() & 0x7FFFFF) / 8388607f; } }

        // Minimum included, maximum included.
        public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (maxInclusive - minInclusive) * value; }
        // Minimum included, maximum excluded; min when they are equal.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive) return (int)(minInclusive + (long)(Next() % (ulong)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(Next() % (ulong)((long)minInclusive - maxExclusive)));
        }

        // Uniform in the ball: a direction uniform on the sphere, at a radius whose cube is uniform.
        public static Vector3 insideUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z) * Mathf.Pow(value, 1f / 3f);
            }
        }
        public static Vector2 insideUnitCircle
        {
            get { float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a)); }
        }
    }
}
