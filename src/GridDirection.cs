using System.Collections.Generic;

/// <summary>
/// One-tile steps on the game grid. Rows grow downward, so up is y - 1.
/// </summary>
public static class GridDirection
{
    public static readonly Point up = new Point(0, -1);
    public static readonly Point right = new Point(1, 0);
    public static readonly Point down = new Point(0, 1);
    public static readonly Point left = new Point(-1, 0);
    public static readonly Point upLeft = new Point(-1, -1);
    public static readonly Point upRight = new Point(1, -1);
    public static readonly Point downRight = new Point(1, 1);
    public static readonly Point downLeft = new Point(-1, 1);

    /// <summary>
    /// The eight steps in the order of the Direction enum: the four straight ones, then the
    /// diagonals.
    /// </summary>
    public static readonly List<Point> allDirections = new List<Point>()
    {
        up, right, down, left, upLeft, upRight, downRight, downLeft
    };
}
