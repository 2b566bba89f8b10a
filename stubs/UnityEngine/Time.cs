// Stand-in for UnityEngine.Time: the simulated clock that StandIn.Host steps.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return Engine.Time; } }

        public static float deltaTime { get { return Engine.DeltaTime; } }

        public static float unscaledTime { get { return Engine.UnscaledTime; } }

        public static float unscaledDeltaTime { get { return Engine.UnscaledDeltaTime; } }

        /// <summary>
        /// Simulated unscaled time here, unlike Unity's real elapsed seconds.
        /// </summary>
        public static float realtimeSinceStartup { get { return Engine.UnscaledTime; } }

        public static float timeScale
        {
            get { return Engine.TimeScale; }
            set { Engine.TimeScale = value < 0f ? 0f : value; }
        }
    }
}
