/*
 * Idle behavior for the green enemy. Entry stops physics movement and redirects an actor outside
 * the grid to MoveToTarget at a clamped cell. Otherwise it plays the idle animation and starts a
 * timer that switches to ChargeAttack after switchToMoveDelay.
 */
using UnityEngine;

public class IdleBehaviorGreenEnemy : AIBehavior
{
	private EnemyGreenActor greenActor;

	private Timer moveTimer;

	public string idleAnimation = "Idle";

	public float switchToMoveDelay = 1.5f;

	protected override void Start()
	{
		base.Start();
		greenActor = (EnemyGreenActor)(object)actor;
	}

	protected override void EnterBehavior(params object[] parameters)
	{
		actor.StopPhysicsMove();
		// Clearing a timer left from an earlier entry keeps UpdateBehavior from firing a stale
		// ChargeAttack switch when this entry redirects off the grid.
		moveTimer = null;
		Point p = GameGrid.instance.grid.WorldToGridPosition(actor.transform.position);
		if (p.x < 0 || p.x > GameGrid.instance.columns - 1 || p.y < 0 || p.y > GameGrid.instance.rows - 1)
		{
			Point p2 = Point.zero;
			// Clamps the single out-of-range axis. For example, with 8 rows, cell (3,9) becomes
			// (3,7). If both axes are out, p2 stays (0,0).
			if (p.y >= 0 && p.y <= GameGrid.instance.rows - 1)
			{
				if (p.x < 0)
				{
					p2.x = 0;
				}
				else if (p.x > GameGrid.instance.columns - 1)
				{
					p2.x = GameGrid.instance.columns - 1;
				}
				p2.y = p.y;
			}
			else if (p.x >= 0 && p.x <= GameGrid.instance.columns - 1)
			{
				if (p.y < 0)
				{
					p2.y = 0;
				}
				else if (p.y > GameGrid.instance.rows - 1)
				{
					p2.y = GameGrid.instance.rows - 1;
				}
				p2.x = p.x;
			}
			parentStateMachine.SwitchToBehavior(AIBehaviorType.MoveToTarget, true, GameGrid.instance.grid.GridToWorldPosition(p2));
		}
		else
		{
			actor.animationController.Play(idleAnimation);
			moveTimer = new Timer(switchToMoveDelay, delegate
			{
				actor.stateMachine.SwitchToBehavior(AIBehaviorType.ChargeAttack, true);
			}, false);
		}
	}

	protected override void ExitBehavior()
	{
	}

	protected override void UpdateBehavior()
	{
		if (moveTimer != null)
		{
			moveTimer.UpdateTimer(Time.deltaTime);
		}
	}

	protected override void LateUpdateBehavior()
	{
	}
}
