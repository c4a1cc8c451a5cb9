// Stand-in for the Unity engine (headless, no renderer): Random, with a fixed seed so headless runs repeat.
namespace UnityEngine
{
    public static partial class Random
    {
        static readonly System.Random rng = new System.Random(12345);

        // min and max both inclusive.
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);

        // max exclusive.
        public static int Range(int min, int max) => min < max ? rng.Next(min, max) : min;
    }
}
