using UnityEngine;
using System.Collections;

/// <summary>
/// An enemy's reaction to a hit it could not counter: it plays its hit clip and, once the clip has
/// run, goes back to its idle, or a giant to its pursuit. The knockback itself comes from
/// ReactToDamageEnemy.
/// </summary>
public class HurtBehavior : AIBehavior
{
	public string hitAnimation;

	private IEnumerator recoverRoutine;

	protected override void EnterBehavior(params object[] parameters)
	{
		actor.animationController.Play(hitAnimation, true);
		recoverRoutine = Recover(actor.animationController.GetClipByName(hitAnimation).animation.duration);
		StartCoroutine(recoverRoutine);
	}

	private IEnumerator Recover(float delay)
	{
		yield return new WaitForSeconds(delay);
		// A giant has no idle; it hands back through its pursuit, as its dizzy does.
		if (actor is GiantEnemyActor)
		{
			((GiantEnemyActor)actor).PursueNewTarget(null);
		}
		else
		{
			parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle);
		}
	}

	protected override void ExitBehavior()
	{
		if (recoverRoutine != null)
		{
			StopCoroutine(recoverRoutine);
		}
	}

	protected override void UpdateBehavior()
	{
	}

	protected override void LateUpdateBehavior()
	{
	}
}
