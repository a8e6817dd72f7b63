// Stand-in for the 2D Toolkit plugin: tk2dCamera (zoom, projection settings, native resolution) and tk2dCameraAnchor (anchor point and pixel offset).
using System;
using UnityEngine;

/// <summary>The tk2d camera's own settings; the game reads its perspective field of view.</summary>
public class tk2dCamera : MonoBehaviour
{
    public float ZoomFactor = 1f;
    public tk2dCameraSettings CameraSettings = new tk2dCameraSettings();
    /// <summary>The screen size the game's art is made for: 1024x768 landscape.</summary>
    public Vector2 NativeResolution = new Vector2(1024f, 768f);
}

[Serializable]
public class tk2dCameraSettings
{
    public float fieldOfView = 60f;
}

/// <summary>
/// Pins its object to a point of the camera's screen, offset in pixels. Holds the state the game
/// sets; it does not move the object.
/// </summary>
public class tk2dCameraAnchor : MonoBehaviour
{
    public tk2dBaseSprite.Anchor AnchorPoint = tk2dBaseSprite.Anchor.MiddleCenter;
    public Vector2 AnchorOffsetPixels;
    /// <summary>The UnityEngine.Camera anchored to, kept as an Object.</summary>
    public UnityEngine.Object AnchorCamera;
}
