/*
 * Holds one grid cell's row and column, its tile and the list of grid objects on it, with
 * topObject as the last entry in that list.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class GameGridTileData
{
    public int row;
    public int column;

    public GameGridTile tile;
    public List<GameGridObject> gridObjects = new List<GameGridObject>();

    public GameGridTileData (int newRow, int newColumn)
    {
        this.row = newRow;
        this.column = newColumn;
    }
    public GameGridTileData (int newRow, int newColumn, GameGridObject newGridObject)
    {
        this.row = newRow;
        this.column = newColumn;
        // Starts the object list with this one object; the tile stays null.
        this.gridObjects.Add(newGridObject);
    }
    public GameGridTileData (int newRow, int newColumn, GameGridTile newTileObj)
    {
        this.row = newRow;
        this.column = newColumn;
        this.tile = newTileObj;
    }

    public Point gridPosition{
        // Column maps to x and row to y.
        get{ return new Point (column, row); }
    }
    public GameGridObject topObject
    {
        get{ return this.gridObjects.GetLastItem<GameGridObject>(); }
    }
}
