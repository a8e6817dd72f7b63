// Stand-in for the Unity engine: game time, advanced by the Engine frame loop.
namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = Engine.FrameTime;
        public static float fixedTime { get { return time; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static int frameCount { get; private set; }

        static float levelLoadTime;

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0 ? 0 : value; }
        }

        internal static void Advance(float frame)
        {
            frameCount++;
            unscaledDeltaTime = frame;
            unscaledTime += frame;
            deltaTime = frame * scale;
            time += deltaTime;
        }

        internal static void LevelLoaded() { levelLoadTime = time; }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = levelLoadTime = 0f;
            frameCount = 0;
            scale = 1f;
        }
    }
}
