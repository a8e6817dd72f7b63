using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grid rules for thrown objects: whether an enemy stands in a line of three or more enemies of its
/// colour, and whether a diagonal step is blocked by the corner rule.
/// </summary>
public static class MatchChecker
{
	private const int MatchLength = 3;

	/// <summary>
	/// Rows, columns and both diagonals; each is walked both ways.
	/// </summary>
	private static readonly Point[] lineDirections = { new Point(1, 0), new Point(0, 1), new Point(1, 1), new Point(1, -1) };

	/// <summary>
	/// True when the enemy on this object's tile is part of a line of at least three enemies of the
	/// same colour, along a row, a column or a diagonal. Enemies still spawning do not count.
	/// </summary>
	public static bool IsMatch(GameGridObject gridObject)
	{
		return GetMatch(gridObject).Count > 0;
	}

	/// <summary>
	/// Every enemy in the lines of three or more that run through this object's enemy, that enemy
	/// first and the others nearest first; empty when there is no match.
	/// </summary>
	public static List<EnemyActor> GetMatch(GameGridObject gridObject)
	{
		List<EnemyActor> match = new List<EnemyActor>();
		EnemyActor enemy = gridObject.GetComponent<EnemyActor>();
		if (enemy == null || enemy.colorType == EnemyColor.None)
		{
			return match;
		}

		List<List<EnemyActor>> lines = new List<List<EnemyActor>>();
		for (int i = 0; i < lineDirections.Length; i++)
		{
			List<EnemyActor> forward = GetSameColor(gridObject.gridPosition, lineDirections[i], enemy.colorType);
			List<EnemyActor> backward = GetSameColor(gridObject.gridPosition, -lineDirections[i], enemy.colorType);
			if (1 + forward.Count + backward.Count >= MatchLength)
			{
				lines.Add(forward);
				lines.Add(backward);
			}
		}
		if (lines.Count == 0)
		{
			return match;
		}

		match.Add(enemy);
		// Walks all the lines outward together, so nearer enemies come first.
		for (int distance = 0; ; distance++)
		{
			bool found = false;
			for (int i = 0; i < lines.Count; i++)
			{
				if (distance < lines[i].Count)
				{
					found = true;
					if (!match.Contains(lines[i][distance]))
					{
						match.Add(lines[i][distance]);
					}
				}
			}
			if (!found)
			{
				break;
			}
		}
		return match;
	}

	/// <summary>
	/// The enemies of the colour standing in an unbroken run from start (not included) along the
	/// direction.
	/// </summary>
	private static List<EnemyActor> GetSameColor(Point start, Point direction, EnemyColor color)
	{
		List<EnemyActor> run = new List<EnemyActor>();
		Point position = start + direction;
		GameGridTileData data = GameGrid.instance.GetDataAtGridPosition(position);
		while (data != null && IsEnemyOfColor(data.topObject, color))
		{
			run.Add(data.topObject.GetComponent<EnemyActor>());
			position += direction;
			data = GameGrid.instance.GetDataAtGridPosition(position);
		}
		return run;
	}

	private static bool IsEnemyOfColor(GameGridObject gridObject, EnemyColor color)
	{
		if (gridObject == null || !gridObject.tag.Equals("Enemy"))
		{
			return false;
		}
		EnemyActor enemy = gridObject.GetComponent<EnemyActor>();
		if (enemy == null || enemy.isDead || enemy.colorType != color)
		{
			return false;
		}
		string stateName = enemy.puzzleStateMachine.activeStateName;
		return stateName != PPGirlAIStateNames.SPAWN && stateName != PPGirlAIStateNames.SPAWN_IN;
	}

	/// <summary>
	/// A diagonal step may not squeeze between two occupied tiles: it is blocked when the tiles
	/// beside it on both axes hold something other than a pickup or a tile effector (or are not
	/// part of the grid). Straight steps are never blocked.
	/// </summary>
	public static bool IsCornerRule(Point position, Point direction)
	{
		if (!direction.IsDiagonal())
		{
			return false;
		}
		return IsBlocking(new Point(position.x + direction.x, position.y))
			&& IsBlocking(new Point(position.x, position.y + direction.y));
	}

	private static bool IsBlocking(Point position)
	{
		GameGridTileData data = GameGrid.instance.GetDataAtGridPosition(position);
		if (data == null)
		{
			return true;
		}
		GameGridObject topObject = data.topObject;
		return topObject != null && !topObject.tag.Equals("Collectible") && !topObject.tag.Equals("TileEffector");
	}
}
