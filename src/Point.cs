/*
 * Integer grid coordinates with component-wise arithmetic, value equality that Equals and
 * GetHashCode share, and casts to and from Unity vectors.
 */
using UnityEngine;

/// <summary>
/// A cell on the game grid: x is the column, y the row (rows grow downward).
/// </summary>
[System.Serializable]
public struct Point
{
    public int x;
    public int y;

    public static readonly Point zero = new Point(0, 0);

    public Point(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static Point operator +(Point a, Point b) { return new Point(a.x + b.x, a.y + b.y); }
    public static Point operator -(Point a, Point b) { return new Point(a.x - b.x, a.y - b.y); }
    public static Point operator -(Point a) { return new Point(-a.x, -a.y); }
    public static Point operator *(Point a, int n) { return new Point(a.x * n, a.y * n); }
    public static bool operator ==(Point a, Point b) { return a.x == b.x && a.y == b.y; }
    public static bool operator !=(Point a, Point b) { return !(a == b); }

    /// <summary>
    /// The int cast truncates toward zero, so (-0.5, 1.9) becomes (0, 1), not (-1, 1); any z is
    /// dropped.
    /// </summary>
    public static explicit operator Point(Vector2 v) { return new Point((int)v.x, (int)v.y); }
    public static explicit operator Point(Vector3 v) { return new Point((int)v.x, (int)v.y); }
    /// <summary>
    /// Implicit because no value is lost; the Vector3 cast sets z to 0.
    /// </summary>
    public static implicit operator Vector2(Point p) { return new Vector2(p.x, p.y); }
    public static explicit operator Vector3(Point p) { return new Vector3(p.x, p.y, 0); }

    /// <summary>The direction as a unit vector; (1, 1) gives about (0.71, 0.71).</summary>
    public Vector2 normalized { get { return ((Vector2)this).normalized; } }

    public override bool Equals(object obj) { return obj is Point && this == (Point)obj; }
    /// <summary>
    /// Multiplication binds tighter than ^, so (1, 2) hashes to 397 ^ 2 = 399; equal points always
    /// hash alike, as Equals requires.
    /// </summary>
    public override int GetHashCode() { return x * 397 ^ y; }
    public override string ToString() { return "(" + x + ", " + y + ")"; }
}
