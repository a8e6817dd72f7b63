// Stand-in for the Unity engine: Debug.Log* print to standard output (or the writer a host sets); Draw* do nothing.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Where the log goes; the host and tests may point it elsewhere.</summary>
        public static TextWriter Output = Console.Out;

        static void Write(string kind, object message)
        {
            Output.WriteLine(kind + (message == null ? "Null" : message.ToString()));
        }

        public static void Log(object message) { Write("", message); }
        /// <summary>
        /// The context is ignored here; Unity uses it to point the Console entry at that object.
        /// </summary>
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }

        /// <summary>
        /// Empty here; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() { return Environment.StackTrace; }
    }
}
