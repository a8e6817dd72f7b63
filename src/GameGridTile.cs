using UnityEngine;

/// <summary>
/// The drawn square of one grid cell. GameGrid colours it in a checkerboard and tints it while an
/// enemy marks it dangerous.
/// </summary>
public class GameGridTile : MonoBehaviour
{
    public tk2dBaseSprite sprite;

    public Color color
    {
        get { return sprite.color; }
        set { sprite.color = value; }
    }
}
