/*
 * Plays Mojo's puzzle-mode entrance. Enter reads up to three optional arguments and starts
 * StartDelay on the GameController. The arguments are: go straight to the laser attack (default
 * true), initial delay in seconds (default 3), and end-game intro (default false). StartDelay
 * parks Mojo offscreen and locks rotation. After the delay it pans the camera, slides Mojo on
 * screen and waits for AnimationDelay, which drives the intro clip, sound and camera shakes.
 * Afterwards the state moves to MojoLaser or to idle; with goToLaserAttack false and endGameIntro
 * true, no transition is made.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class MojoIntroPuzzle : State {

	MojoMechActor mojo;

	bool goToLaserAttack;
	bool endGameIntro;

	public MojoIntroPuzzle( Actor actor ) {
		this.mojo = (MojoMechActor)actor;
	}
	
	public override void Enter( params object[] args ) {
		goToLaserAttack = true;
		if ( args.Length > 0 ) {
			// Each argument is unboxed by a direct cast, so it must be passed with exactly the
			// expected type: bool, then float, then bool.
			goToLaserAttack = (bool)args[0];
		}
		float initialDelay = 3;
		if ( args.Length > 1 ) {
			initialDelay = (float)args[1];
		}
		endGameIntro = false;
		if (args.Length > 2) {
			endGameIntro = (bool)args[2];
		}

		// The whole entrance is a chain of timed waits, so it runs as a coroutine on the
		// GameController.
		GameController.instance.StartCoroutine( StartDelay( initialDelay ) );
	}

	IEnumerator StartDelay(float initialDelay=3) {
        PuzzleModeController.AddNonIdleState( this );
		// Any orientation other than Portrait uses the upside-down offscreen position.
		mojo.transform.position = ( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait ) ? mojo.portraitOffscreenPosition : mojo.portraitUpsideDownOffscreenPosition;

		mojo.LockAllScreenRotation( true );

		if (ScreenOrientationManager.instance.prevOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.prevOrientation == DeviceOrientation.PortraitUpsideDown) {
			// The orientation reactor is forced to the current orientation only when the previous
			// orientation was one of the two portrait variants.
			mojo.GetComponent<TransformOrientationReactor>().ForceOrientationChange(ScreenOrientationManager.instance.curOrientation);
		}

		// Default orientation bypass /////////
		mojo.animationController.isFlipped = false;
		mojo.LeftFist.animationController.isFlipped = false;
		mojo.RightFist.animationController.isFlipped = true;

		yield return new WaitForSeconds( initialDelay );

		// Camera setup: move camera and pull out ////////////////////////

		Vector3 cameraTargetOffset = Vector3.zero;
		// If the orientation is neither portrait variant, the camera offset tweens back to zero.
		if ( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait ) {
			cameraTargetOffset = mojo.portraitCameraOffset;
		} else if ( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
			cameraTargetOffset = mojo.portraitUpsideDownCameraOffset;
		}
		var camera = GameCamera.instance;
		DOTween.To(() => {return camera.positionOffset;}, x => camera.positionOffset = x, cameraTargetOffset, 1.5f).SetEase(Ease.InOutBack);

		///////////////////////////////

		// Move into screen ///////////

		float moveDuration = 0.33f;
		float moveDelay = 2f;
		Vector3 onScreenPosition = ( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait ) ? mojo.portraitOnScreenPosition : mojo.portraitUpsideDownOnScreenPosition;
		mojo.transform.DOMove( onScreenPosition, moveDuration, false ).SetDelay( moveDelay ).SetEase(Ease.Linear);

		if ( !mojo.mojoHealthBar.OnScreen ) {
			// The health bar appears 2.613 s from here: the 2 s move delay, plus the 0.33 s move,
			// plus 0.283 s.
			TimerManager.StartTimer( moveDuration + moveDelay + 0.283f, () => mojo.mojoHealthBar.ShowBarOnScreen( true, true ) );
		}

		// Waiting on the nested coroutine keeps the state change below from happening until the
		// whole intro timing has elapsed.
		yield return GameController.instance.StartCoroutine( AnimationDelay() );

		if ( goToLaserAttack ) {
			ChangeState( "MojoLaser" );
		} else if (!endGameIntro) {
			// start countdown for retraction if a fist is not destroyed.
			if ( mojo.FistsAttached < 2 ) {
				// With a fist missing, the hand-return countdown is restarted before going idle.
				mojo.RestartHandReturnCountdownCoroutine();
			}
            ChangeState(PPGirlAIStateNames.IDLE );
		}
	}

	/// <summary>
	/// Takes about 5.91 s in total: 2.33 s, then 0.1833 s, then 3.4 s split around the optional
	/// laser setup.
	/// </summary>
	IEnumerator AnimationDelay() {
		mojo.animationController.Play( "IntroPuzzle", true );
		mojo.animationController.Stop(); // NOTE: Animation is set to be on wrong layer, so it acts as its always playing. We stop as soon as we can to avoid halting the state machine.

		yield return new WaitForSeconds( 2.33f );

		GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_npc_mojo_intro", GFAudioManager.SFX_GROUP, string.Empty, 1f );
		mojo.animationController.Play();
		mojo.animationController.animator.EnterFrame += HandleEnterFrameIntroShake;
        mojo.animationController.AddToQueue (mojo.GetMojoIdleAnimation ());

		yield return new WaitForSeconds( 0.1833f );
		CameraShake.instance.SetPositionIntensity( 15f, 15f, 0f, 0.92f, Vector3.zero );
        // With fewer than two fists attached, the remaining intro shakes are dropped and the idle
        // animation starts at once.
        if (mojo.FistsAttached < 2) {
            mojo.animationController.animator.EnterFrame -= HandleEnterFrameIntroShake;
            mojo.animationController.Play(mojo.GetMojoIdleAnimation(), true);
        }

        float timeDiff = 0f;
		if (goToLaserAttack) {
			yield return new WaitForSeconds( mojo.laserAttackCamInfo.startDelay );
			timeDiff = mojo.laserAttackCamInfo.startDelay;
			mojo.PrepareGameUIForLaserAttackPuzzle();
		}

		// Subtracting the laser start delay keeps this final stretch at 3.4 s either way. With a
		// startDelay of 1 s, the waits are 1 s and then 2.4 s.
		yield return new WaitForSeconds( 3.4f - timeDiff );
	}

	void HandleEnterFrameIntroShake( int currentFrame ) {
		// Shakes on six frames, 7 apart, from 107 to 142.
		if ( currentFrame == 107 || currentFrame == 114 || currentFrame == 121 || currentFrame == 128 || currentFrame == 135 || currentFrame == 142 ) {
			CameraShake.instance.SetPositionIntensity( 10f, 10f, 0f, 0.92f, Vector3.zero );
		}
        // Unsubscribes after the last shake frame, or as soon as another clip replaces
        // IntroPuzzle, so the handler does not fire during later animations.
        if ( currentFrame >= (143) || mojo.animationController.currentClip.name != "IntroPuzzle") {
			mojo.animationController.animator.EnterFrame -= HandleEnterFrameIntroShake;
		}
	}

	public override void Update() {
		
	}

	public override void LateUpdate() {
		
	}

	public override void Exit() {
		mojo.LockAllScreenRotation( false );
		PuzzleModeController.RemoveNonIdleState( this );
	}

}
