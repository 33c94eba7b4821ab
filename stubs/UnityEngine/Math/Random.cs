// Stand-in for UnityEngine.Random (Unity engine random numbers): seedable xorshift128 generator;
// Range(int, int) excludes the upper bound, Range(float, float) and value include it.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Every member here can be called from any thread, unlike Unity, which throws when Random is
    /// used off the main thread.
    /// </summary>
    public static class Random
    {
        struct State { internal uint s0, s1, s2, s3; }

        static State st;
        static int seedValue;

        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            seedValue = seed;
            uint s = (uint)seed;
            st.s0 = s;
            st.s1 = s = 1812433253u * s + 1;
            st.s2 = s = 1812433253u * s + 1;
            st.s3 = 1812433253u * s + 1;
            if ((st.s0 | st.s1 | st.s2 | st.s3) == 0) st.s3 = 1;
        }

        public static int seed
        {
            get { return seedValue; }
            set { InitState(value); }
        }

        static uint Next()
        {
            uint t = st.s0 ^ (st.s0 << 11);
            st.s0 = st.s1; st.s1 = st.s2; st.s2 = st.s3;
            st.s3 = st.s3 ^ (st.s3 >> 19) ^ t ^ (t >> 8);
            return st.s3;
        }

        // 0..1 inclusive of both ends.
        public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return (int)(min + (long)(Next() % (uint)((long)max - min)));
            return (int)(min - (long)(Next() % (uint)((long)min - max)));
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 d = onUnitSphere;
                return d * (float)Math.Pow(value, 1.0 / 3.0);
            }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float a = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
            }
        }
        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(value);
                return new Vector2(r * (float)Math.Cos(a), r * (float)Math.Sin(a));
            }
        }
        public static Quaternion rotation
        {
            get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); }
        }
    }
}
