// Stand-in for the Unity engine: Application (scene loading through the Engine, platform flags).
namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor { get { return false; } }

        public static bool isPlaying { get { return true; } }

        public static string loadedLevelName { get { return Engine.LoadedLevel; } }

        /// <summary>Unloads the scene at the end of this frame and has the host build the named one.</summary>
        public static void LoadLevel(string name) { Engine.RequestLoad(name); }

    }
}
