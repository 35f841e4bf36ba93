// Stand-in for UnityEngine.Time (Unity engine): frame times advanced by EngineRuntime.RunFrame (simulated, so runs are deterministic).
namespace UnityEngine
{
    public class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
            // Advances with the simulated frames here, while Unity reads the real clock.
            realtimeSinceStartup += dt;
        }
    }
}
