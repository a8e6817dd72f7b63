/*
 * Drives an enemy's ranged attack: on entry it picks a point 120 units above or below the target,
 * whichever is nearer the actor, and walks there through a PhysicsMove component, or attacks on
 * the spot when the enemy is being auto-attacked. On arrival it freezes the rigidbody, faces the
 * target and runs AttackSequence, which holds the Attack clip at frame 25 for an alert window
 * while counter prompts are shown. It then resumes the clip, fires one projectile at frame 30 and
 * ends when the clip completes or is replaced. Frame and completion handlers unsubscribe
 * themselves, and ExitBehavior removes any that remain, hides the prompts and reports to the enemy
 * that its actions are finished.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class ProjectileAttackBehavior : AIBehavior 
{	
	public GameObject projectileObj;

	public bool attackStarted{ get; set; }

	public bool cannotBeInterrupted{ get; set; }

	public ProjectileInfo projectileInfo;
	public float moveSpeed, alertDuration;

	public Transform projectileSpawnLocation;

	private Transform target;
	private DG.Tweening.Tweener moveTween;
	private float targetYPosition = 0;
	public bool counterable = false;

	public Collider counterAtkCollider = null;

	protected override void EnterBehavior (params object[] parameters)
	{
		// parameters[0] must be a Transform; any other type makes this cast throw.
		target = (Transform)parameters[0];
		attackStarted = false;
		cannotBeInterrupted = false;

		Vector3 targetPosition = target.position;
		Vector3 targetPositionUp = targetPosition;
		targetPositionUp.y += 120f;
		Vector3 targetPositionDown = targetPosition;
		targetPositionDown.y -= 120f;

		// Distance is full 3D, so x counts too. Example: actor at y=0 and target at y=200 give an
		// upper point at 320 and a lower one at 80, so the lower point is chosen.
		if(Vector3.Distance(targetPositionUp, actor.transform.position) < Vector3.Distance(targetPositionDown, actor.transform.position) )
		{
			targetPosition = targetPositionUp;
		}else
		{
			targetPosition = targetPositionDown;
		}

		// An auto-attacked enemy skips the approach and starts the attack where it stands, flagged
		// so it cannot be interrupted.
		if(!((EnemyActor)actor).beingAutoAttacked)
		{
			StartCoroutine(StartMoveTo(targetPosition));
			actor.animationController.Play("Run");
		}
		else
		{
			cannotBeInterrupted = true;
			ReachedAttackTarget(false);
		}
	}

	private IEnumerator StartMoveTo(Vector3 targetPosition)
	{
		yield return new WaitForEndOfFrame();

		// PhysicsMove is added to the parent only once and reused on later attacks;
		// ReachedAttackTarget is passed as the arrival callback.
		if ((transform.parent.gameObject.GetComponent<PhysicsMove>() == null))
		{
			transform.parent.gameObject.AddComponent<PhysicsMove>();
		}
		
		transform.parent.gameObject.GetComponent<PhysicsMove>().MoveToPosition(targetPosition, moveSpeed, ReachedAttackTarget, true, true, false, true, false);
    }

	private void ReachedAttackTarget(bool hitStageCollider)
	{
		// The arrival callback can still fire after the actor has died, and this check stops the
		// attack from starting then.
		if (this.actor.isDead)
			return;
		
		attackStarted = true;

		this.actor.StopPhysicsMove();
		this.actor.FacePosition(target.position);
		
		// The target's height is recorded here, so FireProjectile aims at where the target was on
		// arrival, not where it is when the shot is fired.
		this.targetYPosition = target.position.y;

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_purple_angryalert", GFAudioManager.SFX_GROUP, string.Empty, 1);

		// Kinematic keeps physics from moving the actor during the attack; ExitBehavior turns this
		// back off only in Action mode.
		this.actor.gameObject.GetComponent<Rigidbody2D>().isKinematic = true;

		StartCoroutine(AttackSequence());
	}

	/// <summary>
	/// The tap, ping and overlay objects come back only while the attack has started and is inside
	/// its counter window, but the counter collider object is reactivated whenever it exists. Each
	/// object is null-checked.
	/// </summary>
	public void CheckCounterObjects()
	{
		if (actor == null)
			return;
		
		EnemyActor enemy = (EnemyActor)actor;

		if(attackStarted && counterable)
		{
			if(enemy.tapObject != null)
			{
				enemy.tapObject.SetActive(true);
			}

            if(enemy.counterPing != null)
            {
                enemy.counterPing.SetActive(true);
            }

			if(enemy.overlayObject != null)
			{
				enemy.overlayObject.SetActive(true);
			}
		}

		if(enemy.counterColliderObject != null)
		{
			enemy.counterColliderObject.SetActive(true);
		}
	}

	IEnumerator AttackSequence()
	{
		this.actor.animationController.Play("Attack", true);
		// This handler stops the animator at frame 25, freezing the attack pose for the alert
		// window.
		this.actor.animationController.animator.EnterFrame += AttackAlertOnEnterFrame;

		counterable = true;

		EnemyActor enemyActor = (EnemyActor)this.actor;

		// The tap object and counter collider are shown only when the enemy can be countered,
		// while the overlay is always shown.
		if( enemyActor.CanBeCountered() )
		{
			enemyActor.tapObject.SetActive(true);
			enemyActor.counterColliderObject.SetActive(true);

			enemyActor.CreateCounterRing();
		}

		enemyActor.overlayObject.SetActive(true);

		yield return new WaitForSeconds(alertDuration);

		counterable = false;
		((EnemyActor)this.actor).tapObject.SetActive(false);
		((EnemyActor)this.actor).overlayObject.SetActive(false);

		//if the attack hasn't been countered
		if(this.actor.animationController.currentClip.name != "Attack")
		{
			// Both branches continue from the frame where the alert handler paused the animation:
			// one replays Attack from frame 25, the other unpauses the stopped animator.
			this.actor.animationController.PlayFromFrame("Attack", 25, false);
		}else
		{
			this.actor.animationController.animator.Play();
		}

		// These handlers are attached only after the alert, so the shot comes from the resumed
		// part of the clip.
		this.actor.animationController.animator.EnterFrame += AttackSideEnterFrame;
		actor.animationController.animator.AnimationComplete += HandleAttackAnimationComplete;

		// The sequence is polled once per frame. As soon as the current clip is no longer Attack,
		// both handlers are removed and End runs.
		while(true)
		{
			string action = this.actor.animationController.currentClip.name;

			if(!action.Equals("Attack"))
			{
				this.actor.animationController.animator.EnterFrame -= AttackSideEnterFrame;
				this.actor.animationController.animator.AnimationComplete -= HandleAttackAnimationComplete;
				End();
				break;
			}

			yield return null;
		}
	}

	private void AttackAlertOnEnterFrame(int obj)
	{
		// Using >= instead of == means a skipped frame still triggers the pause, and removing the
		// handler makes it run only once.
		if(obj >= 25)
		{
			actor.animationController.animator.EnterFrame -= AttackAlertOnEnterFrame;
			actor.animationController.animator.Stop();
		}
	}

	private void AttackSideEnterFrame(int currentFrame)
	{
		// The handler removes itself before firing, so each attack fires one projectile.
		if(currentFrame >= 30)
		{
			this.actor.animationController.animator.EnterFrame -= AttackSideEnterFrame;
			FireProjectile();
		}
	}

	private void HandleAttackAnimationComplete (AEAnimator obj)
	{
		actor.animationController.animator.AnimationComplete -= HandleAttackAnimationComplete;
		End();
	}

	private void End()
	{
		this.actor.animationController.Play("Idle", true);
		DisableBehavior();
	}

	protected override void ExitBehavior ()
	{
		cannotBeInterrupted = false;

		attackStarted = false;
		counterable = false;
		StopAllCoroutines();
		
		// Removing a handler that is not subscribed does nothing, so these lines are harmless even
		// after the handlers removed themselves.
		this.actor.animationController.animator.AnimationComplete -= HandleAttackAnimationComplete;
		this.actor.animationController.animator.EnterFrame -= AttackSideEnterFrame;
		this.actor.animationController.animator.EnterFrame -= AttackAlertOnEnterFrame;
		this.actor.animationController.Play("Idle");

		if(GameModeManager.instance.gameMode == GameMode.Action)
		{
			this.actor.gameObject.GetComponent<Rigidbody2D>().isKinematic = false;
		}

		moveTween.Kill(false);

		EnemyActor enemy = (EnemyActor)this.actor;
		enemy.tapObject.SetActive(false);
		enemy.overlayObject.SetActive(false);

		enemy.FinishedAllActions();
	}

	private void FireProjectile()
	{
		GameObject projectile = ObjectPool.GetObjectFromResource("Prefabs/Enemies/Fireball", this.projectileSpawnLocation.position, true);
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_orange_shoot", GFAudioManager.SFX_GROUP, string.Empty, 1);

		// The x component is zero, so the direction normalizes to straight up or straight down.
		// Example: stored y 300 and actor y 180 give (0,120), which becomes (0,1). Equal heights
		// give a zero vector.
		projectileInfo.direction = Vector3.Normalize(new Vector2(0, this.targetYPosition - this.actor.transform.position.y));
		projectile.GetComponent<FireballProjectile>().InitializeProjectile(projectileInfo, null);
	}

	protected override void UpdateBehavior ()
	{}

	protected override void LateUpdateBehavior ()
	{}
}
