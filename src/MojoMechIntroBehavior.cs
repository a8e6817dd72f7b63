/*
 * Plays the boss's entrance. The boss is placed at the top-centre grid cell, pushed back along z,
 * optionally held for three seconds, then tweened in while the intro animation and camera shakes
 * play. Two events must both happen before it moves to Idle. The tween's OnComplete starts
 * TargetingDelay, which then waits for introFinished. That flag is set either by the frame handler
 * when the intro clip ends, or early in AnimationDelay when fewer than two fists are attached.
 * Hero auto-attack and the boss's targeting collider are switched off during the intro and
 * restored in ExitBehavior.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class MojoMechIntroBehavior : AIBehavior {
	private MojoMechActor mojo;
	private bool introFinished;
	private bool useDelayedStart;

	protected override void Start() {
		base.Start();
		mojo = (MojoMechActor)actor;
	}

	protected override void EnterBehavior(params object[] parameters) {
		// Kills leftover tweens, so an earlier move cannot complete and call OnTweenComplete a
		// second time.
		mojo.transform.DOKill();
		introFinished = false;

		useDelayedStart = true;
		// A first parameter of false skips the three-second hold. The default is true.
		if(parameters.Length > 0) {
			useDelayedStart = (bool) parameters[0];
		}

		if(ScreenOrientationManager.instance.curOrientation ==  DeviceOrientation.LandscapeRight) {
			mojo.animationController.isFlipped = true;
			mojo.LeftFist.animationController.isFlipped = true;
			mojo.RightFist.animationController.isFlipped = true;
		} else {
			mojo.animationController.isFlipped = false;
			mojo.LeftFist.animationController.isFlipped = false;
			mojo.RightFist.animationController.isFlipped = false;
		}

		StartCoroutine(DelayedStart());
	}

	private IEnumerator DelayedStart() {
		//Setup mojo
		Vector3 topCenter = GameGrid.instance.grid.GridToWorldPosition(new Point(GameGrid.instance.columns / 2, 0));
		
		foreach(PPGirl ppg in GameController.instance.ppGirls) {
			ppg.ignoreAutoAttack = true;
		}

		mojo.targetingCollider.enabled = false;

		// The boss starts at the same x and y with z offset by -1000, so the tween carries it in
		// along z only.
		mojo.transform.position = topCenter + new Vector3(0f, 0f, -1000);

		if(useDelayedStart) {
			float timer = 0f;
			while(timer < 3f) {
				timer += Time.deltaTime;
				yield return null;
			}
		}

		float moveDuration = 0.333f;
		mojo.transform.DOMove(topCenter, moveDuration).OnComplete(OnTweenComplete);

		StartCoroutine(AnimationDelay());

		if(!mojo.mojoHealthBar.OnScreen) {
			// The health bar appears 0.616 s after the move starts, which is 0.283 s after the
			// boss arrives.
			TimerManager.StartTimer(moveDuration + 0.283f, delegate {
				mojo.mojoHealthBar.ShowBarOnScreen(true, true);
			});
		}
	}

	private IEnumerator AnimationDelay() {
		mojo.animationController.Play("IntroAction", true);
		// Play then Stop holds the intro on its first frame during the move. The clip resumes
		// 0.333 s later, matching moveDuration, so it starts as the boss lands.
		mojo.animationController.animator.Stop();

		yield return new WaitForSeconds(0.333f);

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_mojo_intro", GFAudioManager.SFX_GROUP, string.Empty, 1f);
		mojo.animationController.animator.Play();
		mojo.animationController.animator.EnterFrame += HandleEnterFrameIntroShake;
		mojo.animationController.AddToQueue(mojo.GetMojoIdleAnimation());

		yield return new WaitForSeconds(0.1833f);
		CameraShake.instance.SetPositionIntensity(15f, 15f, 0f, 0.92f, Vector3.zero);

		//Check if the behavior needs to be stopped
		if(mojo.FistsAttached < 2 ) {
			mojo.animationController.animator.EnterFrame -= HandleEnterFrameIntroShake;
			introFinished = true;
			mojo.animationController.Play(mojo.GetMojoIdleAnimation(), true);
		}
	}

	private void HandleEnterFrameIntroShake(int currentFrame)
	{
		if(currentFrame == 17 || currentFrame == 107 || currentFrame == 114 || currentFrame == 121 || 
			currentFrame == 128 || currentFrame == 135 || currentFrame == 142) {
			CameraShake.instance.SetPositionIntensity(10f, 10f, 0f, 0.92f, Vector3.zero);
		}

		// Unsubscribes at frame 214 or as soon as another clip, such as the queued idle, has
		// replaced the intro.
		if(currentFrame >= 214 || mojo.animationController.currentClip.name != "IntroAction") {
			mojo.animationController.animator.EnterFrame -= HandleEnterFrameIntroShake;
			introFinished = true;
		}
	}

	private void OnTweenComplete() {
		GameCamera.instance.AddActionCameraTarget(mojo.gameObject, mojo.LeftFist.gameObject, mojo.RightFist.gameObject);
		StartCoroutine(TargetingDelay());
	}

	private IEnumerator TargetingDelay() {
		while(!introFinished) {
			yield return null;
		}

		mojo.stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
	}

	protected override void ExitBehavior() {
		// Stops the delay and animation coroutines. The move tween and the health-bar timer are
		// not coroutines.
		StopAllCoroutines();

		foreach(PPGirl ppg in GameController.instance.ppGirls) {
			ppg.ignoreAutoAttack = false;
		}

		mojo.targetingCollider.enabled = true;
	}

	protected override void UpdateBehavior() {
		
	}

	protected override void LateUpdateBehavior() {
		
	}
}
