// Stand-in for the 2D Toolkit plugin: tk2dBaseSprite, the sprite state every tk2d sprite holds (sprite name, colour, scale, sorting order), and tk2dSpriteDefinition.
using System;
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor { UpperCenter, UpperRight, MiddleCenter, LowerRight }

    /// <summary>The name of the sprite shown, in its sprite collection.</summary>
    public string spriteName = "";
    /// <summary>The size in pixels of the sprite's art at scale 1 (no art here: a placeholder size).</summary>
    public Vector2 spriteSize = new Vector2(64f, 64f);
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;
    public int SortingOrder;

    public tk2dSpriteDefinition CurrentSprite { get { return new tk2dSpriteDefinition { name = spriteName }; } }

    public void SetSprite(string newSpriteName) { spriteName = newSpriteName ?? ""; }

    /// <summary>The sprite's box in local space, centred on the object.</summary>
    public Bounds GetBounds()
    {
        return new Bounds(Vector3.zero, new Vector3(Mathf.Abs(spriteSize.x * scale.x), Mathf.Abs(spriteSize.y * scale.y), 0f));
    }

    /// <summary>One texel to one pixel of the tk2d camera: scale 1.</summary>
    public void MakePixelPerfect() { scale = Vector3.one; }

    /// <summary>Scales the sprite so that it measures the given size in pixels.</summary>
    public void SetScaledSize(Vector2 size)
    {
        float sx = spriteSize.x != 0f ? size.x / spriteSize.x : 1f;
        float sy = spriteSize.y != 0f ? size.y / spriteSize.y : 1f;
        scale = new Vector3(sx, sy, scale.z);
    }
}

/// <summary>What tk2d knows of one sprite of a collection; here, its name.</summary>
[Serializable]
public class tk2dSpriteDefinition
{
    public string name = "";
}
