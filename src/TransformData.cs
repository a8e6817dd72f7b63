using UnityEngine;

/// <summary>
/// A transform's pose for one orientation. A relative position offset is added to where the
/// object stands; an absolute one is its local position.
/// </summary>
[System.Serializable]
public class TransformData
{
    public Vector3 localPositionOffset = Vector3.zero;
    public Vector3 localRotation = Vector3.zero;
    public Vector3 localScale = Vector3.one;
    public bool positionIsRelative = true;
}
