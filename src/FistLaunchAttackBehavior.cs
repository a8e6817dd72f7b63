/*
 * Launches a fist toward a target point and, while it travels, checks each frame for girls
 * overlapping its choke hitbox. A girl who is not the one to avoid and not already trapped
 * switches the fist into the Attack behaviour with her as the target. When the move ends without a
 * grab, the fist returns to Idle.
 */
using UnityEngine;
using DG.Tweening;

public class FistLaunchAttackBehavior : AIBehavior
{
	public float moveSpeed;
	public float moveDistance;
	public Collider2D chokeHitbox;
	
	/// <summary>
	/// Holds up to three overlap results per frame.
	/// </summary>
	private Collider2D[] playerHits = new Collider2D[3];
	private Transform target;
	private Transform targetToAvoid;
	private MojoFist fistActor;
	private bool canGrabPPG;

	protected override void Start()
	{
		base.Start();
		fistActor = (MojoFist)actor;
	}
	
	protected override void EnterBehavior(params object[] parameters)
	{
		// Expects two Transform parameters: where to launch and a girl to ignore.
		target = (Transform)parameters[0];
		targetToAvoid = (Transform)parameters[1];
		fistActor.SetTargetingColliderActive(false);

		Vector3 moveTarget = target.position;
		
		
		
		// The target is adjusted to a valid swipe position and flattened to z 0.
		moveTarget = GameController.GetValidSwipePosition(moveTarget);
		moveTarget.z = 0;

		fistActor.SetAttachedToMojo(false);

		canGrabPPG = true;
		actor.transform.DOMoveZ(0, .5f);
		actor.StartMoveTo(moveTarget, moveSpeed, MoveFinished, false, true, false);
		if (fistActor.IsLeftHand)
			actor.animationController.Play("LaunchLeft");
		else
			actor.animationController.Play("LaunchRight");
	}
	
	private void MoveFinished(bool hitStageCollider)
	{
		canGrabPPG = false;
		parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle);
	}
	
	protected override void UpdateBehavior()
	{
		if (canGrabPPG)
			CheckCollision();
	}
	
	private void CheckCollision()
	{
		// Cleared first because the overlap query fills only as many entries as it finds, so older
		// hits would otherwise remain.
		for (int i = 0; i < playerHits.Length; i++)
			playerHits[i] = null;

		Physics2D.OverlapAreaNonAlloc(chokeHitbox.bounds.min, chokeHitbox.bounds.max, playerHits, LayerMask.GetMask("Player"));

		for (int i = 0; i < playerHits.Length; i++)
		{
			Collider2D player = playerHits[i];
			
			if (player != null &&  player.transform != targetToAvoid)
			{
				Actor playerActor = player.GetComponent<Actor>();
				if (playerActor != null && playerActor.stateMachine.CurrentBehaviorType != AIBehaviorType.Trapped)
				{
					// Completes the z tween at once before the grab.
					actor.transform.DOKill(true);
					
					PhysicsMove pMove = actor.GetComponent<PhysicsMove>();
					if (pMove != null)
					{
						// Clears the move callback so MoveFinished cannot switch the fist to Idle
						// after a grab has begun.
						pMove.UpdateOnFinishedCallback(null);
					}
					parentStateMachine.SwitchToBehavior(AIBehaviorType.Attack, true, player.transform);
				}
			}
		}
	}
	
	protected override void ExitBehavior()
	{
		fistActor.SetTargetingColliderActive(true);
	}
	
	protected override void LateUpdateBehavior()
	{
		
	}
}
