/*
 * Handles damage for ordinary enemies. A live deflect target absorbs the hit, and invincibility
 * turns the hit into an onDamageAvoided event. Otherwise the enemy may be knocked back through a
 * PhysicsMove component added on first need, then shaken and damaged. The shake moves the
 * animation controller's transform and restores its rest position when it ends.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class ReactToDamageEnemy : ReactToDamage
{
	/// <summary>
	/// Raised only when invincibility blocks a hit. BombPuzzle damage never raises it, because that
	/// damage passes through invincibility.
	/// </summary>
	public event Action<DamageInfo> onDamageAvoided;

	protected EnemyActor enemyActor;

	protected Tweener shakeTween;

	private Transform shakeTransform;
	private Vector3 startingLocalPosition;

	protected override void Awake()
	{
		base.Awake();

		enemyActor = (EnemyActor)actor;
	}

	void Start () {
		shakeTransform = actor.animationController.gameObject.transform;
	}

	public override void React(DamageInfo damageInfo)
	{
		if(!health.IsAlive)
			return;

		//check if we have a deflect target

		if(deflectTarget != null && deflectTarget.gameObject.activeInHierarchy && deflectTarget.IsAlive) {
			// The deflect target must be both active and alive. A dead or hidden one leaves this
			// enemy to take the hit itself.
			deflectTarget.TakeDamage(damageInfo);

			if(healthBar != null)
				healthBar.FadeBar(true, true);

			return;
		}


		if (health.isInvincible && damageInfo.damageType != DamageType.BombPuzzle) {
			if(onDamageAvoided != null) {
				onDamageAvoided(damageInfo);
			}
			return;
		}

		if (damageInfo.knockbackDistance.magnitude > 0 && enemyActor.canBePushedBack && !GameSettings.instance.swipeTestingMode)
		{
			PhysicsMove physicsMove = GetComponent<PhysicsMove>();
			
			if (physicsMove == null)
			{
				physicsMove = gameObject.AddComponent<PhysicsMove>();
			}

			// The move target is position + (knockbackDistance + offset) scaled by
			// knockbackDirection. For example, distance (50,0) with direction 1 and an attacker 20
			// units away gives a move of (50,40,0).
			Vector3 jumpUpOffset = Vector3.zero;

			if(damageInfo.attacker != null) {
				//if they're already super close to us then add an upwards bias
				if((transform.position - damageInfo.attacker.transform.position).magnitude < 30f) {
					jumpUpOffset = new Vector3(0f, 40f, 0f);
				}
			}

			physicsMove.MoveToPosition(transform.position + ((Vector3)damageInfo.knockbackDistance + jumpUpOffset) * damageInfo.knockbackDirection, damageInfo.knockbackSpeed, KnockbackFinish, false, true, true, true, false);
		}

		//start shake

		if(shakeTween == null || shakeTween != null && !shakeTween.IsPlaying()) {
			// The rest position is captured only while no shake is playing, so a hit during a
			// shake never records a shaken offset as rest.
			if(shakeTransform != null)
				startingLocalPosition = shakeTransform.localPosition;
		}

		if(damageInfo.shakePositionDuration > 0f && shakeTransform != null) {

			//kil tween if it exists

			if(shakeTween != null && shakeTween.IsPlaying()) {
				// Killing a tween does not run its OnComplete by default, so the replacement
				// shake's completion restores the rest position.
				shakeTween.Kill();
			}

			Vector3 shakePositionStrength = new Vector3(damageInfo.shakePositionStrength, damageInfo.shakePositionStrength, 0f);

			//halve shaking if we're attacking
			if(enemyActor.stateMachine.CurrentBehaviorType == AIBehaviorType.Attack) {
				// While attacking, the shake is horizontal only and at half strength, so strength
				// 10 becomes (5, 0, 0).
				shakePositionStrength.x *= 0.5f;
				shakePositionStrength.y = 0f;
			}

			shakeTween = shakeTransform.DOShakePosition(damageInfo.shakePositionDuration,
				shakePositionStrength,
				damageInfo.shakePositionVibrato, 90f, false);

			//when it's done reset the position
			shakeTween.OnComplete(ShakeFinished);
		}

		health.TakeDamage(damageInfo);

		// The shake runs on the animation controller's transform, so on death it is killed
		// separately from the tweens on this transform.
		if(!health.IsAlive) {
			if(shakeTween != null) {
				shakeTween.Kill();
			}
			transform.DOKill();
		}
	}

	void KnockbackFinish(bool hitStageCollider) {
		if(enemyActor != null && enemyActor.GetComponent<Rigidbody2D>() != null) {
			enemyActor.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		}
	}

	void ShakeFinished() {
		shakeTransform.localPosition = startingLocalPosition;
	}
}
