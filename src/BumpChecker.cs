using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Works out what a bump pushes. When an object slides into another, the object it hits and every
/// object lined up behind it move one tile along the direction, as long as the line ends on a tile
/// they can move onto. The bumping object itself heads the list, so it steps into the tile that the
/// object it hit leaves.
/// </summary>
public static class BumpChecker
{
	/// <summary>
	/// enemies holds the source followed by the pushed line, nearest first, and directions the step
	/// each of them takes. lastTileObject is what waits on the tile past the line: a living girl
	/// (who catches the last one), a pickup, a tile effector, or null for a free tile. When the line
	/// runs into the grid's edge or into something that cannot move, both lists are empty and
	/// nothing is pushed.
	/// </summary>
	public static BumpCheckResult GetBump(GameGridObject source, GameGridObject hitObject, Point direction)
	{
		BumpCheckResult result = new BumpCheckResult();
		result.enemies = new List<Actor>();
		result.directions = new List<Point>();
		result.lastTileObject = null;

		List<Actor> line = new List<Actor>();
		line.Add(source.GetComponent<Actor>());

		GameGridObject current = hitObject;
		Point position = hitObject.gridPosition;
		while (true)
		{
			if (!CanBeBumped(current))
			{
				return result;
			}
			line.Add(current.GetComponent<Actor>());

			position += direction;
			GameGridTileData data = GameGrid.instance.GetDataAtGridPosition(position);
			if (data == null)
			{
				return result;
			}

			GameGridObject next = data.topObject;
			if (next == null)
			{
				break;
			}
			if (next.tag.Equals("Collectible") || next.tag.Equals("TileEffector")
				|| (next.tag.Equals("Player") && !next.GetComponent<PPGirl>().isDead))
			{
				result.lastTileObject = next;
				break;
			}
			current = next;
		}

		for (int i = 0; i < line.Count; i++)
		{
			result.enemies.Add(line[i]);
			result.directions.Add(direction);
		}
		return result;
	}

	/// <summary>
	/// Enemies that have finished spawning, interactables and fainted girls can be pushed; anything
	/// fixed in place cannot.
	/// </summary>
	private static bool CanBeBumped(GameGridObject gridObject)
	{
		if (gridObject.isStatic || gridObject.GetComponent<Actor>() == null)
		{
			return false;
		}
		if (gridObject.tag.Equals("Enemy"))
		{
			string stateName = gridObject.GetComponent<EnemyActor>().puzzleStateMachine.activeStateName;
			return stateName != PPGirlAIStateNames.SPAWN && stateName != PPGirlAIStateNames.SPAWN_IN;
		}
		if (gridObject.tag.Equals("Interactable"))
		{
			return true;
		}
		if (gridObject.tag.Equals("Player"))
		{
			return gridObject.GetComponent<PPGirl>().isDead;
		}
		return false;
	}
}
