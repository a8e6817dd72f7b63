using UnityEngine;
using System.Collections;

/// <summary>
/// Runs the enemy to a spot near a target heroine, keeping up with her as she moves from cell to
/// cell, or to a fixed position. The first parameter is the target Transform or the position; a
/// second parameter, a position, is used when the first is null. On arrival a giant picks its
/// next move, any other enemy idles.
/// </summary>
public class MoveToTargetBehavior : AIBehavior
{
	public float moveSpeed;
	public string runAnimation = "Run";
	public string idleAnimation = "Idle";

	/// <summary>
	/// The spot is this far from the target, in a random direction picked on entering.
	/// </summary>
	public float minDistanceFromTarget;
	public float maxDistanceFromTarget;

	private Transform target;
	private Vector3 targetOffset;
	private Vector3 destination;
	private Point lastTargetPoint;

	protected override void EnterBehavior(params object[] parameters)
	{
		target = parameters[0] as Transform;

		if (target != null)
		{
			float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
			targetOffset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * Random.Range(minDistanceFromTarget, maxDistanceFromTarget);
			destination = target.position + targetOffset;
			lastTargetPoint = GameGrid.instance.grid.WorldToGridPosition(target.position);
		}
		else if (parameters[0] is Vector3)
		{
			destination = (Vector3)parameters[0];
		}
		else
		{
			destination = (Vector3)parameters[1];
		}

		StartCoroutine(StartMoveTo(destination));
	}

	private IEnumerator StartMoveTo(Vector3 position)
	{
		// Waits for the end of the frame, as every mover does, so the switch settles first; an
		// enemy just made (as the tutorial sends one) has found its actor by then.
		yield return new WaitForEndOfFrame();

		actor.animationController.Play(runAnimation);
		actor.FacePosition(position);

		if (actor.GetComponent<PhysicsMove>() == null)
		{
			actor.gameObject.AddComponent<PhysicsMove>();
		}

		actor.GetComponent<PhysicsMove>().MoveToPosition(position, moveSpeed, ReachedTarget, true, false, false, true, false);
	}

	/// <summary>
	/// The spot follows the target each time she reaches another grid cell.
	/// </summary>
	protected override void UpdateBehavior()
	{
		if (target == null)
		{
			return;
		}

		Point targetPoint = GameGrid.instance.grid.WorldToGridPosition(target.position);
		PhysicsMove physicsMove = actor.GetComponent<PhysicsMove>();
		if (!targetPoint.Equals(lastTargetPoint) && physicsMove != null)
		{
			lastTargetPoint = targetPoint;
			destination = target.position + targetOffset;
			actor.FacePosition(destination);
			physicsMove.RecalculatePath(destination);
		}
	}

	private void ReachedTarget(bool hitStageCollider)
	{
		actor.StopPhysicsMove();

		if (actor is GiantEnemyActor)
		{
			((GiantEnemyActor)actor).PursueNewTarget(target);
		}
		else
		{
			actor.animationController.Play(idleAnimation);
			parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
		}
	}

	protected override void LateUpdateBehavior()
	{
	}

	protected override void ExitBehavior()
	{
		StopAllCoroutines();
		actor.StopPhysicsMove();
	}
}
