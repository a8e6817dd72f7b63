using UnityEngine;

public class EnemyIdle_Behavior_Puzzle : State
{
	private EnemyActor _actor;

	public EnemyIdle_Behavior_Puzzle(EnemyActor actor)
	{
		_actor = actor;

		// This is cleared only when the state is constructed, not on every Enter.
		_actor.PPGThrownBy = null;
	}

	public override void Enter(params object[] args)
	{
		// Restore enemy (to home position) in case pushback moved the actor at end of turn and
		// didn't change to move state fast enough
		if (_actor != null && _actor.GameGridObject != null 
			&& GameModeManager.instance.gameMode == GameMode.Puzzle
			&& !(_actor is MojoMissileActor || _actor is MojoFist || _actor is BigBuddyActor)
			&& !_actor.GameGridObject.gridPosition.Equals(Point.zero))	// Don't want to reset off grid enemies
		{
			_actor.gameObject.transform.position = _actor.GameGridObject.homePosition;
		}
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
