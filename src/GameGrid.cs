using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// The stage's play field: columns x rows cells laid out from the stage's Spawner, with the grid's
/// top-left corner at this object's position. Each cell holds a tile and the grid objects standing
/// on it. Around the field lies a loop area, rowLoopDepth cells beside each row and
/// columnLoopDepth cells above and below each column, where thrown objects travel when they leave
/// the field before re-entering it on the opposite side. Enemies about to attack mark cells as
/// dangerous, which tints their tiles.
/// </summary>
public class GameGrid : MonoBehaviour
{
    public static GameGrid instance;

    #region Inspector Properties

    /// <summary>
    /// World size of one cell.
    /// </summary>
    public Vector2 tileSize = new Vector2(108f, 108f);
    /// <summary>
    /// The checkerboard colours: tileColor1 where column + row is even, tileColor2 where it is odd.
    /// </summary>
    public Color tileColor1;
    public Color tileColor2;
    public Color dangerTileColor;
    /// <summary>
    /// Seconds AddToGrid takes to slide an object onto its cell when asked to move it.
    /// </summary>
    public float moveToPositionDuration;
    public GameGridLoopMode loopMode;
    /// <summary>
    /// Loop cells on each side of every row, and above and below every column.
    /// </summary>
    public int rowLoopDepth = 1;
    public int columnLoopDepth = 1;

    #endregion

    [HideInInspector] public int columns;
    [HideInInspector] public int rows;
    [HideInInspector] public int initialColumns;
    [HideInInspector] public int initialRows;

    private const string TilePrefabPath = "Prefabs/GameGridTile";

    private Grid2D _grid;
    /// <summary>
    /// Indexed from the loop area's top-left cell; the corners beyond both edges stay null.
    /// </summary>
    private GameGridTileData[,] gridData;
    private Dictionary<Actor, List<GameGridTileData>> dangerTiles = new Dictionary<Actor, List<GameGridTileData>>();

    #region Properties

    public Grid2D grid
    {
        get { return _grid; }
    }

    public float width
    {
        get { return columns * tileSize.x; }
    }

    public float height
    {
        get { return rows * tileSize.y; }
    }

    /// <summary>
    /// Object offsets are mirrored while the device is upside down, so characters still stand on
    /// the side of their tile that faces the bottom of the screen.
    /// </summary>
    public Vector2 offsetMultiplier
    {
        get
        {
            return (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown) ? -Vector2.one : Vector2.one;
        }
    }

    #endregion

    #region Unity Functions

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    #endregion

    #region Layout

    /// <summary>
    /// Lays out the field and its loop area, centred on the world origin, with one tile for every
    /// cell.
    /// </summary>
    public void CreateGrid(int newColumns, int newRows)
    {
        columns = initialColumns = newColumns;
        rows = initialRows = newRows;

        transform.position = new Vector3(-width / 2f, height / 2f, transform.position.z);
        _grid = new Grid2D(transform.position, tileSize);

        gridData = new GameGridTileData[columns + rowLoopDepth * 2, rows + columnLoopDepth * 2];
        GameObject tilePrefab = Resources.Load(TilePrefabPath) as GameObject;

        for (int x = -rowLoopDepth; x < columns + rowLoopDepth; x++)
        {
            for (int y = -columnLoopDepth; y < rows + columnLoopDepth; y++)
            {
                Point point = new Point(x, y);
                if (!IsGridPositionInBounds(point, true))
                {
                    continue;
                }

                GameObject tileObject = Instantiate(tilePrefab, _grid.GridToWorldPosition(point), Quaternion.identity);
                tileObject.name = "Tile " + x + "," + y;
                tileObject.transform.parent = transform;
                GameGridTile tile = tileObject.GetComponent<GameGridTile>();
                tile.color = GetTileColor(point);

                gridData[x + rowLoopDepth, y + columnLoopDepth] = new GameGridTileData(y, x, tile);
            }
        }
    }

    private Color GetTileColor(Point point)
    {
        return ((point.x + point.y) % 2 == 0) ? tileColor1 : tileColor2;
    }

    public void ChangeTilesToLayer(int layer)
    {
        foreach (GameGridTileData data in gridData)
        {
            if (data != null && data.tile != null)
            {
                SetLayer(data.tile.transform, layer);
            }
        }
    }

    private void SetLayer(Transform target, int layer)
    {
        target.gameObject.layer = layer;
        foreach (Transform child in target)
        {
            SetLayer(child, layer);
        }
    }

    #endregion

    #region Cells

    /// <summary>
    /// Whether the cell is on the field, or with includeLoopTiles also in the loop area around it.
    /// </summary>
    public bool IsGridPositionInBounds(Point position, bool includeLoopTiles = false)
    {
        bool inColumns = position.x >= 0 && position.x < columns;
        bool inRows = position.y >= 0 && position.y < rows;
        if (inColumns && inRows)
        {
            return true;
        }
        if (!includeLoopTiles)
        {
            return false;
        }
        return (inColumns && position.y >= -columnLoopDepth && position.y < rows + columnLoopDepth)
            || (inRows && position.x >= -rowLoopDepth && position.x < columns + rowLoopDepth);
    }

