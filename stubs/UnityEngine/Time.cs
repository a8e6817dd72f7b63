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
        public static int frameCount { get; private set; }

        static float levelLoadTime;

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0 ? 0 : value; }
        }

        /// <summary>
        /// Unlike Unity, there is no maximumDeltaTime cap: a long frame passes whole into deltaTime
        /// and time.
        /// </summary>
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
