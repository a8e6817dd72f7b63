/*
 * Idle behavior for the blue freezer enemy. Entry stops physics movement and sends an actor
 * standing outside the grid back onto it through MoveToTarget. Otherwise it starts a timer that
 * switches to Move. The delay depends on whether entry follows a freeze aura, and the flag passed
 * to Move depends on whether the aura is still active.
 */
using UnityEngine;

public class IdleBehaviorBlueEnemy : AIBehavior
{
	private EnemyBlueFreezerActor blueActor;

	private Timer moveTimer;

	public string idleAnimation = "Idle";

	public string idleSkateAnimation = "AttackHold";

	public float switchToMoveDelay = 1.5f;

	public float freezeAuraEndedMoveDelay = 4f;

	protected override void Start()
	{
		base.Start();
		blueActor = (EnemyBlueFreezerActor)(object)actor;
	}

	protected override void EnterBehavior(params object[] parameters)
	{
		actor.StopPhysicsMove();
		Point p = GameGrid.instance.grid.WorldToGridPosition(actor.transform.position);
		if (p.x < 0 || p.x > GameGrid.instance.columns - 1 || p.y < 0 || p.y > GameGrid.instance.rows - 1)
		{
			Point p2 = Point.zero;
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
			bool afterFreezeAura = false;
			// A missing or false first parameter selects switchToMoveDelay, and true selects
			// freezeAuraEndedMoveDelay. The parameter must be a bool for the cast to succeed.
			if (parameters.Length > 0)
			{
				afterFreezeAura = (bool)parameters[0];
			}
			float delay = (!afterFreezeAura) ? switchToMoveDelay : freezeAuraEndedMoveDelay;
			if (!blueActor.FreezeAura.IsActive)
			{
				actor.animationController.Play(idleAnimation);
				moveTimer = new Timer(delay, delegate
				{
					SwitchToFreezeAttack(true);
				}, false);
			}
			else
			{
				actor.animationController.Play(idleSkateAnimation);
				moveTimer = new Timer(delay, delegate
				{
					SwitchToFreezeAttack(false);
				}, false);
			}
		}
	}

	private void SwitchToFreezeAttack(bool isInitialAttack)
	{
		actor.stateMachine.SwitchToBehavior(AIBehaviorType.Move, true, isInitialAttack);
	}

	protected override void UpdateBehavior()
	{
		if (moveTimer != null)
		{
			moveTimer.UpdateTimer(Time.deltaTime);
		}
	}

	protected override void ExitBehavior()
	{
		// Dropping the timer keeps UpdateBehavior from firing a pending switch once the behavior
		// is left.
		moveTimer = null;
	}

	protected override void LateUpdateBehavior()
	{
	}
}