    /// <summary>
    /// Null for a cell off the field, unless includeLoopTiles also allows the loop area.
    /// </summary>
    public GameGridTileData GetDataAtGridPosition(Point position, bool includeLoopTiles = false)
    {
        if (!IsGridPositionInBounds(position, includeLoopTiles))
        {
            return null;
        }
        return gridData[position.x + rowLoopDepth, position.y + columnLoopDepth];
    }

    public GameGridObject GetObjectAtGridPosition(int row, int column)
    {
        return GetObjectAtGridPosition(new Point(column, row));
    }

    /// <summary>
    /// The object on top of the cell, or null when the cell is empty or does not exist.
    /// </summary>
    public GameGridObject GetObjectAtGridPosition(Point position, bool includeLoopTiles = false)
    {
        GameGridTileData data = GetDataAtGridPosition(position, includeLoopTiles);
        return (data != null) ? data.topObject : null;
    }

    public bool isDataStatic(GameGridTileData data)
    {
        foreach (GameGridObject gridObject in data.gridObjects)
        {
            if (gridObject.isStatic)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Every object on the cells up to radius steps away in any direction, diagonals included.
    /// </summary>
    public GameGridObject[] GetAllObjectsInRadiusOfPosition(Point position, int radius, bool includeLoopTiles)
    {
        List<GameGridObject> found = new List<GameGridObject>();
        for (int x = position.x - radius; x <= position.x + radius; x++)
        {
            for (int y = position.y - radius; y <= position.y + radius; y++)
            {
                GameGridTileData data = GetDataAtGridPosition(new Point(x, y), includeLoopTiles);
                if (data != null)
                {
                    found.AddRange(data.gridObjects);
                }
            }
        }
        return found.ToArray();
    }

    #endregion

    #region World Positions

    public bool IsWorldPositionInBounds(Vector3 position)
    {
        Vector3 origin = transform.position;
        return position.x >= origin.x && position.x <= origin.x + width
            && position.y <= origin.y && position.y >= origin.y - height;
    }

    /// <summary>
    /// The nearest point on the field; z is kept.
    /// </summary>
    public Vector3 ClampPositionInGrid(Vector3 position)
    {
        Vector3 origin = transform.position;
        position.x = Mathf.Clamp(position.x, origin.x, origin.x + width);
        position.y = Mathf.Clamp(position.y, origin.y - height, origin.y);
        return position;
    }

    #endregion

    #region Adding and Moving Objects

    public void AddToGrid(GameGridObject gridObject, int row, int column, bool moveToPosition = false, bool disableAnimationOnAdd = false)
    {
        AddToGrid(gridObject, new Point(column, row), moveToPosition, disableAnimationOnAdd);
    }

    /// <summary>
    /// Puts the object on top of the cell, taking it off the cell it held. With moveToPosition its
    /// transform is slid to its home on the cell, or placed there at once with
    /// disableAnimationOnAdd.
    /// </summary>
    public void AddToGrid(GameGridObject gridObject, Point position, bool moveToPosition = false, bool disableAnimationOnAdd = false)
    {
        if (TakeOffCell(gridObject))
        {
            gridObject.prevGridPosition = gridObject.gridPosition;
        }

        gridObject.gameGrid = this;
        gridObject.gridPosition = position;

        GameGridTileData data = GetDataAtGridPosition(position, true);
        if (data != null)
        {
            data.gridObjects.Add(gridObject);
        }

        if (moveToPosition)
        {
            if (disableAnimationOnAdd)
            {
                gridObject.transform.position = gridObject.homePosition;
            }
            else
            {
                gridObject.transform.DOMove(gridObject.homePosition, moveToPositionDuration);
            }
        }
    }

    /// <summary>
    /// Takes the object off its cell. Its gridPosition becomes (0,0) and prevGridPosition keeps
    /// the cell it left. An object that is not on the grid is left as it is.
    /// </summary>
    public void RemoveFromGrid(GameGridObject gridObject)
    {
        if (TakeOffCell(gridObject))
        {
            gridObject.prevGridPosition = gridObject.gridPosition;
            gridObject.gridPosition = Point.zero;
        }
    }

    private bool TakeOffCell(GameGridObject gridObject)
    {
        GameGridTileData data = GetDataAtGridPosition(gridObject.gridPosition, true);
        return data != null && data.gridObjects.Remove(gridObject);
    }

    /// <summary>
    /// The object on top of the first cell moves to the second and the one on top of the second
    /// to the first; what lies beneath (a tile effector, a spawning enemy passed over) stays. With
    /// teleport the moved objects are placed at their new homes at once; otherwise only the grid
    /// changes and their movers slide them there.
    /// </summary>
    public void SwapObjects(Point from, Point to, bool teleport = false)
    {
        GameGridTileData fromData = GetDataAtGridPosition(from, true);
        GameGridTileData toData = GetDataAtGridPosition(to, true);

        List<GameGridObject> fromObjects = new List<GameGridObject>();
        List<GameGridObject> toObjects = new List<GameGridObject>();
        if (fromData != null && fromData.topObject != null)
        {
            fromObjects.Add(fromData.topObject);
            fromData.gridObjects.Remove(fromData.topObject);
        }
        if (toData != null && toData.topObject != null)
        {
            toObjects.Add(toData.topObject);
            toData.gridObjects.Remove(toData.topObject);
        }

        PlaceSwapped(fromObjects, toData, to, teleport);
        PlaceSwapped(toObjects, fromData, from, teleport);
    }

    private void PlaceSwapped(List<GameGridObject> gridObjects, GameGridTileData data, Point position, bool teleport)
    {
        foreach (GameGridObject gridObject in gridObjects)
        {
            gridObject.prevGridPosition = gridObject.gridPosition;
            gridObject.gridPosition = position;
            if (data != null)
            {
                data.gridObjects.Add(gridObject);
            }
            if (teleport)
            {
                gridObject.transform.position = gridObject.homePosition;
            }
        }
    }

    #endregion

    #region Looping

    /// <summary>
    /// Where an object re-enters when its next step would leave the loop area: on the outermost
    /// loop cell on the opposite side, still heading the same way, so its next steps carry it
    /// back onto the field.
    /// </summary>
    public GameGridLoopResult GetLoopResult(Point position, Point direction)
    {
        Point next = position + direction;
        Point result = position;

        if (next.x < -rowLoopDepth)
        {
            result.x = columns + rowLoopDepth - 1;
        }
        else if (next.x >= columns + rowLoopDepth)
        {
            result.x = -rowLoopDepth;
        }

        if (next.y < -columnLoopDepth)
        {
            result.y = rows + columnLoopDepth - 1;
        }
        else if (next.y >= rows + columnLoopDepth)
        {
            result.y = -columnLoopDepth;
        }

        return new GameGridLoopResult(result, direction);
    }

    /// <summary>
    /// Each row and each column is one passage through the loop area, and each passage is a
    /// portal: the loop cells beside row y are portal y, those above and below column x are
    /// portal rows + x. A cell on the field is no portal and gives -1.
    /// </summary>
    public int GetPortalIDByPosition(Point position)
    {
        if (position.y >= 0 && position.y < rows && (position.x < 0 || position.x >= columns))
        {
            return position.y;
        }
        if (position.x >= 0 && position.x < columns && (position.y < 0 || position.y >= rows))
        {
            return rows + position.x;
        }
        return -1;
    }

    #endregion

    #region Danger Tiles

    /// <summary>
    /// Marks the tiles an enemy is about to attack, replacing the ones it marked before. Entries
    /// for cells off the grid are null and skipped.
    /// </summary>
    public void SetTilesDangerous(Actor owner, List<GameGridTileData> tiles)
    {
        RemoveTilesAsDangerous(owner);

        List<GameGridTileData> marked = new List<GameGridTileData>();
        foreach (GameGridTileData data in tiles)
        {
            if (data != null && !marked.Contains(data))
            {
                marked.Add(data);
                if (data.tile != null)
                {
                    SetTileColor(data.tile, dangerTileColor);
                }
            }
        }
        dangerTiles[owner] = marked;
    }

    /// <summary>
    /// Clears the owner's marks; a tile another enemy still marks stays tinted.
    /// </summary>
    public void RemoveTilesAsDangerous(Actor owner)
    {
        List<GameGridTileData> marked;
        if (!dangerTiles.TryGetValue(owner, out marked))
        {
            return;
        }
        dangerTiles.Remove(owner);

        foreach (GameGridTileData data in marked)
        {
            if (data.tile != null && !IsMarkedDangerous(data))
            {
                SetTileColor(data.tile, GetTileColor(data.gridPosition));
            }
        }
    }

    /// <summary>
    /// Gives every marked tile its checkerboard colour back. With forgetMarks the marks are
    /// dropped as well; without, they stay registered to their enemies.
    /// </summary>
    public void RemoveAllTilesAsDangerous(bool forgetMarks = false)
    {
        foreach (List<GameGridTileData> marked in dangerTiles.Values)
        {
            foreach (GameGridTileData data in marked)
            {
                if (data.tile != null)
                {
                    SetTileColor(data.tile, GetTileColor(data.gridPosition));
                }
            }
        }

        if (forgetMarks)
        {
            dangerTiles.Clear();
        }
    }

    private bool IsMarkedDangerous(GameGridTileData data)
    {
        foreach (List<GameGridTileData> marked in dangerTiles.Values)
        {
            if (marked.Contains(data))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The tile keeps its alpha, so a tile hidden for the current mode stays hidden.
    /// </summary>
    private void SetTileColor(GameGridTile tile, Color color)
    {
        color.a = tile.color.a;
        tile.color = color;
    }

    #endregion
}
