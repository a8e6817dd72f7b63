/*
 * Runs a mortar barrage. On entry the enemy stops, turns invincible with a grey health bar, and
 * starts AttackSequence against the Transform passed in. AttackSequence plays the hide animations,
 * picks numOfShots landing spots and sends a bullseye marker to each, waits through the idle
 * window, then hooks animator events so each pass of HideAttackLoop fires one shot. Once a pass
 * ends with every shot fired, the outro plays and EndAttack switches to Wander. ExitBehavior
 * undoes the entry setup and removes markers whose shots never fired, while Update runs the
 * cooldown clock on its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MortarAttackBehavior : AIBehavior {

	public float damageRadius = 50f;

	public ProjectileInfo projectileInfo;
	public Transform projectileSpawnLocation;

	/// <summary>
	/// Seconds of unscaled time, counted by Update from EnterBehavior, before OnCooldown turns
	/// false again.
	/// </summary>
	public float cooldownDuration = 15f;
	public int numOfShots = 3;
	public float attackIdleDuration = 1.5f;
	public bool counterable;

	/// <summary>
	/// Each marker sits at the same index as its landing position in mortarTargetPositions, and
	/// FireProjectile relies on that pairing.
	/// </summary>
	private List<GameObject> mortarBullseye = new List<GameObject>();

	private Transform target;
	private List<Vector3> mortarTargetPositions = new List<Vector3>();

	private static List<Transform> ppgsTargeted = new List<Transform>();

	private int shotsFired;

	private bool onCooldown;
	private float cooldownTimer;

	private ReactToDamageEnemy reactToDamage;

	public bool OnCooldown { get { return onCooldown; } }

	/// <summary>
	/// Time.time before which HandleOnDamageAvoided shows no further flip bubble.
	/// </summary>
	private float screenFlipTimer;
	private float screenFlipCooldown = 7f; // so the player can react


	protected override void Start() {
		base.Start();

		reactToDamage = actor.GetComponent<ReactToDamageEnemy>();
	}

	protected override void EnterBehavior(params object[] parameters) {
		// parameters[0] must be a Transform; any other type makes this cast throw.
		target = (Transform)parameters[0];

		actor.StopPhysicsMove();

		// The cooldown starts when the attack begins, so the attack's own length is counted inside
		// cooldownDuration.
		onCooldown = true;
		cooldownTimer = 0;

		actor.health.isInvincible = true;

		actor.GetComponentInChildren<HealthBar>().SetBarColor(new Color(0.7f, 0.7f, 0.7f));
		actor.RemoveAllStatusEffects();

		// Removed again in ExitBehavior, so handlers do not pile up across repeated attacks.
		reactToDamage.onDamageAvoided += HandleOnDamageAvoided;

		// shotsFired both indexes the landing positions and decides when the loop ends, so it must
		// restart at zero.
		shotsFired = 0;

		StartCoroutine(AttackSequence());
	}

	private IEnumerator AttackSequence() {
		actor.FacePosition(target.position);

		// If the enemy is already hiding, HideIntro is skipped and the attack intro plays at once.
		if(actor.animationController.currentClip.name == "HideIntro" || actor.animationController.currentClip.name == "HideIdle") {
			actor.animationController.Play("HideAttackIntro", true);
			actor.animationController.AddToQueue("HideAttackIdle");
		} else {
			actor.animationController.Play("HideIntro", true);
			actor.animationController.AddToQueue("HideAttackIntro");
			actor.animationController.AddToQueue("HideAttackIdle");
		}

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_orangeshell_attackstart", GFAudioManager.SFX_GROUP, string.Empty, 1f);

		mortarTargetPositions.Clear();
		// With numOfShots 3 this yields the target's position at entry followed by two random
		// cells that had no grid object on them.
		for(int i = 0; i < numOfShots; i++) {
			if(i == 0) {
				mortarTargetPositions.Add(target.transform.position);
				continue;
			}

			Point randomPoint = new Point(UnityEngine.Random.Range(0, GameGrid.instance.initialColumns - 1), UnityEngine.Random.Range(0, GameGrid.instance.initialRows - 1));

			while(GameGrid.instance.GetObjectAtGridPosition(randomPoint) != null) {
				randomPoint = new Point(UnityEngine.Random.Range(0, GameGrid.instance.initialColumns - 1), UnityEngine.Random.Range(0, GameGrid.instance.initialRows - 1));
			}

			mortarTargetPositions.Add(GameGrid.instance.grid.GridToWorldPosition(randomPoint));
		}

		mortarBullseye.Clear();

		for(int i = 0; i < mortarTargetPositions.Count; i++) {
			mortarBullseye.Add(ObjectPool.GetObjectFromResource("Prefabs/GUI/MortarTarget", actor.transform.position));

			BullseyeTarget bullseyeTarget = mortarBullseye[i].GetComponent<BullseyeTarget>();
			bullseyeTarget.MoveToTargetPosition(mortarTargetPositions[i]);
			// Stays true until this marker's shot fires, which lets ExitBehavior destroy only the
			// markers of unfired shots.
			bullseyeTarget.DestroyOnEarlyExit = true;
		}

		// Waits until both intro clips have played, so the queued HideAttackIdle is showing.
		while(actor.animationController.currentClip.name == "HideIntro" || actor.animationController.currentClip.name == "HideAttackIntro") {
			yield return null;
		}
		
		(actor as EnemyActor).overlayObject.SetActive(true);

		yield return new WaitForSeconds(attackIdleDuration);

		counterable =  false;
		(actor as EnemyActor).tapObject.SetActive(false);
		(actor as EnemyActor).overlayObject.SetActive(false);

		// Handlers are attached only once the loop clip starts; HandleAttackAnimationLoopComplete
		// removes them, and ExitBehavior removes them again on an early exit.
		actor.animationController.Play("HideAttackLoop", true);
		actor.animationController.animator.EnterFrame += AttackLoopEnterFrame;
		actor.animationController.animator.LoopComplete += HandleAttackAnimationLoopComplete;
	}

	private IEnumerator FinishAttackSequence() {
		actor.animationController.Play("HideAttackOutro", true);
		actor.animationController.AddToQueue("HideOutro");

		// Waiting for the two clip lengths combined lets both outro clips finish before EndAttack
		// changes behavior.
		float waitDuration = actor.animationController.GetClipByName("HideAttackOutro").animation.duration + actor.animationController.GetClipByName("HideOutro").animation.duration;
		yield return new WaitForSeconds(waitDuration);

		EndAttack();
	}

	private void AttackLoopEnterFrame(int currentFrame) {
		// One shot per pass of the loop clip, fired when the animator enters frame 23.
		if(currentFrame == 23) {
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_purple_bite" + UnityEngine.Random.Range(1, 5), GFAudioManager.SFX_GROUP, string.Empty, 1f);

			// FireProjectile gets the count before it is incremented, so the first shot uses index
			// 0.
			FireProjectile(shotsFired);
			shotsFired++;
		}
	}

	private void HandleAttackAnimationLoopComplete() {
		// Checked at each loop end. With numOfShots 3, passes one to three fire shots 0, 1 and 2,
		// and after the third pass shotsFired is 3, so the attack finishes.
		if(shotsFired >= numOfShots) {
			actor.animationController.animator.EnterFrame -= AttackLoopEnterFrame;
			actor.animationController.animator.LoopComplete -= HandleAttackAnimationLoopComplete;

			StartCoroutine(FinishAttackSequence());
		}
	}
	private void FireProjectile(int mortarIndex) {
		GameObject projectileObject = ObjectPool.GetObjectFromResource("Prefabs/Enemies/Mortar", projectileSpawnLocation.position);
		// projectileInfo is a shared field rewritten for each shot. Its direction lies only along
		// y toward the target's current height, e.g. (0,-1,0) when the target is below the enemy.
		projectileInfo.direction = Vector3.Normalize(new Vector2(0, target.position.y - actor.transform.position.y));

		Point targetGridPos = GameGrid.instance.grid.WorldToGridPosition(mortarTargetPositions[mortarIndex]);
		BullseyeTarget bullseyeTarget = mortarBullseye[mortarIndex].GetComponent<BullseyeTarget>();
		// From here the projectile's callback owns the marker, so ExitBehavior leaves it alone.
		bullseyeTarget.DestroyOnEarlyExit = false;

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_orangeshell_fireshoot", GFAudioManager.SFX_GROUP, string.Empty, 1f);
		projectileObject.GetComponent<MortarProjectile>().InitializeProjectile(projectileInfo, targetGridPos, damageRadius,
			new Action[]{ 
				bullseyeTarget.DestroyBullseyeCallback
			});
	}

	private void EndAttack() {
		actor.animationController.Play("Idle", true);
		actor.stateMachine.SwitchToBehavior(AIBehaviorType.Wander, true);
	}

	protected override void ExitBehavior() {
		StopAllCoroutines();

		counterable = false;

		reactToDamage.onDamageAvoided -= HandleOnDamageAvoided;

		actor.health.isInvincible = false;

		actor.GetComponentInChildren<HealthBar>().SetBarColor(Color.red);

		// Removing a handler that is not attached has no effect in C#, so this also works after
		// the loop handler already removed them.
		actor.animationController.animator.LoopComplete -= HandleAttackAnimationLoopComplete;
		actor.animationController.animator.EnterFrame -= AttackLoopEnterFrame;

		EnemyActor enemyActor = (EnemyActor)actor;
		enemyActor.tapObject.SetActive(false);
		enemyActor.overlayObject.SetActive(false);
		enemyActor.FinishedAllActions();

		if(enemyActor.TargetPPG != null)
			enemyActor.SetUpToTarget(enemyActor.TargetPPG);

		// Null entries are skipped, which also covers markers already destroyed, since destroyed
		// Unity objects compare equal to null.
		for(int i = mortarBullseye.Count - 1; i >= 0; i--) {
			if(mortarBullseye[i] != null) {
				BullseyeTarget bullseye = mortarBullseye[i].GetComponent<BullseyeTarget>();
				if(bullseye.DestroyOnEarlyExit) {
					Destroy(mortarBullseye[i]);
				}
			}
		}

		mortarBullseye.Clear();
	}

	protected override void UpdateBehavior() {
	}

	protected override void LateUpdateBehavior() {
	}

	/// <summary>
	/// Unity calls Update every frame while the component is enabled, so the cooldown keeps
	/// counting after the behavior is left. Unscaled time keeps it counting even when
	/// Time.timeScale is 0.
	/// </summary>
	private void Update() {
		if(onCooldown) {
			cooldownTimer += Time.unscaledDeltaTime;

			if(cooldownTimer >= cooldownDuration) {
				onCooldown = false;
			}
		}
	}

	/// <summary>
	/// Copies the PPGirl list, drops each one whose transform is in ppgsTargeted, and returns a
	/// random remaining one, or null when none are left.
	/// </summary>
	private Transform GetRandomAvailablePPG() {
		List<PPGirl> ppgsAvailable = new List<PPGirl>(GameController.instance.ppGirls);

		for(int i = ppgsAvailable.Count - 1; i >= 0; i--) {
			if(ppgsTargeted.Contains(ppgsAvailable[i].transform))
				ppgsAvailable.RemoveAt(i);
		}

		if(ppgsAvailable.Count > 0) {
			return ppgsAvailable[UnityEngine.Random.Range(0, ppgsAvailable.Count)].transform;
		} else {
			return null;
		}
	}

	private void HandleOnDamageAvoided(DamageInfo damageInfo) {
		// show flip bubble above enemy character
		if(Time.time > screenFlipTimer && Tutorial.instance.currentStep != Tutorial.Step.part_3_1) {
			GameObject flipBubble = ObjectPool.GetObjectFromResource("Prefabs/GUI/ScreenFlipBubble");
			// Parented to the enemy at a fixed local offset and zero rotation, so the bubble
			// follows it.
			flipBubble.transform.parent = actor.transform;
			flipBubble.transform.localRotation = Quaternion.Euler(0, 0, 0);
			flipBubble.transform.localPosition = new Vector3(12, 39, 0);

			screenFlipTimer = Time.time + screenFlipCooldown;

			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_flipbubble", GFAudioManager.SFX_GROUP, string.Empty, 1f);
		}
	}
}
