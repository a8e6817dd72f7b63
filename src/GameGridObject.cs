using UnityEngine;

/// <summary>
/// Anything that takes up a cell of the game grid: heroines, enemies, collectibles, tile effectors.
/// The grid keeps gridPosition and prevGridPosition up to date when it adds, swaps or removes the
/// object; a removed object reads gridPosition (0,0) and keeps its last cell in prevGridPosition.
/// </summary>
public class GameGridObject : MonoBehaviour
{
    #region Inspector Properties

    /// <summary>
    /// Where the object stands relative to the tile centre, scaled by GameGrid.offsetMultiplier.
    /// </summary>
    public Vector2 positionOffset;
    /// <summary>
    /// Static objects cannot be pushed, bumped or swapped out of their cell.
    /// </summary>
    public bool isStatic;

    #endregion

    [HideInInspector] public GameGrid gameGrid;
    [HideInInspector] public Point gridPosition;
    [HideInInspector] public Point prevGridPosition;
    /// <summary>
    /// Set while the object is launched from outside the field toward a cell.
    /// </summary>
    [HideInInspector] public bool isOffGrid;

    /// <summary>
    /// The centre of the object's cell in world space.
    /// </summary>
    public Vector3 worldGridPosition
    {
        get { return gameGrid.grid.GridToWorldPosition(gridPosition); }
    }

    /// <summary>
    /// Where the object rests on its cell: the centre plus its scaled offset.
    /// </summary>
    public Vector3 homePosition
    {
        get
        {
            return worldGridPosition + new Vector3(positionOffset.x * gameGrid.offsetMultiplier.x, positionOffset.y * gameGrid.offsetMultiplier.y);
        }
    }

    void Awake()
    {
        gameGrid = GameGrid.instance;
    }

    public void RemoveFromGrid()
    {
        gameGrid.RemoveFromGrid(this);
    }

    /// <summary>
    /// Puts the object back where it rests on its cell, ending any slide or bump offset.
    /// </summary>
    public void ResetPosition()
    {
        transform.position = homePosition;
    }
}
