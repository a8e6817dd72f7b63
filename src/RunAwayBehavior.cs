/*
 * Makes a black enemy flee from a PPGirl. It collects grid cells at least 200 units from that
 * PPGirl, excluding the actor's own cell, and panics for one second unless it is already alert. It
 * then runs to a random collected cell, and on arrival faces the PPGirl and switches to Idle.
 * While fleeing, a timer advanced in UpdateBehavior schedules a nearby-PPGirl check after 0.33 s.
 * Each newly found PPGirl restarts the flight from it and is recorded so it triggers only once,
 * until ExitBehavior clears the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RunAwayBehavior : AIBehavior 
{	
	public float moveSpeed;
	public float detectionRange;
	
	private Vector3 targetMovePosition;
	private EnemyBlackActor blackActor; 
	private Timer detectionTimer2;
	
	private bool isAlert;
	private bool isRunning;

	private List<PPGirl> recordedPPGs = new List<PPGirl>();

	protected override void Start ()
	{
		base.Start();

		this.blackActor = (EnemyBlackActor)this.actor;
		this.detectionTimer2 = new Timer(0f, null, true, false);
	}

	protected override void EnterBehavior (params object[] parameters)
	{
		this.isAlert = false;
		this.isRunning = false;
		
		StartMove((PPGirl)parameters[0]);
	}

	private void StartMove(PPGirl ppg)
	{
		StartCoroutine(StartMoveSequence(ppg));
	}

	private IEnumerator StartMoveSequence(PPGirl ppg)
	{
		this.actor.StopPhysicsMove();
		
		// get possible grid points
		List<Point> gridPoints = new List<Point>();
		Point myGridPoint = GameGrid.instance.grid.WorldToGridPosition(this.actor.transform.position);
		Point testPoint = new Point();
		for (int i = 0; i < GameGrid.instance.columns - 1; i++)
		{
			for (int j = 0; j < GameGrid.instance.rows - 1; j++)
			{
				testPoint.x = i;
				testPoint.y = j;
				var curPointWorldPos = GameGrid.instance.grid.GridToWorldPosition(testPoint);
				// The actor's own cell is excluded, so any chosen cell means an actual move.
				if (Vector3.Distance(ppg.transform.position, curPointWorldPos) >= 200 && testPoint != myGridPoint)
				{
					gridPoints.Add(testPoint);
				}
			}
		}

		// When no cell is far enough away, the panic and run are skipped and the actor goes
		// straight to facing the PPGirl and idling.
		if (gridPoints.Count == 0)
		{
			ReachedMovePosition(ppg);
			yield break;
		}

		// A restart that arrives during the one-second panic wait finds isAlert still true, so it
		// skips a second panic.
		if (!this.isAlert)
		{
			this.actor.animationController.PlayFromFrame("Panic", 12, true);
			this.isAlert = true;
			this.isRunning = false;

			yield return new WaitForSeconds(1);
		}

		this.isAlert = false;
		this.isRunning = true;
		this.actor.animationController.Play("RunAction", true);
			
		var chosenMovePoint = gridPoints[Random.Range(0, gridPoints.Count - 1)];
		var chosenMovePosition = GameGrid.instance.grid.GridToWorldPosition(chosenMovePoint);
		
		this.actor.FacePosition(chosenMovePosition);

		// The arrival callback ignores hitStageCollider and always ends the flight the same way.
		this.actor.StartMoveTo(chosenMovePosition, this.moveSpeed, ((bool hitStageCollider) => {
			this.ReachedMovePosition(ppg);
		}), true, true, false, true, false, false);
	
		this.detectionTimer2.RestartTimer(0.33f, () => {

			this.blackActor.CheckForNearbyPPG(this.detectionRange, (PPGirl ppgHit) =>
			{
			
				// recordedPPGs keeps the same PPGirl from restarting the flight again while this
				// behavior stays active.
				if (!this.recordedPPGs.Contains(ppgHit))
				{
					this.recordedPPGs.Add(ppgHit);
					this.StartMove(ppgHit);
				}
			});

		});
	}

	private void ReachedMovePosition(PPGirl ppg)
	{
		//turn to face the player
		this.actor.FacePosition(ppg.transform.position);

		this.actor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
	}

	protected override void ExitBehavior ()
	{
		StopAllCoroutines();
		
		this.isAlert = false;
		this.isRunning = false;

		this.recordedPPGs.Clear();
	}

	protected override void UpdateBehavior ()
	{
		// The detection timer only advances through this method, so its delay counts only the time
		// spent in behavior updates.
		if (this.detectionTimer2 != null)
		{
			this.detectionTimer2.UpdateTimer(Time.deltaTime);
		}
	}

	protected override void LateUpdateBehavior ()
	{}
}
