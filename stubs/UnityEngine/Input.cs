// Stand-in for the Unity engine: input that the host sets each frame (pointer, touches, keys, tilt, orientation).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly List<Touch> touchList = new List<Touch>();

        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; }
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.LandscapeLeft;

        public static int touchCount { get { return touchList.Count; } }

        public static Touch GetTouch(int index) { return touchList[index]; }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }

        public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }

        /// <summary>The host presses or releases a key (or a mouse button as KeyCode.Mouse0..2) for the coming frame.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed && held.Remove(key)) up.Add(key);
        }

        /// <summary>The host sets the touches of the coming frame.</summary>
        public static void SetTouches(params Touch[] frameTouches)
        {
            touchList.Clear();
            touchList.AddRange(frameTouches);
        }

        /// <summary>Called after each frame: presses and releases last one frame.</summary>
        public static void EndFrame()
        {
            down.Clear();
            up.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
            touchList.Clear();
            mousePosition = acceleration = Vector3.zero;
            deviceOrientation = DeviceOrientation.LandscapeLeft;
        }
    }
}
