/*
 * Flight state for a thrown missile. On entry it sets FacingDirection to 1, plays the throw sound
 * and the Idle animation. Each collision check knocks other enemies it touches into their own
 * Thrown state. Its flight ends at a stage collider, where it goes Dizzy, or at the actor in
 * missile.mojo, which takes mojoDamageInfo. On exit it sets facing from the spun animation angle
 * and plays Dud from its first frame.
 */
using UnityEngine;

public class MojoMissileThrownBehavior : ThrownBehavior
{
	public DamageInfo mojoDamageInfo;

	private MojoMissileActor missile;

	protected override void Start()
	{
		base.Start();
		// Cached cast that CheckCollision uses to reach missile.mojo.
		missile = (MojoMissileActor)base.actor;
	}

	protected override void EnterBehavior(params object[] parameters)
	{
		base.EnterBehavior(parameters);
		base.actor.FacingDirection = 1;
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_mojo_throwingrobotpartsandrockets", GFAudioManager.SFX_GROUP, string.Empty, 1f);
		Vector3 rotationAxis = new Vector3(base.throwDirection.y, base.throwDirection.x, base.throwDirection.z);
		rotationAxis.y *= ((ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft) ? 1 : (-1));
		rotationAxis.x *= -1f;
		float angle = Mathf.Atan2(rotationAxis.y, rotationAxis.x) * Mathf.Rad2Deg;
		base.actor.ResetAnimationControllerRotation();
		base.actor.animationController.Play("Idle");
	}

	protected override void ExitBehavior()
	{
		base.ExitBehavior();
		// Rounds the controller's z angle to the nearest multiple of 180. For example, 170 gives
		// 180 and flips facing to -1, 80 gives 0, and 350 gives 360, which keeps the current
		// facing.
		float z = base.actor.animationController.transform.localEulerAngles.z;
		int zRot = Mathf.RoundToInt(z / 180f) * 180;
		if (zRot == 180)
		{
			zRot = 0;
			base.actor.FacingDirection = -1;
		}
		base.actor.ResetAnimationControllerRotation();
		base.actor.animationController.PlayFromFrame("Dud", 0, true);
	}

	protected override void CheckCollision()
	{
		// Searches a radius of 20 around the missile, on the Enemy and StageCollider layers only.
		Collider2D[] cols = Physics2D.OverlapCircleAll(base.actor.transform.position, 20f, LayerMask.GetMask("Enemy", "StageCollider"));
		foreach (Collider2D col in cols)
		{
			if (col != null)
			{
				if (missile == null)
				{
					Debug.LogError("MISSILE IS NULL IN MOJO MISSILE THROWN BEHAVIOR");
				}
				else if (missile.mojo == null)
				{
					Debug.LogError("MISSILE.MOJO IS NULL IN MOJO MISSILE THROWN");
				}
				// Leaves out missile.mojo, the missile and its children. Actors that are spawning
				// or already thrown are skipped, and others are thrown away from the missile with
				// distanceTransfer. Enemy hits do not stop the scan, so several enemies can be
				// thrown in one check.
				if (col.gameObject.layer == LayerMask.NameToLayer("Enemy") && col.gameObject != missile.mojo.gameObject && col.gameObject != missile.gameObject && !col.transform.IsChildOf(missile.transform))
				{
					Actor enemy = col.GetComponent<Actor>();
					if (enemy != null && enemy != base.actor)
					{
						AIStateMachine enemyStateMach = enemy.stateMachine;
						if (enemyStateMach.CurrentBehaviorType != AIBehaviorType.Spawn && enemyStateMach.CurrentBehaviorType != AIBehaviorType.Thrown)
						{
							Vector3 normDirection = (enemy.transform.position - base.actor.transform.position).normalized;
							enemy.stateMachine.SwitchToBehavior(AIBehaviorType.Thrown, true, normDirection, base.distanceTransfer);
						}
					}
				}
				else if (col.gameObject.layer == LayerMask.NameToLayer("StageCollider"))
				{
					base.actor.stateMachine.SwitchToBehavior(AIBehaviorType.Dizzy, true);
				}
				else if (col.gameObject == missile.mojo.gameObject)
				{
					// The actor in missile.mojo reacts to mojoDamageInfo before the missile moves
					// to exitToBehavior and dies below.
					Debug.Log("Mojo hit by flying missile");
					col.GetComponent<ReactToDamage>().React(mojoDamageInfo);
					base.actor.stateMachine.SwitchToBehavior(base.exitToBehavior, true);
				}
				// Only a stage wall or the boss ends the missile's flight.
				if (col.gameObject.layer == LayerMask.NameToLayer("StageCollider") || col.gameObject == missile.mojo.gameObject)
				{
					// Returning ends the scan, so colliders after a wall or missile.mojo are not
					// handled in this check.
					missile.Die(false);
					return;
				}
			}
		}
	}
}
