/*
 * Moves the actor to the Vector3 given on entry, at moveSpeed with moveAnimation playing, then
 * switches to the configurable exitBehavior.
 */
using DG.Tweening;
using UnityEngine;

public class MoveToPosBehavior : AIBehavior {

	public float moveSpeed;
	public AIBehaviorType exitBehavior;

	private Vector3 targetPosition;

	public string moveAnimation = "Run";

	protected override void Start() {
		base.Start();
	}

	protected override void EnterBehavior(params object[] parameters) {
		// With no usable argument the actor goes straight to Idle instead of moving.
		if(parameters != null && parameters.Length > 0 && parameters[0] != null) {
			targetPosition = (Vector3)parameters[0];

			actor.animationController.Play(moveAnimation, true);
			actor.StopPhysicsMove();

			actor.StartMoveTo(targetPosition, moveSpeed, MoveComplete, true, false, false, true, false, false);
		} else {
			actor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
		}
	}

	private void MoveComplete(bool hitStageCollider) {
		// The hitStageCollider flag is ignored; every completion leads to exitBehavior.
		actor.stateMachine.SwitchToBehavior(exitBehavior, true);
	}

	protected override void ExitBehavior() {
	}

	protected override void UpdateBehavior() {
	}

	protected override void LateUpdateBehavior() {
	}
}
