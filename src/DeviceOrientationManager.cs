using UnityEngine;

/// <summary>
/// The way the device is held, as the platform reports it; flat and unknown readings pass through
/// for the orientation manager to ignore.
/// </summary>
public static class DeviceOrientationManager
{
    public static DeviceOrientation deviceOrientation
    {
        get { return Input.deviceOrientation; }
    }
}
