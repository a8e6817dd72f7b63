/*
 * Runs Mojo's puzzle-mode laser attack as a sequence keyed to frames of a laser animation. Enter
 * uses the fists' malfunction flags to decide which arms fire and picks the matching clip. It
 * subscribes LaserAnimationOnEnterFrame, which spawns the laser effects, damages Mojo for each
 * malfunctioned fist, sweeps damage over the grid columns each firing arm covers, and plays
 * explosions at fixed frames. ExitAttack resets the fists and moves to FistAttack, or to idle once
 * Mojo has no health intervals left. Exit restores the camera and UI changed for the attack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Colorful;

/// <summary>
/// Per-actor tuning for the laser attack camera, read through mojo.laserAttackCamInfo. The two
/// original values are auto-properties, which Unity does not serialize, so they only hold what is
/// assigned at runtime; Exit reads them to restore the camera zoom.
/// </summary>
[System.Serializable]
public struct LaserAttackCameraInfo {
	public float startDelay;
	public float cinemaBarsIntroDuration;
	public float cinemaBarsOutroDuration;
	public float targetZoomFactor;
	public float zoomSpeed;
	public Vector3 cameraPositionOffset;
	public float cameraMoveIntroDuration;
	public float cameraMoveOutroDuration;
	public float originalZoomFactor { get; set; }
	public float originalZoomSpeed { get; set; }
}

public class MojoLaserAttackPuzzle : State {

	MojoMechActor mojo;
	GameObject leftLaser;
	GameObject rightLaser;
	Transform leftLaserPosition;
	Transform rightLaserPosition;
	bool fireLeft;
	bool fireRight;

	bool effectSet;
	RadialBlur blurEffect;

	/// <summary>
	/// Laser damage per occupied cell; enemy actors get 9999999 instead.
	/// </summary>
	float damage = 2;
	/// <summary>
	/// Seconds the laser lasts. It sets both the FinishedLasers timer and the blur flicker loop
	/// count.
	/// </summary>
	float laserDuration = 1.213f;
	string laserAnimationName;
	/// <summary>
	/// The frame at which the attack exits; it is set to 304 on each Enter.
	/// </summary>
	int laserAnimationEndFrame;
	HealthBarInterval healthInterval;

	int lasersFinished;
	int lasersToFire;	
	IEnumerator waitToExitCoroutine;

	public event System.Action LaserEffectEnded;

	public MojoLaserAttackPuzzle( MojoMechActor actor, Transform leftLaserPos, Transform rightLaserPos ) {
		mojo = actor;
		leftLaserPosition = leftLaserPos;
		rightLaserPosition = rightLaserPos;
		healthInterval = mojo.GetComponentInChildren<HealthBarInterval>();
		// Fetches the laser effect prefab once and hands it to the ObjectPool when the state is
		// built, before any attack spawns it at frame 118.
		ObjectPool.PoolObject( ObjectPool.GetObjectFromResource( "Prefabs/FX/Mojo_laser_effect" ), false );
	}

	public override void Enter( params object[] args ) {
		lasersFinished = 0;
		mojo.LockAllScreenRotation( true );
		mojo.StopHandReturnCountdownCoroutine();
		PuzzleModeController.AddNonIdleState( this );

		fireLeft = !mojo.LeftFist.Malfunctioned;
		fireRight = !mojo.RightFist.Malfunctioned;
		lasersToFire = 0;
		// Counts the working arms: 0, 1 or 2.
		lasersToFire = ( fireLeft ? 1 : 0 ) + ( fireRight ? 1 : 0 );
		effectSet = false;

		laserAnimationEndFrame = 304;
		// Clip names describe the disabled side, so when only the left fist works,
		// LaserShootDisabledRight plays.
		if ( !fireLeft && !fireRight ) {
			laserAnimationName = "LaserShootDisabled";
		} else if ( fireLeft && !fireRight ) {
			laserAnimationName = "LaserShootDisabledRight";
		} else if ( !fireLeft && fireRight ) {
			laserAnimationName = "LaserShootDisabledLeft";
		} else {
			laserAnimationName = "LaserShoot";
		}
		mojo.animationController.Play( laserAnimationName, true );
		// All timing from here on comes from this frame handler; ExitAttack unsubscribes it.
		mojo.animationController.animator.EnterFrame += LaserAnimationOnEnterFrame;

		GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_npc_mojo_batterycharging", GFAudioManager.SFX_GROUP );

		// Chance of playing the voice over ////
		float chance = Random.Range( 0f, 1f );
		// A value from Random.Range(0f, 1f) above 0.5 plays the voice line about half the time.
		if ( chance > 0.5f ) {
			mojo.PlayVoiceOverSfx( "Audio/Sound/sfx_vo_mojo_lasers" );
		}
		///////////////////////////////////////
	}

	void LaserAnimationOnEnterFrame( int currentFrame ) {
		// Frame 118 spawns the effects, 121 applies damage, 241 plays explosions, 300 exits early
		// on defeat, and laserAnimationEndFrame exits otherwise.
		if ( currentFrame == 118 ) {
			// enable lasers
			for ( int i = 0; i < 2; i++ ) {
				if ( ( i == 0 && fireLeft ) || ( i == 1 && fireRight ) ) {
					// The clip name contains Disabled whenever either fist is malfunctioned, so in
					// that case a working arm also plays the disabled firing sound.
					if ( laserAnimationName.Contains( "Disabled" ) ) {
						GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_npc_mojo_laserdisabled", GFAudioManager.SFX_GROUP, string.Empty, 1f );
					} else {
						GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_npc_mojo_laserfire", GFAudioManager.SFX_GROUP, string.Empty, 1f );
					}
					GameObject laserEffect = ObjectPool.GetObjectFromResource( "Prefabs/FX/Mojo_laser_effect" );
					// The effect is parented to that arm's muzzle transform with zeroed local
					// position and rotation, so it follows the arm.
					laserEffect.transform.parent = ( i == 0 ) ? leftLaserPosition : rightLaserPosition;
					laserEffect.transform.localPosition = Vector3.zero;
					laserEffect.transform.localRotation = Quaternion.Euler( 0, 0, 0 );
					// The effect's sprites are switched on at the end of the frame instead of
					// immediately.
					GameController.instance.StartCoroutine( DelayEnableLaserSprites( laserEffect.GetComponentsInChildren<tk2dBaseSprite>( true ) ) );
				}
			}
			// if both are malfunctioned/unavailable, play a sfx instead
			if ( !fireLeft && !fireRight ) {
				GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_npc_mojo_laserdisabled", GFAudioManager.SFX_GROUP, string.Empty, 1f );
			}
		} else if ( currentFrame == 121 ) {
			// deal damage
			float damageToReactTo = 0f;
			if ( !fireLeft ) {
				damageToReactTo += mojo.damageDealtByDisabledFist;
			}
			if ( !fireRight ) {
				damageToReactTo += mojo.damageDealtByDisabledFist;
			}
			ReactToDamage mojoReactor = mojo.GetComponent<ReactToDamage>();
			// Each malfunctioned fist hurts Mojo itself by damageDealtByDisabledFist, reported as
			// a thrown-fist hit from that fist's object.
			if ( !fireLeft && mojo.LeftFist != null ) {
                mojoReactor.React(new DamageInfo(mojo.damageDealtByDisabledFist, mojo.LeftFist.gameObject, DamageType.MojoFistThrown));
			}
			if ( !fireRight && mojo.RightFist != null ) {
				mojoReactor.React( new DamageInfo( mojo.damageDealtByDisabledFist, mojo.RightFist.gameObject, DamageType.MojoFistThrown) );
			}

			if ( fireLeft || fireRight ) {
				// No laser damage is dealt once Mojo's health intervals reach zero, for example
				// after the self-damage above.
				if ( healthInterval.CurrentHealthInterval > 0 ) {
					FireLasers();
				}
			}

		} else if ( currentFrame == 241 ) {
			// fist disabled explosions
			if ( healthInterval.CurrentHealthInterval > 0 ) {
				// Both sides explode regardless of malfunction state; the big hurt voice line
				// plays only when both fists are malfunctioned.
				for ( int i = 0; i < 2; i++ ) {
					GameController.instance.StartCoroutine( FistDisabledExplosions( i == 0 ) );
				}
				if ( mojo.LeftFist.Malfunctioned && mojo.RightFist.Malfunctioned ) {
					string hurtBigClip = mojo.hurtBigSfx[Random.Range( 0, mojo.hurtBigSfx.Length )];
					mojo.PlayVoiceOverSfx( "Audio/Sound/" + hurtBigClip );
				}
			}

		} else if ( currentFrame == 300 ) {
			// start waiting to exit if defeated
			if ( healthInterval.CurrentHealthInterval <= 0 ) {
				// Exiting here unsubscribes the handler, so a defeated Mojo never reaches the
				// end-frame branch.
				ExitAttack();
			}
		} else if ( currentFrame == laserAnimationEndFrame ) {
			ExitAttack();
		}
	}

	/// <summary>
	/// Waits until the end of the current frame, then activates every sprite passed in, including
	/// those that were inactive when collected.
	/// </summary>
	IEnumerator DelayEnableLaserSprites(tk2dBaseSprite[] sprites) {
        yield return new WaitForEndOfFrame();
		foreach ( tk2dBaseSprite sprite in sprites ) {
			sprite.gameObject.SetActive( true );
		}
	}

	void FireLasers() {
		for ( int i = 0; i < 2; i++ ) {
			if ( ( i == 0 && fireLeft ) || ( i == 1 && fireRight ) ) {
				// Starts one timer per firing arm; each calls FinishedLasers after laserDuration.
				TimerManager.StartTimer( laserDuration,  FinishedLasers );
				// find the targeted grid positions and dish out damage
				int startIndex = 0;
				int endIndex = 0;
				// The left arm in Portrait and the right arm in PortraitUpsideDown hit columns 0
				// and 1. The opposite pairs hit the last two columns, for example 5 and 6 on a
				// 7-column grid. Any other orientation leaves both indices at 0, so nothing is
				// hit.
				if ( ( i == 0 && fireLeft && ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait )
					|| ( i == 1 && fireRight && ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) ) {
					startIndex = 0;
					endIndex = 2;
				} else if ( ( i == 0 && fireLeft && ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown )
					|| ( i == 1 && fireRight && ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait ) ) {
					startIndex = GameGrid.instance.columns - 2;
					endIndex = GameGrid.instance.columns;
				}
				for ( int x = startIndex; x < endIndex; x++ ) {
					for ( int y = 0; y < GameGrid.instance.rows; y++ ) {
						Point point = new Point( x, y );
						GameGridObject gridObj = GameGrid.instance.GetObjectAtGridPosition( point );
						if ( gridObj != null ) {
							DamageInfo damageInfo = new DamageInfo( damage, mojo.gameObject, DamageType.Laser );
							// instant-kill norts
							if ( gridObj.GetComponent<EnemyActor>() != null ) {
								// Enemy actors take 9999999 instead of the usual 2.
								damageInfo.damage = 9999999f;
							} else if ( gridObj.GetComponent<Bomb>() != null ) {
								// A bomb is detonated and still receives the damage below.
								gridObj.GetComponent<Bomb>().Detonate();
							}
							ReactToDamage reactor = gridObj.GetComponent<ReactToDamage>();
							// ReactToDamage takes priority; Health.TakeDamage is used only when
							// the object has no reactor.
							if ( reactor != null ) {
								reactor.React( damageInfo );
							} else if ( gridObj.GetComponent<Health>() != null ) {
								gridObj.GetComponent<Health>().TakeDamage( damageInfo );
							}
						}
					}
				}
				// visual effects
				if ( !effectSet ) {
					// shake
					CameraShake.instance.SetPositionIntensity( 10f, 10f, 0f, 0.95f, Vector3.zero );
					// effectSet limits the shake and blur to the first firing arm of each attack.
					effectSet = true;
					// blur
					blurEffect = GameCamera.instance.GetComponent<RadialBlur>();
					if ( blurEffect != null ) {
						blurEffect.Strength = 0.3f;
						blurEffect.Sharpness = 0f;
						blurEffect.Darkness = 65f;
						Sequence laserFireSeq = DOTween.Sequence();
						// The blur strength flickers toward 0.1 every 0.001 s in yoyo loops.
						// Mathf.RoundToInt(1.213 / 0.001) gives 1213 loops to cover the laser
						// duration, and then the blur fades to 0 over 0.5 s.
						laserFireSeq.Append( DOTween.To( () =>  blurEffect.Strength,
								ary => blurEffect.Strength = ary,
								0.1f, 0.001f ).SetLoops( Mathf.RoundToInt( laserDuration / 0.001f ), LoopType.Yoyo ) ).SetEase( Ease.Linear );
						laserFireSeq.Append( DOTween.To( () => blurEffect.Strength,
							ary => blurEffect.Strength = ary,
							0f, 0.5f ).SetEase( Ease.InSine ) );
						// The blur is centered on Mojo's position in viewport coordinates.
						blurEffect.Center = GameCamera.instance.GetComponent<Camera>().WorldToViewportPoint(mojo.transform.position);
					}
				}
			}
		}
	}

	void FinishedLasers() {
		lasersFinished += 1;
	}

	/// <summary>
	/// While Mojo still has health, waits until the clip reaches laserAnimationEndFrame or is
	/// replaced. If health reached zero meanwhile, it then waits for the clip to stop playing.
	/// ExitAttack runs in every case.
	/// </summary>
	IEnumerator WaitToExitSequence() {
		if ( healthInterval.CurrentHealthInterval > 0 ) {
			while ( mojo.animationController.animator.currentFrame < laserAnimationEndFrame && ( mojo.animationController.currentClip.name == laserAnimationName ) ) {
				yield return null;
			}
			if ( healthInterval.CurrentHealthInterval <= 0 ) {
				while ( mojo.animationController.animator.isPlaying && mojo.animationController.currentClip.name == laserAnimationName ) {
					yield return null;
				}
			}
		}
		ExitAttack();
	}

	IEnumerator FistDisabledExplosions( bool isLeftHand ) {
		// In Portrait the y offset is +50, otherwise -50; x is +100 for the right hand and -100
		// for the left.
		int orientationMod = ( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait ) ? 1 : -1;
		Vector3 fistOffset = new Vector3( 100f, 50 * orientationMod );
		if ( isLeftHand ) {
			fistOffset.x = -100f;
		}
		// Four explosions, scaled to 0.7 and jittered by -50 to 49 units on each axis, go off at
		// 0, 0.2, 0.3 and 0.35 s.
		GameObject explosion = ObjectPool.GetObjectFromResource( "Prefabs/FX/ExplosionGeneric", mojo.transform.position + fistOffset + new Vector3( Random.Range( -50, 50), Random.Range(-50,50) ) );
		explosion.transform.localScale = new Vector3( 0.7f, 0.7f, 0.7f );
		GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_npc_mojo_hit", GFAudioManager.SFX_GROUP, string.Empty, 0.7f );
		yield return new WaitForSeconds( 0.2f );
		explosion = ObjectPool.GetObjectFromResource( "Prefabs/FX/ExplosionGeneric", mojo.transform.position + fistOffset + new Vector3( Random.Range( -50, 50 ), Random.Range( -50, 50 ) ) );
		explosion.transform.localScale = new Vector3( 0.7f, 0.7f, 0.7f );
		GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_npc_mojo_hit", GFAudioManager.SFX_GROUP, string.Empty, 0.7f );
		yield return new WaitForSeconds( 0.1f );
		explosion = ObjectPool.GetObjectFromResource( "Prefabs/FX/ExplosionGeneric", mojo.transform.position + fistOffset + new Vector3( Random.Range( -50, 50 ), Random.Range( -50, 50 ) ) );
		explosion.transform.localScale = new Vector3( 0.7f, 0.7f, 0.7f );
		GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_npc_mojo_hit", GFAudioManager.SFX_GROUP, string.Empty, 0.7f );
		yield return new WaitForSeconds( 0.05f );
		explosion = ObjectPool.GetObjectFromResource( "Prefabs/FX/ExplosionGeneric", mojo.transform.position + fistOffset + new Vector3( Random.Range( -50, 50 ), Random.Range( -50, 50 ) ) );
		explosion.transform.localScale = new Vector3( 0.7f, 0.7f, 0.7f );
		GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_npc_mojo_hit", GFAudioManager.SFX_GROUP, string.Empty, 0.7f );
	}

	void ExitAttack() {
		if ( LaserEffectEnded != null ) {
			// Listeners are notified before the state changes.
			LaserEffectEnded();
		}
		mojo.animationController.animator.EnterFrame -= LaserAnimationOnEnterFrame;
		mojo.LockAllScreenRotation( false );
		if ( mojo.LeftFist != null ) {
			// The malfunction flag is cleared on both fists before leaving the attack.
			mojo.LeftFist.SetMalfunctioned( false );
		}
		if ( mojo.RightFist != null ) {
			mojo.RightFist.SetMalfunctioned( false );
		}
		// A live Mojo queues the idle clip after the current one and goes to FistAttack; a
		// defeated Mojo plays idle directly and goes to IDLE.
		if ( healthInterval.CurrentHealthInterval > 0 ) {
			mojo.animationController.AddToQueue( mojo.GetMojoIdleAnimation() );
			ChangeState( "FistAttack" );
		} else {
			mojo.animationController.Play( mojo.GetMojoIdleAnimation() );
            ChangeState(PPGirlAIStateNames.IDLE );
        }
	}

	public override void Exit() {
		// Camera, cinema bars and in-game items are restored only while Mojo still has health
		// intervals.
		if ( healthInterval.CurrentHealthInterval > 0 ) {
			GameUI.instance.HideCinemaBars( mojo.laserAttackCamInfo.cinemaBarsOutroDuration );
			GameUI.instance.DisplayInGameItems( true );
			GameCamera.instance.targetZoomFactor = mojo.laserAttackCamInfo.originalZoomFactor;
			// originalZoomSpeed is written back to zoomFactorFactor.
			GameCamera.instance.zoomFactorFactor = mojo.laserAttackCamInfo.originalZoomSpeed;
			Vector3 newOffset = Vector3.zero;
			if ( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait ) {
				newOffset = mojo.portraitCameraOffset;
			} else if ( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
				newOffset = mojo.portraitUpsideDownCameraOffset;
			}
			var camera = GameCamera.instance;
			DOTween.To(() => {return camera.positionOffset;}, x => camera.positionOffset = x, newOffset, mojo.laserAttackCamInfo.cameraMoveOutroDuration).SetEase(Ease.InOutQuad);
		}
		PuzzleModeController.RemoveNonIdleState( this );
		// Dotted lines are re-enabled whether or not Mojo survived.
		PuzzleModeController.instance.allowDottedLines = true;
	}

	public override void Update() {

	}

	public override void LateUpdate() {

	}
}
