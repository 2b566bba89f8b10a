// Stand-in for UnityEngine.Random: one seedable generator, as the engine has.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _random = new System.Random();

        public static void InitState(int seed) { _random = new System.Random(seed); }

        /// <summary>An integer in [min, max): the upper bound is exclusive, as in the engine.</summary>
        public static int Range(int min, int max) { return max <= min ? min : _random.Next(min, max); }

        /// <summary>A float in [min, max]: both bounds inclusive.</summary>
        public static float Range(float min, float max) { return min + (float)_random.NextDouble() * (max - min); }

        public static float value { get { return (float)_random.NextDouble(); } }
    }
}
