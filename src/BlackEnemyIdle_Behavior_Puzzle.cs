using UnityEngine;

/// <summary>
/// The black enemy's resting state in Puzzle mode. It stands spiked on its tile: while idle it is
/// fixed in place, so a throw or bump cannot move it, and an enemy thrown into it is attacked
/// back (Thrown_Behavior_Puzzle). Spawning clears the flag again (Spawn_Behavior_Puzzle).
/// </summary>
public class BlackEnemyIdle_Behavior_Puzzle : State
{
	private EnemyBlackActor _actor;
	private GameGridObject _gridObject;

	public BlackEnemyIdle_Behavior_Puzzle(EnemyBlackActor actor)
	{
		_actor = actor;
		_gridObject = _actor.GetComponent<GameGridObject>();
	}

	public override void Enter(params object[] args)
	{
		// Restore the enemy to its home position in case a push moved it at the end of the turn;
		// off-grid enemies at (0,0) are left where they are.
		if (GameModeManager.instance.gameMode == GameMode.Puzzle && !_gridObject.gridPosition.Equals(Point.zero))
		{
			_actor.transform.position = _gridObject.homePosition;
		}
		_gridObject.isStatic = true;
		_actor.animationController.Play("IdlePuzzle");
	}

	public override void Update()
	{
	}

	public override void LateUpdate()
	{
	}

	public override void Exit()
	{
	}
}
