/*
 * Declares UI enums for layers, aspect ratios, avatars, conversations and credits, plus
 * serializable transform and color records grouped by flip and orientation.
 */
using UnityEngine;

public enum AELayerBlendingType
{
    NORMAL,
    ADD,
}

public enum AELayerType
{
    COMPOSITION,
    FOOTAGE,
}

public enum AspectRatioSize
{
    Ratio3x2,
    Ratio4x3,
    Ratio16x9,
    Ratio16x10,
}

public enum AvatarPosition
{
    Left,
    Right,
}

public enum ConversationCharacter
{
    Blossom,
    Bubbles,
    Buttercup,
    Professor,
    Mayor,
    Mojo,
    MojoHack,
}

public enum ConversationItemType
{
    Dialogue,
    ChoiceList,
}

public enum CreditType
{
    Space,
    Header,
    Name,
    Title,
}

/// <summary>
/// A default instance has a localScale of zero on every axis, not one.
/// </summary>
[System.Serializable]
public struct FlipScreenTransform
{
    public Vector3 localPosition;
    public Vector3 localRotation;
    public Vector3 localScale;
}

[System.Serializable]
public struct OrientationFlipScreenTransform
{
    public FlipScreenTransform resistFlipTransform;
    public FlipScreenTransform resistFlipTransformOpposite;
    public FlipScreenTransform forceFlipTransform;
}

[System.Serializable]
public struct RendererOrientationReactorData
{
    /// <summary>
    /// A default Color is zero in every channel, including alpha.
    /// </summary>
    public Color materialColor;
}

public enum ScreenSizeType
{
    AspectRatio,
    FixedResolution,
}
