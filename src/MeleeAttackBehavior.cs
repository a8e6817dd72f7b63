using UnityEngine;
using System.Collections;

/// <summary>
/// Close attack of the basic melee enemy: it runs to attackDistance above or below its target,
/// alerts (the counter window, alertDuration long), then bites; the bite lands at frame 25 of
/// Attack on a target still within attackRange.
/// </summary>
public class MeleeAttackBehavior : AIBehavior
{
	public float moveSpeed;
	public float alertDuration;
	public float damage;

	/// <summary>
	/// How far above or below the target the enemy stops to attack.
	/// </summary>
	public float attackDistance;

	/// <summary>
	/// The bite hits a target no farther than this.
	/// </summary>
	public float attackRange;

	public bool attackStarted { get; set; }

	public bool cannotBeInterrupted { get; set; }

	public bool counterable { get; set; }

	/// <summary>
	/// Frame of Attack on which the bite lands, as in Puzzle mode.
	/// </summary>
	private const int BiteFrame = 25;

	private Transform target;

	protected override void EnterBehavior(params object[] parameters)
	{
		target = (Transform)parameters[0];
		attackStarted = false;
		cannotBeInterrupted = false;
		counterable = false;

		// An enemy already being auto-attacked bites where it stands, and cannot be interrupted.
		if (!((EnemyActor)actor).beingAutoAttacked)
		{
			Vector3 targetPositionUp = target.position + new Vector3(0f, attackDistance, 0f);
			Vector3 targetPositionDown = target.position - new Vector3(0f, attackDistance, 0f);
			Vector3 attackPosition = Vector3.Distance(targetPositionUp, actor.transform.position) < Vector3.Distance(targetPositionDown, actor.transform.position) ? targetPositionUp : targetPositionDown;

			actor.animationController.Play("Run");
			actor.FacePosition(attackPosition);
			StartCoroutine(StartMoveTo(attackPosition));
		}
		else
		{
			cannotBeInterrupted = true;
			ReachedAttackTarget(false);
		}
	}

	private IEnumerator StartMoveTo(Vector3 attackPosition)
	{
		yield return new WaitForEndOfFrame();

		if (actor.GetComponent<PhysicsMove>() == null)
		{
			actor.gameObject.AddComponent<PhysicsMove>();
		}

		actor.GetComponent<PhysicsMove>().MoveToPosition(attackPosition, moveSpeed, ReachedAttackTarget, true, true, false, true, false);
	}

	private void ReachedAttackTarget(bool hitStageCollider)
	{
		if (actor.isDead)
		{
			return;
		}

		attackStarted = true;

		actor.StopPhysicsMove();
		actor.FacePosition(target.position);
		actor.GetComponent<Rigidbody2D>().isKinematic = true;

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_purple_angryalert", GFAudioManager.SFX_GROUP, string.Empty, 1);

		StartCoroutine(AttackSequence());
	}

	IEnumerator AttackSequence()
	{
		EnemyActor enemyActor = (EnemyActor)actor;

		actor.animationController.Play("AlertIntro", true);
		actor.animationController.AddToQueue("AlertLoop");

		counterable = true;
		if (enemyActor.CanBeCountered())
		{
			enemyActor.tapObject.SetActive(true);
			enemyActor.counterColliderObject.SetActive(true);
			enemyActor.CreateCounterRing();
		}
		enemyActor.overlayObject.SetActive(true);

		yield return new WaitForSeconds(alertDuration);

		counterable = false;
		enemyActor.tapObject.SetActive(false);
		enemyActor.overlayObject.SetActive(false);

		// The alert loop still queued behind the intro must not follow the attack.
		actor.animationController.ClearQueue();
		actor.animationController.Play("Attack", true);
		actor.animationController.animator.EnterFrame += BiteEnterFrame;
		actor.animationController.animator.AnimationComplete += HandleAttackAnimationComplete;

		// Ends early when another clip replaces Attack, for example a hurt reaction.
		while (actor.animationController.currentClip.name.Equals("Attack"))
		{
			yield return null;
		}

		End();
	}

	/// <summary>
	/// Tap, ping and overlay need an open counter window; the counter collider is turned on in any
	/// case.
	/// </summary>
	public void CheckCounterObjects()
	{
		if (actor == null)
		{
			return;
		}

		EnemyActor enemyActor = (EnemyActor)actor;

		if (attackStarted && counterable)
		{
			if (enemyActor.tapObject != null)
			{
				enemyActor.tapObject.SetActive(true);
			}
			if (enemyActor.counterPing != null)
			{
				enemyActor.counterPing.SetActive(true);
			}
			if (enemyActor.overlayObject != null)
			{
				enemyActor.overlayObject.SetActive(true);
			}
		}

		if (enemyActor.counterColliderObject != null)
		{
			enemyActor.counterColliderObject.SetActive(true);
		}
	}

	private void BiteEnterFrame(int currentFrame)
	{
		if (currentFrame < BiteFrame)
		{
			return;
		}

		actor.animationController.animator.EnterFrame -= BiteEnterFrame;

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_purple_bite" + Random.Range(1, 5), GFAudioManager.SFX_GROUP, string.Empty, 1.0f);

		if (target != null && target.gameObject.activeInHierarchy && Vector3.Distance(target.position, actor.transform.position) <= attackRange)
		{
			ReactToDamage reactToDamage = target.GetComponent<ReactToDamage>();
			if (reactToDamage != null)
			{
				reactToDamage.React(new DamageInfo(damage, actor.gameObject, DamageType.None));
			}
		}
	}

	private void HandleAttackAnimationComplete(AEAnimator animator)
	{
		actor.animationController.animator.AnimationComplete -= HandleAttackAnimationComplete;
		End();
	}

	private void End()
	{
		if (!isActive)
		{
			return;
		}

		actor.animationController.Play("Idle", true);
		DisableBehavior();

		// A giant goes straight after its next target, as it does on reaching one.
		if (actor is GiantEnemyActor)
		{
			((GiantEnemyActor)actor).PursueNewTarget();
		}
	}

	protected override void ExitBehavior()
	{
		StopAllCoroutines();

		actor.animationController.animator.EnterFrame -= BiteEnterFrame;
		actor.animationController.animator.AnimationComplete -= HandleAttackAnimationComplete;

		attackStarted = false;
		cannotBeInterrupted = false;
		counterable = false;

		actor.StopPhysicsMove();
		if (GameModeManager.instance.gameMode == GameMode.Action)
		{
			actor.GetComponent<Rigidbody2D>().isKinematic = false;
		}

		EnemyActor enemyActor = (EnemyActor)actor;
		enemyActor.tapObject.SetActive(false);
		enemyActor.overlayObject.SetActive(false);

		enemyActor.FinishedAllActions();
	}

	protected override void UpdateBehavior()
	{
	}

	protected override void LateUpdateBehavior()
	{
	}
}
