/*
 * Converts between world positions and a grid of equal tiles. Columns grow to the right from the
 * origin, and rows grow downward, with world y decreasing. World-to-grid conversion floors to a
 * tile index, while grid-to-world conversion returns the centre of the tile. Directions are
 * reduced to -1, 0 or 1 per axis, with y flipped to match the rows. A static Bresenham walk yields
 * the tiles on the line between two grid points.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Struct library to do calculations based on grid information
/// </summary>
public struct Grid2D
{
	private Vector3 _origin;
	private Vector2 _size;

	public Grid2D(Vector3 origin, Vector2 size)
	{
		_origin = origin;
		_size = size;
	}

	public Point WorldToGridPosition(Vector3 position)
	{
		var point = new Point();

		// Row index uses origin minus y because rows run downward; with origin (0,0) and size
		// (32,32), the position (40,-10) gives column floor(1.25)=1 and row floor(0.3125)=0.
		point.x = Mathf.FloorToInt((position.x - _origin.x) / _size.x);
		point.y = Mathf.FloorToInt((_origin.y - position.y) / _size.y);

		return point;
	}

	public Vector3 GridToWorldPosition(Vector2 position)
	{
		return GridToWorldPosition((Point)position);
	}

	public Vector3 GridToWorldPosition(Point point)
	{
		var position = new Vector3();

		// Adds half a tile so the result is the tile centre; with origin (0,0) and size (32,32),
		// tile (1,0) maps to (48,-16).
		position.x = _origin.x + (point.x * _size.x) + (_size.x * 0.5f);
		position.y = _origin.y + (point.y * -_size.y) - (_size.y * 0.5f);
		position.z = _origin.z;

		return position;
	}

	public static Vector3 GridToWorldPosition(Point point, Vector3 origin, Vector2 size)
	{
		var position = new Vector3();

		position.x = origin.x + (point.x * size.x) + (size.x * 0.5f);
		position.y = origin.y + (point.y * -size.y) - (size.y * 0.5f);
		position.z = origin.z;

		return position;
	}

	public Vector3 GridToWorldPosition(int column, int row)
	{
		return GridToWorldPosition(new Point(column, row));
	}

	public Point WorldToGridDirection(Vector3 direction)
	{
		// A zero vector stays zero after Normalize and maps to (0,0).
		direction.Normalize();

		var point = new Point();
		// After normalizing, an axis counts only if its magnitude is at least 0.4; for example
		// (1,1) becomes about (0.707,0.707), which yields (1,-1) because grid y is inverted.
		point.x = (direction.x <= -0.4f) ? -1 : (direction.x >= 0.4f) ? 1 : 0;
		point.y = (direction.y <= -0.4f) ? 1 : (direction.y >= 0.4f) ? -1 : 0;

		return point;
	}

	public Vector2 size { get { return _size; } }
	public float tileWidth { get { return _size.x; } }
	public float tileHeight { get { return _size.y; } }

	// Source: http://roguebasin.roguelikedevelopment.org/index.php/Bresenham%27s_Line_Algorithm#C.23
	public static IEnumerable<Point> GetPointsBetweenTwoPoints(int x0, int y0, int x1, int y1)
	{
		// For steep lines the axes are swapped so the loop always steps along the longer axis, and
		// each yield swaps them back.
		var steep = Mathf.Abs(y1 - y0) > Mathf.Abs(x1 - x0);

		if (steep)
		{
			var t = x0;
			x0 = y0;
			y0 = t;
			t = x1;
			x1 = y1;
			y1 = t;
		}

		// Endpoints are swapped so x increases, which means the points may come out from the
		// second endpoint to the first.
		if (x0 > x1)
		{
			var t = x0;
			x0 = x1;
			x1 = t;
			t = y0;
			y0 = y1;
			y1 = t;
		}

		var dx = x1 - x0;
		var dy = Mathf.Abs(y1 - y0);
		// The error term starts at half of dx; for (0,0)→(3,1) the walk yields (0,0), (1,0), (2,1)
		// and (3,1), including both endpoints.
		var error = dx / 2;

		var ystep = (y0 < y1) ? 1 : -1;

		var y = y0;
		var x = x0;

		while (x <= x1)
		{
			yield return new Point((steep ? y : x), (steep ? x : y));
			error -= dy;

			if (error < 0)
			{
				y += ystep;
				error += dx;
			}

			++x;
		}
	}
}
