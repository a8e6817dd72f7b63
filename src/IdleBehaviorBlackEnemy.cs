/*
 * Idle behavior for the black enemy. Entry plays the idle animation and, one frame later, restarts
 * a detection timer whose callback searches detectionRange for a PPGirl. UpdateBehavior feeds that
 * timer the frame time, and a found target switches the actor to Move with it.
 */
using System.Collections;
using UnityEngine;

public class IdleBehaviorBlackEnemy : AIBehavior
{
	private EnemyBlackActor blackActor;

	private Timer detectionTimer2;

	public string idleAnimation = "IdleAction";

	public float detectionRange = 200f;

	protected override void Start()
	{
		base.Start();
		blackActor = (EnemyBlackActor)(object)actor;
		detectionTimer2 = new Timer(0f, null, true, false);
	}

	protected override void EnterBehavior(params object[] parameters)
	{
		actor.animationController.Play(idleAnimation, true);
		StartCoroutine("DelayTimer");
	}

	private IEnumerator DelayTimer()
	{
		// Waits one frame. If the behavior is left before then, ExitBehavior's StopAllCoroutines
		// cancels the restart.
		yield return null;
		detectionTimer2.RestartTimer(0.5f, delegate
		{
			blackActor.CheckForNearbyPPG(detectionRange, PPGDetected);
		});
	}

	private void PPGDetected(PPGirl ppgHit)
	{
		// A null result means nothing was in range, so the enemy stays idle.
		if (ppgHit != null)
		{
			actor.stateMachine.SwitchToBehavior(AIBehaviorType.Move, true, ppgHit);
		}
	}

	protected override void UpdateBehavior()
	{
		if (detectionTimer2 != null)
		{
			detectionTimer2.UpdateTimer(Time.deltaTime);
		}
	}

	protected override void ExitBehavior()
	{
		StopAllCoroutines();
	}

	protected override void LateUpdateBehavior()
	{
	}
}
