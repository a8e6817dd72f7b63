/*
 * Keeps a fist idle until its smash timer fires, then switches it to the smashdown attack once
 * movement checks are done. Each entry first pushes the fist down if it is within 175 of the body;
 * after that the left hand moves itself away if it is within 175 of the right fist. The right hand
 * marks its checks finished at once, while the left hand does so only after its spacing move.
 * WaitingToSmash polls that flag every frame.
 */
using UnityEngine;
using System.Collections;

public class FistIdleBehavior : AIBehavior
{
	/// <summary>
	/// Seconds before smashing in chapter 1; any other chapter uses smashDelayChap3.
	/// </summary>
	public float smashDelay = 4;
	public float smashDelayChap3 = 2;
	private MojoFist fistActor;
	
	private Timer attackTimer;

	private bool checkingFistDistToMojo;
	private bool checkingFistDistToOtherFist;
	/// <summary>
	/// Gates WaitingToSmash, which starts the smash only once this is true.
	/// </summary>
	private bool finishedAllMovementChecks;
	
	protected override void Start()
	{
		base.Start();
		fistActor = (MojoFist)actor;
	}
	
	protected override void EnterBehavior(params object[] parameters)
	{
		actor.animationController.Play("IdleAction" + fistActor.HandName, true);

		float timeBetweenSmashAttacks = fistActor.mojo.fightChapter == MojoMechActor.FightChapter.Chapter1 ? smashDelay : smashDelayChap3;
		
		// A retracting fist starts no smash timer on this entry.
		if (!fistActor.IsRetracting)
		{
			if (attackTimer == null)
				attackTimer = new Timer(timeBetweenSmashAttacks, SmashDelay);
			else
				attackTimer.RestartTimer(timeBetweenSmashAttacks, SmashDelay);
		}

		checkingFistDistToMojo = true;
		checkingFistDistToOtherFist = false;
		finishedAllMovementChecks = false;
	}

	private void SmashDelay()
	{
		StartCoroutine(WaitingToSmash());
	}

	private IEnumerator WaitingToSmash()
	{
		// Polls every frame until both distance checks have finished, then waits for the end of
		// that frame.
		while (!finishedAllMovementChecks)
			yield return null;

		yield return new WaitForEndOfFrame();
		
		// A fist that has been reattached or is retracting by then stays idle.
		if (!fistActor.AttachedToMojo && !fistActor.IsRetracting)
			actor.stateMachine.SwitchToBehavior(AIBehaviorType.SmashdownAttack);
	}

	protected override void ExitBehavior()
	{
		fistActor.StopPhysicsMove();
	}
	
	protected override void UpdateBehavior()
	{
		
		
		// While the fist's animator is hidden, the smash timer and every check pause.
		if (!fistActor.animationController.gameObject.activeInHierarchy)
			return;

		if (attackTimer != null)
			attackTimer.UpdateTimer(Time.deltaTime);

		// Puzzle mode turns off all of the fist's behaviours each frame.
		if (GameModeManager.instance.gameMode == GameMode.Puzzle)
			parentStateMachine.DisableAllBehavior();
		
		if (checkingFistDistToMojo && fistActor.gameObject.activeInHierarchy)
		{
			if (Vector3.Distance(fistActor.transform.position, fistActor.mojo.transform.position) < 175)
			{
				// When the push finishes, the spacing check against the other fist begins.
				System.Action<bool> endDistCheck = (hitStageCollider) =>
				{
					checkingFistDistToMojo = false;
					checkingFistDistToOtherFist = true;
					actor.StopPhysicsMove();
				};
                
				Vector3 chokeAttackMoveTarget = fistActor.transform.position + new Vector3(0, -175, 0);
				fistActor.StartMoveTo(chokeAttackMoveTarget, fistActor.correctionMoveSpeed, endDistCheck, false, true, false, true);
			}
			else
			{
				checkingFistDistToMojo = false;
				checkingFistDistToOtherFist = true;
			}
		}
		
		// Keeps retrying every frame until both fists are attacking or idle; only then does the
		// left hand finish its checks.
		if (fistActor.IsLeftHand && checkingFistDistToOtherFist && !checkingFistDistToMojo)
		{
			AIBehaviorType leftState = fistActor.mojo.LeftFist.stateMachine.CurrentBehaviorType;
			AIBehaviorType rightState = fistActor.mojo.RightFist.stateMachine.CurrentBehaviorType;
			
			if (leftState == AIBehaviorType.Attack || leftState == AIBehaviorType.Idle)
			{
				if (rightState == AIBehaviorType.Attack || rightState == AIBehaviorType.Idle)
				{
					float distTarget = 175;
					if (Vector3.Distance(fistActor.mojo.LeftFist.transform.position, fistActor.mojo.RightFist.transform.position) < distTarget)
					{
						float dir = 270;
						Vector3 rightFistMoveTargetPos = fistActor.transform.position;
						for (; dir > -45; dir -= 45)
						{
							Vector3 dirOffset = new Vector3(distTarget * Mathf.Cos(dir * Mathf.Deg2Rad), distTarget * Mathf.Sin(dir*Mathf.Deg2Rad), 0);
							rightFistMoveTargetPos = fistActor.mojo.RightFist.transform.position + dirOffset;
							// Besides bounds and body distance, the rounded distance from the
							// right fist must reach 175, so float error in a 175 offset does not
							// reject it.
							if (GameGrid.instance.IsGridPositionInBounds(GameGrid.instance.grid.WorldToGridPosition(rightFistMoveTargetPos)) && Vector3.Distance(rightFistMoveTargetPos, fistActor.mojo.transform.position) >= 175 && Mathf.Round(Vector3.Distance(rightFistMoveTargetPos, fistActor.mojo.RightFist.transform.position)) >= distTarget)
								break;
						}
						
						fistActor.StartMoveTo(rightFistMoveTargetPos, fistActor.correctionMoveSpeed, (hitStageCollider) =>
						{
							finishedAllMovementChecks = true;
						}, false, true, false, false, true);
					}
					else
						finishedAllMovementChecks = true;
					
					checkingFistDistToOtherFist = false;
				}
			}
		}
		else if (!fistActor.IsLeftHand)
		{
			finishedAllMovementChecks = true;
		}
	}
	
	protected override void LateUpdateBehavior()
	{
		
	}
}
