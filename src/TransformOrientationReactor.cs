using UnityEngine;

/// <summary>
/// Gives its transform a pose per orientation: position offset, rotation and scale.
/// </summary>
public class TransformOrientationReactor : OrientationReactor
{
    public TransformData landscapeLeft = new TransformData();
    public TransformData landscapeRight = new TransformData();
    public TransformData portrait = new TransformData();
    public TransformData portraitUpsideDown = new TransformData();

    // The relative offset applied last, taken back before the next one so offsets never add up.
    private Vector3 appliedRelativeOffset = Vector3.zero;

    /// <summary>
    /// Poses the transform for the orientation now, whatever the current one.
    /// </summary>
    public void ForceOrientationChange(DeviceOrientation orientation)
    {
        ApplyTransformData(orientation);
    }

    /// <summary>
    /// Replaces the pose for one orientation. It is used from the next orientation change, enable
    /// or forced change on.
    /// </summary>
    public void UpdateTransformDataForOrientation(TransformData transformData, DeviceOrientation orientation)
    {
        switch (orientation)
        {
            case DeviceOrientation.LandscapeLeft:
                landscapeLeft = transformData;
                break;
            case DeviceOrientation.LandscapeRight:
                landscapeRight = transformData;
                break;
            case DeviceOrientation.Portrait:
                portrait = transformData;
                break;
            case DeviceOrientation.PortraitUpsideDown:
                portraitUpsideDown = transformData;
                break;
        }
    }

    protected override void HandleOrientationChanged(DeviceOrientation orientation, bool animate)
    {
        ApplyTransformData(orientation);
    }

    /// <summary>
    /// Flat and unknown orientations have no pose and leave the transform as it is.
    /// </summary>
    private void ApplyTransformData(DeviceOrientation orientation)
    {
        TransformData data = GetTransformData(orientation);
        if (data == null)
        {
            return;
        }

        Vector3 restPosition = transform.localPosition - appliedRelativeOffset;
        if (data.positionIsRelative)
        {
            transform.localPosition = restPosition + data.localPositionOffset;
            appliedRelativeOffset = data.localPositionOffset;
        }
        else
        {
            transform.localPosition = data.localPositionOffset;
            appliedRelativeOffset = Vector3.zero;
        }

        transform.localEulerAngles = data.localRotation;
        transform.localScale = data.localScale;
    }

    private TransformData GetTransformData(DeviceOrientation orientation)
    {
        switch (orientation)
        {
            case DeviceOrientation.LandscapeLeft:
                return landscapeLeft;
            case DeviceOrientation.LandscapeRight:
                return landscapeRight;
            case DeviceOrientation.Portrait:
                return portrait;
            case DeviceOrientation.PortraitUpsideDown:
                return portraitUpsideDown;
        }
        return null;
    }
}
