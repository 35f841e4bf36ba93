// Stand-in for UnityEngine.Random (Unity engine): deterministic System.Random underneath, seedable with InitState.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random _rng = new System.Random(0);

        public static void InitState(int seed) { _rng = new System.Random(seed); }
        /// <summary>
        /// Never 1 here, as NextDouble stays below 1; Unity's value can return 1.
        /// </summary>
        public static float value => (float)_rng.NextDouble();
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive) => minInclusive < maxExclusive ? _rng.Next(minInclusive, maxExclusive) : minInclusive;
        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = value * 2f * MathF.PI, r = MathF.Sqrt(value);
                return new Vector2(MathF.Cos(a) * r, MathF.Sin(a) * r);
            }
        }
    }
}
