// Stand-in for the Unity engine: the screen and the device's orientation, which the host sets.
namespace UnityEngine
{
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public static class Screen
    {
        /// <summary>The long and short side of the device's screen in pixels; width and height follow the orientation.</summary>
        public static int longSide = 1024;
        public static int shortSide = 768;
        static ScreenOrientation current = ScreenOrientation.LandscapeLeft;

        public static ScreenOrientation orientation { get { return current; } set { if (value != ScreenOrientation.Unknown) current = value; } }

        static bool Portrait { get { return current == ScreenOrientation.Portrait || current == ScreenOrientation.PortraitUpsideDown; } }

        public static int width { get { return Portrait ? shortSide : longSide; } }

        public static int height { get { return Portrait ? longSide : shortSide; } }

    }

}
