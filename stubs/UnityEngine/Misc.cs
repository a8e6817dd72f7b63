// Stand-in for the Unity engine: the few platform services the game touches (no network, no GPU, no GUI).
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
    }

    /// <summary>There is no network here: every request ends at once with an error.</summary>
    public class WWW : CustomYieldInstruction
    {
        public WWW(string url) { this.url = url; }

        public string url { get; private set; }

        public string error { get { return "Cannot resolve destination host"; } }

        public string text { get { return ""; } }

        public override bool keepWaiting { get { return false; } }
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }

        public static bool CleanCache() { return true; }
    }

    public static class GUI
    {
        public static Color color = Color.white;

        public static void Label(Rect position, string text) { }

        public static string GetNameOfFocusedControl() { return ""; }
    }

    public enum EventType { KeyDown, KeyUp, Repaint, Layout }

    public class Event
    {
        public static Event current { get; } = new Event();
        public bool isKey { get; set; }
        public KeyCode keyCode { get; set; }
        public EventType type { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { OpenGL2, Direct3D9, Direct3D11, Null, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Vulkan = 21 }
}
