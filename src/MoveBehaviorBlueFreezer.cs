/*
 * Moves the blue freezer enemy one leg at a time along a route chosen by blueActor.moveType, then
 * hands control to Idle on arrival. Start builds, once, a clockwise list of perimeter cells and a
 * list of corner cells from the grid size. Entering runs one of two coroutines. The initial one
 * plays the cast animations and creates the freeze aura partway through AttackOutro; the repeat
 * one only waits one intro length. Both then play Run and call StartMove. For circuit types the
 * destination is the next corner along the perimeter; for patrol types it is the opposite edge of
 * the current row or column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class MoveBehaviorBlueFreezer : AIBehavior {

	public float moveSpeed = 100f;
	public float alertDuration = 1.5f;

	private EnemyBlueFreezerActor blueActor;

	#region Movement vars
	private List<Point> circuitPoints = new List<Point>();

	private List<Point> cornerPoints = new List<Point>();

	private List<Point> circuitInnerPoints = new List<Point>();
	
	private List<Point> cornerInnerPoints = new List<Point>();

	#endregion //Movement vars

	protected override void Start() {
		base.Start();
		
		this.blueActor = (EnemyBlueFreezerActor)this.actor;

		InitializeMovementLists();
	}

	protected override void EnterBehavior(params object[] parameters) {
		bool initialAttack = false;
		// Without an argument the repeat sequence runs; a non-bool first argument makes the cast
		// throw.
		if(parameters.Length > 0)
			initialAttack = (bool)parameters[0];

		if(initialAttack) {
			StartCoroutine("InitialAttackSequence");
		} else {
			StartCoroutine("RepeatAttackSequence");
		}
	}

	private IEnumerator InitialAttackSequence() {
		actor.animationController.Play("AttackIntro", true);
		actor.animationController.AddToQueue("AttackIntroLoop");
		actor.FacePosition(GetNextMovePosition());


		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_blueice_startcast", GFAudioManager.SFX_GROUP, string.Empty, 1f);
		// Holds the cast for one AttackIntroLoop length plus alertDuration.
		yield return new WaitForSeconds(actor.animationController.GetClipByName("AttackIntroLoop").animation.duration + alertDuration);

		actor.animationController.Play("AttackOutro", true);
		actor.animationController.AddToQueue("AttackHold");

		// The clip-name test also ends the wait once AttackOutro gives way to AttackHold.
		while(actor.animationController.animator.currentFrame < 6 && actor.animationController.currentClip.name == "AttackOutro")
			yield return null;

		blueActor.CreateFreezeAura();

		while(actor.animationController.animator.currentFrame < 25 && actor.animationController.currentClip.name == "AttackOutro")
			yield return null;

		yield return new WaitForSeconds(0.75f);

		actor.animationController.Play("Run", true);

		StartMove();
	}

	private IEnumerator RepeatAttackSequence() {
		actor.FacePosition(GetNextMovePosition());
		yield return new WaitForSeconds(actor.animationController.GetClipByName("AttackIntro").animation.duration);

		actor.animationController.Play("Run", true);

		StartMove();
	}

	private void StartMove() {
		// ReachedCorner is the arrival callback passed to the move.
		actor.StartMoveTo(GetNextMovePosition(), moveSpeed, ReachedCorner, true, true, false, true, false, false);
	}

	public Vector3 GetNextMovePosition() {
		switch(blueActor.moveType) {
			// None falls through to the circuit case and is stepped like clockwise, since only
			// CircuitCounterClockwise flips the step.
			case EnemyBlueFreezerActor.MoveType.None:
			case EnemyBlueFreezerActor.MoveType.CircuitClockwise:
			case EnemyBlueFreezerActor.MoveType.CircuitCounterClockwise:
				return GetNextCircuitMovement();
			case EnemyBlueFreezerActor.MoveType.PatrolXRight:
			case EnemyBlueFreezerActor.MoveType.PatrolXLeft:
				return GetNextXPatrolMovement();
			case EnemyBlueFreezerActor.MoveType.PatrolYUp:
			case EnemyBlueFreezerActor.MoveType.PatrolYDown:
				return GetNextYPatrolMovement();
		}

		// if nothing else, don't move.
		return actor.transform.position;
	}

	/// <summary>
	/// If the actor's cell lies on the circuit, this steps through circuitPoints from the entry
	/// after it, moving by check, and returns the first corner it reaches. Off the circuit it
	/// returns the current position. On a 4 by 3 grid moving clockwise from (1,0), index 2 is
	/// (2,0), which is not a corner, and index 3 is (3,0), which is returned.
	/// </summary>
	private Vector3 GetNextCircuitMovement() {
		Point actorPos = GameGrid.instance.grid.WorldToGridPosition(actor.transform.position);
		if(circuitPoints.Contains(actorPos)) {
			int nextIndex = circuitPoints.IndexOf(actorPos) + 1;
			if(nextIndex >= circuitPoints.Count)
				nextIndex = 0;

			int check = blueActor.moveType == EnemyBlueFreezerActor.MoveType.CircuitCounterClockwise ? -1 : 1;

			// Scans forward from nextIndex, wrapping, until a corner point is found.
			for(int i = nextIndex; i < circuitPoints.Count; ) {
				// Find next corner point to move to
				if(cornerPoints.Contains(circuitPoints[i])) {
					return GameGrid.instance.grid.GridToWorldPosition(circuitPoints[i]);
				}

				if(i == circuitPoints.Count - 1)
					i = -1;
				else if(i == 0 && check < 0)
					i = circuitPoints.Count - 1;
				i += check;
			}
		}

		return actor.transform.position;
	}

	private Vector3 GetNextYPatrolMovement() {
		Point actorPos = GameGrid.instance.grid.WorldToGridPosition(actor.transform.position);

		bool goUp = blueActor.moveType == EnemyBlueFreezerActor.MoveType.PatrolYUp;
		// Going up targets row 0 and going down targets the last row. If the actor already stands
		// there, the opposite edge is used, so PatrolYUp with 5 rows at (2,0) heads for (2,4).
		Point nextPos = new Point(actorPos.x,  goUp ? 0 : GameGrid.instance.rows - 1);

		if(nextPos == actorPos) {
			nextPos.y = goUp ? GameGrid.instance.rows - 1 : 0;
		}

		return GameGrid.instance.grid.GridToWorldPosition(nextPos);
	}

	private Vector3 GetNextXPatrolMovement() {
		Point actorPos = GameGrid.instance.grid.WorldToGridPosition(actor.transform.position);

		bool goLeft = blueActor.moveType == EnemyBlueFreezerActor.MoveType.PatrolXLeft;
		// Same rule along x: PatrolXLeft heads for column 0, or for the last column when already
		// in column 0.
		Point nextPos = new Point(goLeft ? 0 : GameGrid.instance.columns - 1, actorPos.y);

		if(nextPos == actorPos) {
			nextPos.x = goLeft ? GameGrid.instance.columns - 1 : 0;
		}

		return GameGrid.instance.grid.GridToWorldPosition(nextPos);
	}

	private void ReachedCorner(bool hitStageCollider) {
		// hitStageCollider is ignored; every arrival ends the leg in Idle.
		parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
	}

	protected override void ExitBehavior() {
		// Stops whichever sequence is still running if the behavior is left early.
		StopAllCoroutines();
	}

	protected override void UpdateBehavior() {
	}

	protected override void LateUpdateBehavior() {
	}

	/// <summary>
	/// Fills circuitPoints in four phases: the top row left to right, the right column's inner
	/// cells downward, the bottom row right to left, then the left column's inner cells upward. For
	/// 4 columns and 3 rows that gives (0,0),(1,0),(2,0),(3,0),(3,1),(3,2),(2,2),(1,2),(0,2),(0,1),
	/// with corners (0,0),(3,0),(0,2),(3,2).
	/// </summary>
	private void InitializeMovementLists() {
		int columns = GameGrid.instance.columns;
		int rows = GameGrid.instance.rows;

		int waypointCounter = 1;
		
		List<Point> circuitPointsInverseTop = new List<Point>();
		List<Point> circuitPointsInverseRight = new List<Point>();

		// Loop through all grid points
		for(int y = 0; y < rows; y++) {
			for(int x = 0; x < columns; x++) {
				Point newPos = new Point(x, y);
				if(waypointCounter == 1) { // Top
					if(newPos.y == 0 && newPos.x <= columns - 1) {
						circuitPoints.Add(newPos);
					} else if(newPos.y > 0) {
						waypointCounter++;
						// Resetting both counters restarts the scan, so the next phase walks the
						// grid again from its start.
						x = y = -1;
					} else {

					}
				} else if(waypointCounter == 2) { // Right
					if(newPos.x == columns - 1 && newPos.y > 0 && newPos.y < rows - 1) {
						circuitPoints.Add(newPos);
					} else if(newPos.y >= rows - 1) {
						waypointCounter++;
						x = y = -1;
					} else {

					}
				} else if(waypointCounter == 3) { // Bottom
					if(newPos.y == rows - 1 && newPos.x <= columns - 1) {
						circuitPointsInverseTop.Add(newPos);
					}

					if(newPos.x == 0 || newPos.x == columns - 1) {
						if(newPos.y == 0 || newPos.y == rows - 1) {
							// Corners are gathered only in the bottom-row phase, which scans the
							// whole grid once, so each corner is added once.
							cornerPoints.Add(newPos);
						}
					}
					if(newPos.y == rows - 1 && newPos.x == columns - 1) {
						waypointCounter++;
						x = y = -1;
						// Reversed so the bottom row joins the circuit right to left, continuing
						// on from the right column.
						circuitPointsInverseTop.Reverse();
						circuitPoints.AddRange(circuitPointsInverseTop);
					} else {

					}
				} else if(waypointCounter == 4) { // Left
					if(newPos.x == 0 && newPos.y > 0 && newPos.y < rows - 1)
						circuitPointsInverseRight.Add(newPos);

					if(newPos.y == rows - 1 && newPos.x == columns - 1) {
						waypointCounter++;
						x = y = -1;
						// Reversed so the left column runs upward, leading back to (0,0).
						circuitPointsInverseRight.Reverse();
						circuitPoints.AddRange(circuitPointsInverseRight);
					} else {

					}
				}
			}
		}
	}
}
