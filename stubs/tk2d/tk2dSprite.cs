// Stand-in for the 2D Toolkit plugin: tk2dSprite, tk2dSlicedSprite (with its dimensions) and tk2dClippedSprite (with its clip rectangle).
using UnityEngine;

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
    /// <summary>Width and height in pixels of the nine-sliced box.</summary>
    public Vector2 dimensions = new Vector2(64f, 64f);
}

public class tk2dClippedSprite : tk2dBaseSprite
{
    /// <summary>The part of the sprite shown, in 0..1 of its width and height.</summary>
    public Rect ClipRect = new Rect(0f, 0f, 1f, 1f);
}
