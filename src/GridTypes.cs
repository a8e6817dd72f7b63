/*
 * Declares grid directions, loop and beam modes, a tile alpha holder, and the node and neighbour
 * contracts for path search.
 */
using System;
using System.Collections.Generic;

public enum Direction
{
    Up,
    Right,
    Down,
    Left,
    UpLeft,
    UpRight,
    DownRight,
    DownLeft,
}

public enum GameGridLoopMode
{
    Simple,
    Portal,
}

[System.Serializable]
public struct GameGridTileOrientationReactorData
{
    public float alpha;
}

public enum MatchBeamDirection
{
    Horizontal,
    Vertical,
    DiagonalRight,
    DiagonalLeft,
}

public interface IPathNeighborChecker<T> where T : class
{
    List<IPathNode> GetValidNeighbors(T nodeObject);
}

/// <summary>
/// Implementers must supply Equals(IPathNode) through IEquatable, and fScore has no setter here, so
/// each node must compute or hold it itself.
/// </summary>
public interface IPathNode : IEquatable<IPathNode>
{
    Point position { get; }
    int gScore { get; set; }
    int hScore { get; set; }
    IPathNode parent { get; set; }
    int fScore { get; }

    IPathNode InitNode();
}
