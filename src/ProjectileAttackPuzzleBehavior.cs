/*
 * Makes an enemy shoot a fireball at a target Transform passed in args[0], then return to idle.
 * Enter aims the shared projectileInfo, picks an attack clip by direction and subscribes three
 * animation handlers. When the clip reaches frame 30 the fireball spawns. The clip's end sets
 * finishedAnimation, and the fireball's callback sets finishedFiringProjectiles. Update ends the
 * state once both flags are set. Any animation change raises AbortBehavior, which unsubscribes
 * everything and ends at once.
 */
using UnityEngine;

public class ProjectileAttackPuzzleBehavior : State
{
	private EnemyActor actor;
	private GameGridObject gridObj;
	private ProjectileInfo projectileInfo;
	private Transform target;
	/// <summary>
	/// Update only ends the state once both are true.
	/// </summary>
	private bool finishedAnimation, finishedFiringProjectiles;

	private Transform projectileSpawnTransform;

	public ProjectileAttackPuzzleBehavior(Actor actor)
	{
		this.actor = (EnemyActor) actor;
		gridObj = actor.GetComponent<GameGridObject>();
		// projectileInfo belongs to a child ProjectileAttackBehavior, and Enter overwrites its
		// direction on each attack.
		projectileInfo = actor.GetComponentInChildren<ProjectileAttackBehavior>().projectileInfo;
	}

	public override void Enter(params object[] args)
	{
		target = (Transform)args[0];
		finishedAnimation = finishedFiringProjectiles = false;
		actor.FacePosition(target.position);

		projectileInfo.direction = Vector3.Normalize(target.position - actor.transform.position);

		// When not in portrait the screen is flipped, so a grid direction of down (up times -1)
		// counts as "up" on screen.
		int screenOrientation = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait? 1: -1;

		// Only a direction that is straight up or down on screen selects AttackUp or AttackDown.
		// Diagonals and horizontals use Attack.
		if(projectileInfo.direction == (Vector2.up * screenOrientation))
		{
			actor.animationController.Play("AttackUp", true);
		}
		else if(projectileInfo.direction == (Vector2.down * screenOrientation))
		{
			actor.animationController.Play("AttackDown", true);
		}
		else
		{
			actor.animationController.Play("Attack", true);
		}

		actor.animationController.animator.EnterFrame += AttackSideEnterFrame;

		actor.animationController.animator.AnimationComplete += HandleAnimationComplete;

		// Any clip change while the attack runs aborts the behavior.
		actor.animationController.AnimationChanged += AbortBehavior;
	}

	/// <summary>
	/// Removes all three handlers so that no later frame or completion event reaches this state
	/// after it has ended.
	/// </summary>
	private void AbortBehavior (AEController obj)
	{
		actor.animationController.animator.EnterFrame -= AttackSideEnterFrame;

		actor.animationController.animator.AnimationComplete -= HandleAnimationComplete;
		
		actor.animationController.AnimationChanged -= AbortBehavior;

		End();
	}

	private void HandleAnimationComplete (AEAnimator obj)
	{
		actor.animationController.animator.AnimationComplete -= HandleAnimationComplete;
		actor.animationController.Play("Idle", true);

		finishedAnimation = true;
	}

	private void AttackSideEnterFrame (int currentFrame)
	{
		// Uses >= and unsubscribes first, so the fireball spawns exactly once even if frame 30
		// itself is skipped.
		if(currentFrame >= 30)
		{
			actor.animationController.animator.EnterFrame -= AttackSideEnterFrame;

			//its time to fire
			FireProjectile();
		}
	}

	private void End()
	{
		actor.FinishedAllActions();
		actor.animationController.Play("Idle", true);
		ChangeState(PPGirlAIStateNames.IDLE);
	}

	private void FireProjectile()
	{
		if(projectileSpawnTransform == null)
		{
			projectileSpawnTransform = actor.animationController.transform.FindChild("ProjectileSpawnLocation");
		}

		Vector3 spawnPosition = actor.transform.position;

		// Directions with an x component below 0.5 in magnitude round to 0 and count as vertical.
		// Example: (0.3, 0.95) is treated as vertical.
		float dirX = Mathf.Round(projectileInfo.direction.x);

		// Horizontal shots start at the spawn marker if one exists. Vertical shots choose their
		// origin from the current clip, and anything else starts at the actor's position.
		if(dirX != 0 && projectileSpawnTransform != null)
		{
			spawnPosition = projectileSpawnTransform.position;
		}
		else if(dirX == 0)
		{
			if(actor.animationController.currentClip.name.Equals("AttackUp"))
			{
				spawnPosition = actor.animationController.transform.position;
			}
			else if(actor.animationController.currentClip.name.Equals("AttackDown"))
			{
				spawnPosition = actor.transform.position;
			}
		}

		GameObject projectileObj = ObjectPool.GetObjectFromResource("Prefabs/Enemies/Fireball", spawnPosition);

		// FinishedFiring is the callback that sets finishedFiringProjectiles.
		projectileObj.GetComponent<FireballProjectile>().InitializeProjectile(projectileInfo, FinishedFiring);

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_orange_shoot", GFAudioManager.SFX_GROUP);
	}

	private void FinishedFiring()
	{
		finishedFiringProjectiles = true;
	}

	public override void Update()
	{
		if(finishedAnimation && finishedFiringProjectiles)
		{
			End();
		}
	}

	public override void Exit()
	{
		// Enter resets them too: the clip's end and the fireball's landing can both come after Exit.
		finishedAnimation = false;
		finishedFiringProjectiles = false;

		actor.FinishedAllActions();
	}

	public override void LateUpdate()
	{

	}

}
