/*
 * Reacts to hits on large enemies with a reduced horizontal shake before applying damage. It has
 * no deflection, invincibility or knockback handling.
 */
using UnityEngine;
using DG.Tweening;

public class ReactToDamageGiantEnemy : ReactToDamage
{
	protected EnemyActor enemyActor;

	protected Tweener shakeTween;

	private Transform shakeTransform;
	private Vector3 startingLocalPosition;
	
	protected override void Awake()
	{
		base.Awake();
		
		enemyActor = (EnemyActor)actor;
		shakeTransform = actor.animationController.gameObject.transform;

		// The rest position is read once in Awake and restored after every completed shake.
		startingLocalPosition = shakeTransform.localPosition;
	}

	public override void React(DamageInfo damageInfo)
	{
		if(!health.IsAlive)
			return;

		if (damageInfo.shakePositionDuration > 0f)
		{
			if(shakeTween != null && shakeTween.IsPlaying()) {
				shakeTween.Kill();
			}

			// Strength is halved and applied only on x. Vibrato is halved by integer division, so
			// 15 becomes 7.
			shakeTween = shakeTransform.DOShakePosition(damageInfo.shakePositionDuration, new Vector3(damageInfo.shakePositionStrength * 0.5f, 0f, 0f),
			                                        damageInfo.shakePositionVibrato / 2, 90f, false);

			//when it's done reset the position
			shakeTween.OnComplete(ShakeFinished);
		}

		health.TakeDamage(damageInfo);
		
		if(!health.IsAlive) {
			if(shakeTween != null) {
				shakeTween.Kill();
			}
			transform.DOKill();
		}
	}

	void ShakeFinished() {
		shakeTransform.localPosition = startingLocalPosition;
	}
}
