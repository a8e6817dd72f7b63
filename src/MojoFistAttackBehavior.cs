/*
 * Runs the boss's fist-launch attack: it marks two living heroes with pooled bullseye markers,
 * plays an arm-fire tell, then launches both fists at the markers before handing control to the
 * Attack behavior. One coroutine, started by EnterBehavior and held in fireCouroutine, drives the
 * whole sequence. StopBullseyes and a TimerManager timer run alongside it, freezing the markers
 * and halting the animation before the tell ends. destroyBullseyes tracks whether the markers
 * still need dismissing, so ExitBehavior removes them only if the sequence is interrupted before
 * it sends them off itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MojoFistAttackBehavior : AIBehavior {
	public Transform leftArmFirePoint;
	public Transform rightArmFirePoint;
	public float tellDuration = 2f;
	public float delayBeforeMissileAttack = 7f;

	private MojoMechActor mojo;
	private bool destroyBullseyes;
	private MojoFistBullseye bullseye1;
	private MojoFistBullseye bullseye2;
	private Timer animatorStopTimer;
	/// <summary>
	/// Holds the exact enumerator that was started, so StopCoroutine can stop this sequence on
	/// re-entry or exit.
	/// </summary>
	private IEnumerator fireCouroutine;

	protected override void Start() {
		base.Start();
		mojo = (MojoMechActor)actor;
	}

	protected override void EnterBehavior(params object[] parameters) {
		// Stops a sequence left from an earlier entry, so two sequences never drive the same
		// markers and fists.
		if(fireCouroutine != null) {
			StopCoroutine(fireCouroutine);
		}

		fireCouroutine = FistFireSequence();
		StartCoroutine(fireCouroutine);
	}

	private IEnumerator FistFireSequence() {
		// Set before any marker exists and cleared once the sequence dismisses the markers itself.
		destroyBullseyes = true;

		// Setup Bullseyes
		List<PPGirl> ppgs = new List<PPGirl>(GameController.instance.ppGirls);

		//Make sure to remove dead ppgs from this list
		for(int index = ppgs.Count - 1; index >= 0; index--) {
			// Walks backwards so RemoveAt does not shift entries that have not yet been checked.
			if(ppgs[index].isDead) {
				ppgs.RemoveAt(index);
			}
		}

		// Random.Range with int arguments excludes the maximum, so the index falls in 0..Count-1.
		PPGirl randomPPG1 = ppgs[Random.Range(0, ppgs.Count)];
		ppgs.Remove(randomPPG1);
		// The second pick comes from the list with the first hero removed, so the two targets
		// differ whenever more than one hero is alive; a last hero standing is aimed at by both.
		PPGirl randomPPG2 = ppgs.Count > 0 ? ppgs[Random.Range(0, ppgs.Count)] : randomPPG1;

		GameObject fistBullseye1 = ObjectPool.GetObjectFromResource("Prefabs/GUI/MojoFistBullseye");
		GameObject fistBullseye2 = ObjectPool.GetObjectFromResource("Prefabs/GUI/MojoFistBullseye");
		bullseye1 = fistBullseye1.GetComponent<MojoFistBullseye>();
		bullseye2 = fistBullseye2.GetComponent<MojoFistBullseye>();

		bullseye1.TrackTarget(randomPPG1.transform);
		bullseye2.TrackTarget(randomPPG2.transform);

		// Setup Anim
		actor.animationController.Play("ArmFireIntroAction", true);
		actor.animationController.AddToQueue("ArmFireLoopAction");

		//Wait until loop
		while(actor.animationController.currentClip.name == "ArmFireIntroAction" && actor.animationController.animator.isPlaying) {
			yield return null;
		}

		// With the default tellDuration of 2, the markers stop tracking and flash at 1 s, the
		// animation is stopped at 1.6 s, and the fists launch at 2 s.
		StartCoroutine(StopBullseyes(bullseye1, bullseye2, tellDuration - 1f));
		animatorStopTimer = TimerManager.StartTimer(tellDuration - 0.4f, delegate {
			actor.animationController.Stop();
		});

		// The int Random.Range(1,5) yields 1 to 4, so each mock line is picked with probability
		// 1/8 and the punch line with 1/2.
		string voSfx = Random.value < 0.5f ? "Audio/Sound/sfx_vo_mojo_punch" : ("Audio/Sound/sfx_vo_mojo_mock" + Random.Range(1,5));
		GFAudioManager.instance.PlayClipFromResources(voSfx, GFAudioManager.SFX_GROUP, string.Empty, 1f);

		yield return new WaitForSeconds(tellDuration);

		// From here the sequence dismisses the markers itself, so ExitBehavior must not dismiss
		// them a second time.
		destroyBullseyes = false;

		bullseye1.ExitTarget(1f);
		bullseye2.ExitTarget(1f);

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_mojo_armfire", GFAudioManager.SFX_GROUP, string.Empty, 1f);

		actor.animationController.Play("ArmFireAction", true);
		actor.animationController.AddToQueue("IdleActionNoHands");

		//Give fists behaviors
		mojo.LeftFist.stateMachine.DisableAllBehavior();
		// The fists' own state machines are cleared before the fists are activated and moved to
		// the fire points.
		mojo.RightFist.stateMachine.DisableAllBehavior();

		mojo.LeftFist.gameObject.SetActive(true);
		mojo.RightFist.gameObject.SetActive(true);

		mojo.LeftFist.transform.position = leftArmFirePoint.position;
		mojo.RightFist.transform.position = rightArmFirePoint.position;

		mojo.LeftFist.GetComponentInChildren<HealthBarInterval>().ResetInterval(GameModeManager.instance.gameMode);
		mojo.RightFist.GetComponentInChildren<HealthBarInterval>().ResetInterval(GameModeManager.instance.gameMode);

		// Both fists start each launch with a reset health-bar interval and with damage enabled.
		mojo.LeftFist.health.isInvincible = false;
		mojo.RightFist.health.isInvincible = false;

		mojo.LeftFist.AlreadyThrown = false;
		mojo.RightFist.AlreadyThrown = false;

		ActionSortManager.instance.ForceUpdateSorting();

		// Each fist flies to its own marker. The right fist also receives the first hero's
		// transform as an extra parameter, and the left fist receives null.
		mojo.LeftFist.stateMachine.SwitchToBehavior(AIBehaviorType.ProjectileAttack, true, bullseye1.transform, null);
		mojo.RightFist.stateMachine.SwitchToBehavior(AIBehaviorType.ProjectileAttack, true, bullseye2.transform, randomPPG1.transform);

		//Flip animator is we are plmaying in left orientation
		if (ScreenOrientationManager.instance.curOrientation ==  DeviceOrientation.LandscapeRight) {
			mojo.LeftFist.animationController.isFlipped = true;
			mojo.RightFist.animationController.isFlipped = true;
		} else {
			mojo.LeftFist.animationController.isFlipped = false;
			mojo.RightFist.animationController.isFlipped = false;
		}

		// The boss switches to Attack after delayBeforeMissileAttack seconds (7 by default). The
		// fists keep running their own projectile behavior.
		yield return new WaitForSeconds(delayBeforeMissileAttack);
		
		AIBehaviorType nextAttackType = AIBehaviorType.Attack;
		actor.stateMachine.SwitchToBehavior(nextAttackType, true);
	}

	private IEnumerator StopBullseyes(MojoFistBullseye b1, MojoFistBullseye b2, float delay) {
		yield return new WaitForSeconds(delay);

		b1.EndTracking();
		b2.EndTracking();
		b1.FlashTarget();
		b2.FlashTarget();
	}

	protected override void ExitBehavior() {
		if(fireCouroutine != null) {
			StopCoroutine(fireCouroutine);
		}


		// Cancels the pending animation stop, so it cannot halt a clip played by whatever behavior
		// comes next.
		TimerManager.StopTimer(animatorStopTimer, false);

		// True only if the exit happens during the tell, before the sequence has sent the markers
		// off.
		if(destroyBullseyes) {
			destroyBullseyes = false;

			if(bullseye1 != null) {
				bullseye1.ExitTarget(1f);
			}

			if(bullseye2 != null) {
				bullseye2.ExitTarget(1f);
			}
		}
	}

	protected override void UpdateBehavior() {
		
	}

	protected override void LateUpdateBehavior() {
		
	}
}
