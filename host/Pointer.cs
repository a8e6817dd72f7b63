// The host's pointer: one finger, fed to the engine stand-in as both the mouse and a touch.
using UnityEngine;

namespace GameHost
{
    public static class Pointer
    {
        const int SwipeFrames = 6;   // 0.2 s at 30 frames a second
        static Vector2 last;

        static void Frame(Vector2 position, TouchPhase phase, KeyCode? press, bool? pressed)
        {
            Input.mousePosition = position;
            if (press.HasValue) Input.SetKey(press.Value, pressed.Value);
            Input.SetTouches(new Touch { fingerId = 0, position = position, deltaPosition = position - last, phase = phase, tapCount = 1 });
            last = position;
            Engine.Step();
            // A finger that stays down is stationary in the frames that follow, until the next command.
            if (phase == TouchPhase.Ended) Input.SetTouches();
            else Input.SetTouches(new Touch { fingerId = 0, position = position, phase = TouchPhase.Stationary, tapCount = 1 });
        }

        public static void Down(Vector2 position) { last = position; Frame(position, TouchPhase.Began, KeyCode.Mouse0, true); }

        public static void Drag(Vector2 position) { Frame(position, TouchPhase.Moved, null, null); }

        public static void Up() { Frame(last, TouchPhase.Ended, KeyCode.Mouse0, false); }

        public static void Tap(Vector2 position)
        {
            Down(position);
            Up();
        }

        public static void Swipe(Vector2 from, Vector2 to)
        {
            Down(from);
            for (int i = 1; i <= SwipeFrames; i++) Drag(Vector2.Lerp(from, to, (float)i / SwipeFrames));
            Up();
        }

        /// <summary>Where the grid's cell (column, row) is drawn on the screen.</summary>
        public static Vector2 CellOnScreen(float column, float row)
        {
            return Scenes.CellOnScreen(column, row);
        }
    }
}
