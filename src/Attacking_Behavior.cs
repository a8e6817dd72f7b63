/*
 * Runs a character's melee attack as one state of a behavior state machine. Entering plays an
 * attack clip, either one named by the caller or the current entry of the attackCombos list. Each
 * frame, UpdateBehavior compares the clip's current frame with that entry's attack, finish and
 * last frames: it spawns hit colliders at the attack frame, chains to the next combo entry when
 * input and a landed hit allow it, and ends in idle or an auto-charge. HitSuccess is gated by
 * checkHitSuccess, which is set when colliders are created; it advances comboNumber and starts hit
 * pause, camera shake and the slow-motion ramp that Update drives. LateUpdate turns taps or swipes
 * into the increaseCombo flag that UpdateBehavior consumes, and ExitBehavior restores shared state
 * and arms a timer that clears the combo.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

/// <summary>
/// Fields persist between entries into this behavior: comboNumber survives ExitBehavior until
/// ComboResetTimer or a wrap clears it, which is how a new entry can continue a combo.
/// </summary>
public class Attacking_Behavior : AIBehavior
{
	private PPGirl ppGirl;

	private Transform target;

	private string attackName;

	/// <summary>
	/// Set once the current clip reaches its attack frame, so colliders are created only once per
	/// clip; also required before chaining to the next entry.
	/// </summary>
	private bool attacked;
	private bool pushback;
	/// <summary>
	/// Either -1 or 1, the product of the orientation sign (-1 in LandscapeLeft) and the facing
	/// direction. For example, LandscapeLeft facing -1 gives 1; it multiplies the pushback's y.
	/// </summary>
	private int orientationAdjust;
	/// <summary>
	/// Index into attackCombos. HitSuccess increments it after a landed hit, and it wraps to 0 once
	/// it passes the last entry.
	/// </summary>
	private int comboNumber;
	/// <summary>
	/// Index whose clip was last started. Chaining in UpdateBehavior needs comboNumber to differ
	/// from it, which happens only after HitSuccess has advanced comboNumber.
	/// </summary>
	private int lastAttemptedCombo;
	/// <summary>
	/// Holds the index that just landed, recorded before HitSuccess increments comboNumber.
	/// </summary>
	private int lastSuccesfulComboLanded;

	// Stores weather or not the button to continue to the next combo has been pressed
	private bool increaseCombo;
	private bool resetCombo;
	/// <summary>
	/// Set when a tap hits an actor's CounterRange; in tap and non-selection modes, HitSuccess
	/// counts a hit as a combo success only when this is set.
	/// </summary>
	private bool inputGiven;
	/// <summary>
	/// Decided in EnterBehavior; Update ramps time down only while this is true.
	/// </summary>
	private bool allowSlowMo;

	private Vector3 pushbackAmount = Vector3.zero;
	/// <summary>
	/// Damage scale for an unselected character. For example, damage 10 becomes (int)9 = 9, and any
	/// result below 1 is raised to 1.
	/// </summary>
	private float nonSelectedModifier = 0.9f;
	/// <summary>
	/// Seconds, in scaled time, after ExitBehavior before ComboResetTimer sets comboNumber back to
	/// 0.
	/// </summary>
	private float comboResetTime = 1.0f;

	[HideInInspector]
	public List<AttackCombo> attackCombos = new List<AttackCombo>();

	[Tooltip("Multiplies the damage of all attacks")]
	public float globalDamageScale = 1;

	[Tooltip("Modify the speed of all attack animations")]
	public float globalAnimationTimeScale = 1;

	/// <summary>
	/// Shared with every HitCollider of the current attack and keyed by collider delay, so
	/// colliders that fire at the same delay sit in one list. It is cleared at each new attack.
	/// </summary>
	private Dictionary<float, List<HitCollider>> hitCollidersGroupedByDelay = new Dictionary<float, List<HitCollider>>();

	//This is the transform that held the touch press that 
	//initiated the combo, so that we know if the player tilts
	//away afterwards
	private Transform clickedTarget;

	// Stops the player from flickering back and forth between two directions. 
	// It is controled by the correct units in the attack animation. 
	private bool firstAttackInstantCrit;
	/// <summary>
	/// True only while the clip is below its start frame plus 6, and during entry; UpdateBehavior
	/// recomputes it each frame.
	/// </summary>
	public bool allowDirectionChange;
	private Camera mainCamera;
	private ActionSortObject actionSort;

	private bool girlHasGrumpySticker;

	/// <summary>
	/// Hit-pause state. HitSuccess stops both animators and sets a release time in unscaled time,
	/// so slow motion does not stretch the pause; UpdateBehavior restarts them.
	/// </summary>
	private bool actionPaused;
	private float actionPauseTimer;
	private AEControllerTk2d actionPauseTarget = null;

	/// <summary>
	/// Slow-motion ramp: Time.timeScale drops by 10 per unscaled second to 0.3 and holds for 0.25
	/// unscaled seconds. Starting from 1.0, the target is reached after about (1 - 0.3) / 10 = 0.07
	/// s.
	/// </summary>
	private float reductionRate = -10;
	private float targetTimeScale = 0.3f;
	private float slowdownDuration = 0.25f;

	/// <summary>
	/// The overlay fades to this minus 0.2, that is to 0.2, when the target time scale is reached.
	/// </summary>
	private float blackOverlayTargetAlpha = 0.4f;
	/// <summary>
	/// The camera zoom is raised to at least this value and never lowered by this code.
	/// </summary>
	private float targetZoomFactor = 1.0f;

	/// <summary>
	/// attackFrameReached is set by HitSuccess and starts the ramp; targetTimeScaleReached is set
	/// when the ramp clamps, and the hold timer runs from then on.
	/// </summary>
	private bool targetTimeScaleReached, attackFrameReached;
	private float slowDownTimer;

	/// <summary>
	/// Set once Update has taken part in slow motion, so ExitBehavior knows to restore the time
	/// scale.
	/// </summary>
	private bool enteredSlowMo;
	/// <summary>
	/// Armed by CreateCurrentAttackColliders and cleared by the first HitSuccess, so one set of
	/// colliders advances the combo at most once.
	/// </summary>
	private bool checkHitSuccess;

	/// <summary>
	/// Kept so a running nudge can be killed before a new one starts, and on exit.
	/// </summary>
	private Tween nudgeTween;

	// Work buffer for use with OverlapAreaNonAlloc
	private Collider2D[] nearbyHits = new Collider2D[15];
    /// <summary>
    /// Length of the forward circle cast in LookForNextAutoAttack.
    /// </summary>
    private float lineOfSightLength = 80.0f;

    /// <summary>
    /// Caches the actor as PPGirl, the camera tagged MainCamera, and the sorting component that
    /// UpdateBehavior disables while drawing over a target.
    /// </summary>
    protected override void Start()
	{
		base.Start();

		ppGirl = actor as PPGirl;
		mainCamera = GameObject.FindWithTag( "MainCamera" ).GetComponent<Camera>();
		actionSort = actor.GetComponent<ActionSortObject>();
	}

	// Entering behavior type attack
	protected override void EnterBehavior( params object[] parameters )
	{
		// Parameters are positional: 0 is the target Transform, 1 is an attack clip name, 2 is an
		// int, 3 says whether entry came from a combo interrupt, and 4 says whether the first hit
		// is an instant crit. Trailing entries may be omitted; a present entry of another type
		// makes its unboxing cast throw.
		girlHasGrumpySticker = ppGirl.HasPerk( PerkType.Grumpy );
		inputGiven = false;
		increaseCombo = false;

		allowDirectionChange = true;
		ppGirl.StopPhysicsMove();
		enterTime = Time.time;
		int currentCombo = 0;

		if ( parameters.Length > 0 )
		{
			target = parameters[ 0 ] as Transform;
		}

		// ExitBehavior clears target, so without parameter 0 it stays null and both the facing
		// step and the throw check are skipped.
		if ( target != null )
		{
			ppGirl.ppGirlController.previousTarget = target;

			// A selected character is only turned toward the target in non-selection mode.
			if ( !ppGirl.isSelected() || GameSettings.instance.nonSelectionGameMode )
			{
				ppGirl.FacePosition( target.position );
			}
		}
		//Check to see if we are diving into a dizzy enemy, and enter the throw behavior.
		if ( GameSettings.instance.dashingDizzyTargetsEntersThrow )
		{
			if ( target != null )
			{
				if ( ppGirl.isSelected() )
				{
					if ( target.GetComponent<Actor>().stateMachine.CurrentBehaviorType == AIBehaviorType.Dizzy )
					{
						object[] colliderObject = new object[ 1 ];
						colliderObject[ 0 ] = target;
						// The switch to ThrowAttack happens here, and the rest of this method
						// is skipped.
						parentStateMachine.SwitchToBehavior( AIBehaviorType.ThrowAttack, true, colliderObject );
						return;
					}
				}
			}
		}

		if ( parameters.Length > 1 )
		{
			attackName = parameters[ 1 ] as string;
		}
		else
		{
			attackName = null;
		}

		if ( parameters.Length > 2 )
		{
			currentCombo = ( int )parameters[ 2 ];
		}

		bool enteredByComboInterupt = false;
		if ( parameters.Length > 3 )
		{
			enteredByComboInterupt = ( bool )parameters[ 3 ];
		}

		// A normal entry restarts the combo at 0; only an interrupt entry continues from the
		// stored index.
		if ( !enteredByComboInterupt )
		{
			comboNumber = 0;
		}

		firstAttackInstantCrit = false;
		if ( parameters.Length > 4 )
		{
			firstAttackInstantCrit = ( bool )parameters[ 4 ] && GameSettings.instance.swipeDashCrit;
		}

		// For a selected character whose last started clip is this same index, an index above 2
		// restarts at 0. For example, comboNumber 3 with lastAttemptedCombo 3 becomes 0.
		if ( ppGirl.isSelected() )
		{
			if ( lastAttemptedCombo == comboNumber )
			{
				if ( comboNumber > 2 )
				{
					comboNumber = 0;
				}
			}
		}

		if ( ppGirl.animationController != null )
		{
			// See if we entered the attack state with the choice from the random selection (we do not combo).
			if ( attackName != null )
			{
				ppGirl.animationController.ClearQueue();
				ppGirl.animationController.GetClipByName( attackName ).timeScale = GetAnimTimeScaleForAttack( attackName ) * globalAnimationTimeScale;
				ppGirl.animationController.PlayFromFrame( attackName, GetStartFrameForAttack( attackName ), false );
			}
			else // Combo and Character has never attacks yet.
			{
				// Marks this index as started, so chaining waits until HitSuccess moves
				// comboNumber on.
				lastAttemptedCombo = comboNumber;
				ppGirl.animationController.ClearQueue();
				ppGirl.animationController.GetClipByName( CurrentComboAttackName() ).timeScale = GetAnimTimeScaleForAttack( CurrentComboAttackName() ) * globalAnimationTimeScale;
				ppGirl.animationController.PlayFromFrame( CurrentComboAttackName(), CurrentComboStartFrame(), true );

				PlayPPGirlYeaSound();
			}
		}

		// Slow motion is armed only for a selected character coming straight from Charge with the
		// setting on, and never on a combo-interrupt entry.
		if ( ppGirl.isSelected() && parentStateMachine.PreviousBehaviorType == AIBehaviorType.Charge && GameSettings.instance.slowMoAttackOnDash && !enteredByComboInterupt )
		{
			allowSlowMo = true;
			enteredSlowMo = false;
			targetTimeScaleReached = false;
			attackFrameReached = false;
		}
		else
		{
			allowSlowMo = false;
		}
	}

	protected override void UpdateBehavior()
	{
		// Once the hit pause is over allow the animations to resume
		if ( actionPaused && Time.unscaledTime > actionPauseTimer )
		{
			actionPaused = false;
			if ( actionPauseTarget != null )
			{
				// The target's animator is restarted whether or not HitSuccess stopped it.
				actionPauseTarget.animator.Play();
			}
			actor.animationController.animator.Play();
		}

		// Check attack frames and attack state change
		if ( ppGirl.animationController != null && CurrentAnimationIsAttack() )
		{
			// Frame thresholds come from the entry matching the playing clip's name, which
			// CurrentAnimationIsAttack has just confirmed is in the list, while colliders use
			// attackCombos[comboNumber].
			if ( !attacked && ppGirl.animationController.animator.currentFrame >= CurrentComboAttackFrame() )
			{
				attacked = true;

				if ( GameSettings.instance.allowAttackPosCorrection )
				{
					NudgeTowardSideOfTarget();
				}

				CreateCurrentAttackColliders();

				// the first frame that we get the attack frame is the frame to play the animation sound effect
				if ( ppGirl.isSelected() )
				{
					GFAudioManager.instance.PlayClipFromResources( CurrentComboAttackSound(), GFAudioManager.SFX_GROUP, string.Empty, 1.0f );
				}

				// Wraps an index pushed past the last entry before the next clip lookup.
				if ( comboNumber > attackCombos.Count - 1 )
				{
					comboNumber = 0;
				}
			}

			// Chains when the clip is past its finish frame, its colliders were spawned, input
			// arrived after the interrupt frame, and a hit advanced comboNumber. For example, a
			// hit on entry 0 sets comboNumber to 1 with lastAttemptedCombo 0, so entry 1 plays.
			// The return skips the sorting step for this frame.
			if ( ppGirl.animationController.animator.currentFrame >= CurrentComboFinishFrame() && attacked && increaseCombo && lastAttemptedCombo != comboNumber )
			{
				inputGiven = false;
				attacked = false;
				increaseCombo = false;
				lastAttemptedCombo = comboNumber;
				allowDirectionChange = false;

				ppGirl.animationController.GetClipByName( CurrentComboAttackName() ).timeScale = GetAnimTimeScaleForAttack( CurrentComboAttackName() ) * globalAnimationTimeScale;
				ppGirl.animationController.PlayFromFrame( CurrentComboAttackName(), CurrentComboStartFrame(), true );

				PlayPPGirlYeaSound();
				return;
			}
			// if we have reached the finish frame and the animation is done
			// reset the state to idle, the animation is the same as idle for selected and unselected
			else if ( ppGirl.animationController.animator.currentFrame >= ppGirl.animationController.animator.animationAsset.lastFrame )
			{
				if ( resetCombo )
				{
					resetCombo = false;
					comboNumber = 0;
					lastSuccesfulComboLanded = 0;
				}

				increaseCombo = false;
				attacked = false;
				inputGiven = false;
				if ( ppGirl.isSelected() )
				{
					if ( Joystick.instance.IsMoving() )
					{
						ppGirl.animationController.Play( "float_intro", true );
						ppGirl.animationController.AddToQueue( "float" );
					}
					else
					{
						ppGirl.animationController.Play( "idle_action", true );
					}
				}
				else
				{
					ppGirl.animationController.Play( "idle_action", true );
				}

				// With manual deploy required, the character looks for another target to charge;
				// otherwise it goes idle.
				if ( GameSettings.instance.requireManualDeployToAutoAttack )
				{
					LookForNextAutoAttack();
				}
				else
				{
					parentStateMachine.SwitchToBehavior( AIBehaviorType.Idle, true );
				}
			}

			// For example, with start frame 10, frames below 16 allow a direction change.
			if ( ppGirl.animationController.animator.currentFrame < ( CurrentComboStartFrame() + 6 ) )
			{
				allowDirectionChange = true;
			}
			else
			{
				allowDirectionChange = false;
			}
		}

		// Draws the character one sorting order above the target; ExitBehavior re-enables the
		// automatic sorting.
		if ( target != null )
		{
			Actor targetscript = target.GetComponent<Actor>();
			if ( targetscript != null )
			{
				if ( targetscript.animationController != null )
				{
					actionSort.enabled = false;
					actor.SetSortingOrder( target.GetComponent<Actor>().animationController.animator.sortingOrder + 1 );
				}
			}
		}
	}

	/// <summary>
	/// Each branch fires with a 15% chance (a roll of at least 0.85). The integer Random.Range
	/// excludes its maximum, so the clip suffix is 1 to 4, or 1 to 3 for Buttercup.
	/// </summary>
	private void PlayPPGirlYeaSound()
	{
		if ( ppGirl.characterName == CharacterName.Blossom && CurrentComboAttackName().Equals( "multipunch" ) && Random.Range( 0.0f, 1.0f ) >= 0.85f )
		{
			GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_vo_blossom_yeah" + Random.Range( 1, 5 ), GFAudioManager.SFX_GROUP, string.Empty, 1.0f);
		}
		if ( ppGirl.characterName == CharacterName.Bubbles && CurrentComboAttackName().Equals( "octi" ) && Random.Range( 0.0f, 1.0f ) >= 0.85f )
		{
			GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_vo_bubbles_yeah" + Random.Range( 1, 5 ), GFAudioManager.SFX_GROUP, string.Empty, 1.0f);
		}
		if ( ppGirl.characterName == CharacterName.Buttercup && CurrentComboAttackName().Equals( "kneekick" ) && Random.Range( 0.0f, 1.0f ) >= 0.85f )
		{
			GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_vo_buttercup_yeah" + Random.Range( 1, 4 ), GFAudioManager.SFX_GROUP, string.Empty, 1.0f);
		}
	}

	/// <summary>
	/// Unity calls this every frame whether or not the behavior is active, hence the isActive
	/// checks.
	/// </summary>
	private void Update()
	{
		if ( Pause.instance.isPaused ) { return; }

		if ( isActive && allowSlowMo )
		{
            enteredSlowMo = true;
            // Waits for a landed hit, then lowers Time.timeScale by the rate times unscaled delta.
            // When the next step would reach the target, it clamps there and starts the hold
            // timer.
            if ( !targetTimeScaleReached && attackFrameReached )
			{
                GameCamera.instance.targetZoomFactor = GameCamera.instance.targetZoomFactor < targetZoomFactor ? targetZoomFactor : GameCamera.instance.targetZoomFactor;
                GameCamera.instance.ignoreSeparationZoom = true;
                if ( Time.timeScale + reductionRate * Time.unscaledDeltaTime <= targetTimeScale )
				{
					Time.timeScale = targetTimeScale;
					targetTimeScaleReached = true;
					slowDownTimer = Time.unscaledTime + slowdownDuration;
					BlackOverlay.instance.Fade( blackOverlayTargetAlpha - 0.2f, slowdownDuration );
				}
				else
				{
					Time.timeScale += reductionRate * Time.unscaledDeltaTime;
				}
			}
			else if ( Time.unscaledTime > slowDownTimer )
			{
				ExitSlowMo();
			}
		}

		// Ends the attack as soon as the level is won or lost.
		if ( isActive && SpawnerManager.instance.LevelWonOrLost() )
		{
			if ( !ppGirl.isDead )
			{
				ppGirl.animationController.AddToQueue( "idle_action" );
			}

			parentStateMachine.SwitchToBehavior( AIBehaviorType.Idle, true );
		}
	}

	/// <summary>
	/// Restores normal time and camera zoom handling and fades the overlay out.
	/// </summary>
	private void ExitSlowMo()
	{
		Time.timeScale = 1.0f;
		GameCamera.instance.ignoreSeparationZoom = false;
		BlackOverlay.instance.Fade( 0.0f, 0.1f );
	}

	/// <summary>
	/// Input only matters in selection modes and only for the selected character with manual attack
	/// on. Swipe mode reacts to button down, while the tap modes react to button up on an enemy.
	/// </summary>
	private void LateUpdate()
	{
		if ( !GameSettings.instance.nonSelectionGameMode )
		{
			if ( !GameSettings.instance.tapOnEnemyToAttack && !GameSettings.instance.tapToDash_NoFloatMode && !GameSettings.instance.tapToFloat_SwipeToDashMode ) // Below is the SWIPE to attack route
			{
				// Look for the button to advance the attack
				if ( InputHelper.GetButtonDown( 0 ) || InputHelper.GetButtonDown( 1 ) )
				{
					if ( ppGirl.isSelected() && GameSettings.instance.manualAttackOn )
					{
						AttemptAdvancingCombo();
					}
				}
			}
			else // Tap to attack
			{
				// Look for the button to advance the attack
				if ( InputHelper.GetButtonUp( 0 ) || InputHelper.GetButtonUp( 1 ) )
				{
					if ( ppGirl.isSelected() && GameSettings.instance.manualAttackOn )
					{
						// Casts from the camera through the tap, as far as the tap's world point,
						// against the 3D "Ranges" layer; the first CounterRange with an Actor
						// parent sets clickedTarget and inputGiven.
						Ray ray = mainCamera.ScreenPointToRay( InputHelper.GetPosition( 0 ) );
						float maxDistance = Vector3.Distance( InputHelper.instance.ScreenToWorldPoint( InputHelper.GetPosition( 0 ) ), ray.origin );
						RaycastHit[] hits = Physics.RaycastAll( ray, maxDistance, LayerMask.GetMask( new string[] { "Ranges" } ) );
						Debug.DrawRay( ray.origin, ray.direction * maxDistance, Color.green, 1.0f );
						for ( int i = 0; i < hits.Length; i++ )
						{
							if ( hits[ i ].collider.tag.Equals( "CounterRange" ) )
							{
								clickedTarget = hits[ i ].collider.transform.parent;
								Actor actor = hits[ i ].collider.transform.parent.GetComponent<Actor>();
								if ( actor != null )
								{
									inputGiven = true;
									AttemptAdvancingCombo();
									break;
								}
							}
						}
					}
				}
			}
		}
	}

	protected override void LateUpdateBehavior()
	{

	}

	protected override void ExitBehavior()
	{
		// Stops a running nudge so it cannot move the character after leaving the state.
		nudgeTween.Kill(false);

		if ( enteredSlowMo ) { ExitSlowMo(); }

		target = null;
		attacked = false;
		increaseCombo = false;
		inputGiven = false;
		checkHitSuccess = false;
		allowDirectionChange = true;
		actionSort.enabled = true;

		// combo reset
		StopCoroutine( "ComboResetTimer" );
		if ( ppGirl.isSelected() )
		{
			StartCoroutine( "ComboResetTimer" );
		}
	}

	/// <summary>
	/// WaitForSeconds counts scaled time; ExitBehavior restores time scale to 1 before starting
	/// this.
	/// </summary>
	private IEnumerator ComboResetTimer()
	{
		yield return new WaitForSeconds( comboResetTime );

		comboNumber = 0;
	}

	// Try to advance the attack combo.
	private void AttemptAdvancingCombo()
	{
		// We've passed the interupt frame, activate advancment of the combo
		if ( ppGirl.animationController.animator.currentFrame >= attackCombos[ comboNumber ].interuptFrame )
		{
			increaseCombo = true;
		}
	}

	// Apply slight forward / backward pushback on the first and second hits
	public void ColliderEnter( float pushback, string attackName = null )
	{
		if ( pushback != 0 )
		{
			if ( !GameSettings.instance.allowAttackPosCorrection || "kneekick".Equals( attackName ) )
			{
				if ( !ppGirl.ppGirlController.facingStageCollider )
				{
					ppGirl.transform.DOMove( ppGirl.transform.position + new Vector3( 0f, pushback, 0.0f ), 200.0f ).SetSpeedBased().SetEase( Ease.InSine );
				}
			}
		}
	}

	/// <summary>
	/// Acts once per collider set. It records the hit target, starts slow motion, cancels the reset
	/// timer and advances comboNumber, then applies pushback, shake, hit pause and a particle when
	/// the hit counts as a combo success.
	/// </summary>
	public void HitSuccess( Transform targetHit )
	{
		if ( checkHitSuccess )
		{
			// In non-selection mode, previousTarget is replaced only while it differs from the
			// tapped target.
			if ( GameSettings.instance.nonSelectionGameMode )
			{
				if ( ppGirl.ppGirlController.previousTarget != clickedTarget )
				{
					ppGirl.ppGirlController.previousTarget = targetHit.parent;
				}
			}
			else
			{
				ppGirl.ppGirlController.previousTarget = targetHit.parent;
			}

			attackFrameReached = true;
			checkHitSuccess = false;
			StopCoroutine( "ComboResetTimer" );
			lastSuccesfulComboLanded = comboNumber;
			comboNumber++;
			bool successfulCombo = false;

			// A hit counts as a combo success with a tap input in non-selection or tap-on-enemy
			// mode, or whenever a selected character is in a selection mode.
			if ( GameSettings.instance.nonSelectionGameMode == true && inputGiven == true )
				successfulCombo = true;
			else if ( GameSettings.instance.tapOnEnemyToAttack && inputGiven )
				successfulCombo = true;
			else if ( !GameSettings.instance.nonSelectionGameMode && ppGirl.isSelected() )
				successfulCombo = true;

			if ( successfulCombo )
			{
				Actor htActor = targetHit.GetComponentInParent<Actor>();
				if ( htActor != null )
				{
					if ( !htActor.isDead )
					{
						if ( htActor is EnemyActor && ( htActor as EnemyActor ).enemyType != EnemyType.White && ( htActor as EnemyActor ).canBePushedBack )
						{
							// comboNumber - 1 is the entry that just hit, since comboNumber was
							// incremented above; the sign comes from orientationAdjust set when
							// the colliders were created.
							pushbackAmount = new Vector3( 0f, attackCombos[ comboNumber - 1 ].pushbackAmount, 0f );
							pushbackAmount.y = pushbackAmount.y * orientationAdjust;
							if ( !GameSettings.instance.allowAttackPosCorrection && !GameSettings.instance.swipeTestingMode )
							{
								if ( !ppGirl.ppGirlController.facingStageCollider )
								{
									ppGirl.transform.DOMove( ppGirl.transform.position + pushbackAmount, 200.0f ).SetSpeedBased().SetEase( Ease.InSine );
								}
							}
						}

						if ( htActor is EnemyActor && ( htActor as EnemyActor ).enemyType != EnemyType.White || !( htActor is EnemyActor ) )
						{
							AttackCombo currentCombo = attackCombos[ Mathf.Max( comboNumber - 1, 0 ) ];
							Vector3 offset = currentCombo.cameraShakeOffset;
							if ( currentCombo.flipYCamOffsetWithFacing )
							{
								// In LandscapeLeft the facing sign is inverted. For example,
								// facing 1 turns an offset y of 3 into -3.
								offset.y *= ( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ) ? -actor.FacingDirection : actor.FacingDirection;
							}

							CameraShake.instance.SetPositionIntensity( currentCombo.cameraShakeIntensity, currentCombo.cameraShakeDecay, offset );

							// Hit pause: both animators stop, the target's only if it is not an
							// enemy or allows it, until the entry's actionPauseTime elapses in
							// unscaled time.
							if ( !htActor.health.isInvincible )
							{
								actionPauseTarget = targetHit.parent.GetComponentInChildren<AEControllerTk2d>();
								if ( actionPauseTarget != null )
								{
									if ( !( htActor is EnemyActor ) || ( htActor as EnemyActor ).allowHitPause )
									{
										actionPauseTarget.animator.Stop();
									}
								}

								actor.animationController.animator.Stop();
								actionPaused = true;
								actionPauseTimer = Time.unscaledTime + currentCombo.actionPauseTime;

								// Spawn hit particle
								Vector3 particlePos = actor.transform.position + targetHit.position;
								// x is the midpoint of actor and target x plus 14, y is the
								// target's y, and z is the midpoint z. For example, x values 100
								// and 200 give 164.
								particlePos = new Vector3( ( particlePos.x / 2 + 14 ), targetHit.position.y, particlePos.z / 2 ); //offset to avoid collision between girl particle and hitpoint particle

								GameObject hitParticle = ObjectPool.GetObjectFromResource( "Prefabs/FX/EN_itemCollected_particle_action", particlePos, true );
								hitParticle.GetComponent<TransformLink>().linkTo = GameController.instance.cameraHolder.transform;
							}
						}
					}
				}

				// For example, with 4 entries, a hit on index 3 makes comboNumber 4, which wraps
				// to 0.
				if ( comboNumber > attackCombos.Count - 1 )
				{
					comboNumber = 0;
				}
			}
			else
			{
				// If the player tilts away from the target before the last damage frame then reset the combo
				if ( comboNumber > 1 )
				{
					comboNumber = 0;
				}
			}
		}
	}

	/// <summary>
	/// Spawns one HitCollider per collider of the current entry, parented to the character and
	/// mirrored in x by facing, and arms checkHitSuccess for the callback.
	/// </summary>
	private void CreateCurrentAttackColliders()
	{
		checkHitSuccess = true;
		int facingDir = ppGirl.FacingDirection;
		orientationAdjust = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? -1 : 1;
		orientationAdjust = orientationAdjust * facingDir;
		pushbackAmount = new Vector3( 0f, CurrentComboAttackPushbackAmount(), 0 );
		pushbackAmount.y = pushbackAmount.y * orientationAdjust;

		hitCollidersGroupedByDelay.Clear();
		int iter = 0;
		foreach ( AttackCollider attackCollider in attackCombos[ comboNumber ].attackColliders )
		{
			GameObject go = ( GameObject )Instantiate( Resources.Load( "Prefabs/HitCollider" ) );

			HitCollider hitCollider = go.GetComponent<HitCollider>();
			hitCollider.radius = attackCollider.radius;
			hitCollider.delay = attackCollider.delay;
			hitCollider.duration = attackCollider.duration;
			// Unselected damage: for example, 5 becomes max(1, (int)4.5) = 4, then scaled; 1
			// becomes max(1, 0) = 1.
			hitCollider.damage = ppGirl.isSelected() ? attackCombos[ comboNumber ].damageAmount * globalDamageScale : Mathf.Max( 1, ( int )( attackCombos[ comboNumber ].damageAmount * nonSelectedModifier ) ) * globalDamageScale;
			float critChanceBuff = ppGirl.GetCritStickerUpgrade();
			float instantCrit = firstAttackInstantCrit ? 1 : 0;
			// Crit chance stays 0 unless there is a crit sticker buff or an instant crit.
			// Otherwise it is base plus buff plus 1 for an instant crit; for example, 0.1 + 0.05
			// gives 0.15.
			hitCollider.critChance = critChanceBuff == 0 && !firstAttackInstantCrit ? 0 : attackCombos[ comboNumber ].critChance + critChanceBuff + instantCrit;
			hitCollider.critDamageMultiplier = attackCombos[ comboNumber ].critDamageMultiplier;
			hitCollider.attackName = attackCombos[ comboNumber ].name;
			hitCollider.hitter = ppGirl.gameObject;
			hitCollider.notifyBehavior = this;
			hitCollider.pushbackAmount = ppGirl.isSelected() ? new Vector2( 0, pushbackAmount.y ) : new Vector2( 0, 0 );
			hitCollider.shakePositionDuration = attackCombos[ comboNumber ].shakePositionDuration;
			hitCollider.shakePositionStrength = attackCombos[ comboNumber ].shakePositionStrength;
			hitCollider.shakePositionVibrato = attackCombos[ comboNumber ].shakePositionVibrato;
			hitCollider.hitCollidersGroupedByDelay = hitCollidersGroupedByDelay;

			go.name = "HitCollider " + iter + " -- Attack: " + attackCombos[ comboNumber ].name;
			go.transform.parent = ppGirl.gameObject.transform;
			go.transform.localPosition = new Vector3( attackCollider.position.x * facingDir, attackCollider.position.y, attackCollider.position.z );
			go.SetActive( true );

			// This dictionary links hit colliders by delay and there after sends out colliders radius for pushback
			if ( hitCollidersGroupedByDelay.ContainsKey( hitCollider.delay ) )
			{
				hitCollidersGroupedByDelay[ hitCollider.delay ].Add( hitCollider );
			}
			else if ( !hitCollidersGroupedByDelay.ContainsKey( hitCollider.delay ) )
			{
				hitCollidersGroupedByDelay.Add( hitCollider.delay, new List<HitCollider> () );
				hitCollidersGroupedByDelay[ hitCollider.delay ].Add( hitCollider );
			}

			iter++;
		}

		// An instant crit applies only to the first attack after entry.
		firstAttackInstantCrit = false;
	}

	// Position correct PPToon to exactly beside target
	private void NudgeTowardSideOfTarget()
	{
		// Require that we have a target and that target is already our previous target, clickedTarget is the target stored when you tapped in non selection mode
		if ( ppGirl.ppGirlController.previousTarget != null && ppGirl.ppGirlController.previousTarget == clickedTarget )
		{
			// Position to nudge
			Vector3 nudge = ppGirl.ppGirlController.previousTarget.position;

			// Else nudge the player below/above the target with a fixed offset depending on the targets direction (above/below/)
			if ( nudge.y < ppGirl.transform.position.y )
			{
				nudge.y = nudge.y + 45.0f;
				Vector3 nudgestable = mainCamera.WorldToViewportPoint( nudge );

				// Bugfix for nudging off screen
				if ( nudgestable.x < 0 || nudgestable.x > 1 )
				{
					nudge.y = ppGirl.ppGirlController.previousTarget.position.y - 55.0f;
				}
			}
			else if ( nudge.y > ppGirl.transform.position.y )
			{
				nudge.y = nudge.y - 45.0f;
				Vector3 nudgestable = mainCamera.WorldToViewportPoint( nudge );

				// Bugfix for nudging off screen
				if ( nudgestable.x < 0 || nudgestable.x > 1 )
				{
					nudge.y = ppGirl.ppGirlController.previousTarget.position.y + 55.0f;
				}
			}

			nudgeTween.Kill( false );
			// Moves there linearly over 0.2 s, then faces the target.
			nudgeTween = actor.transform.DOMove( nudge, 0.2f ).SetEase( Ease.Linear ).OnComplete( NudgeFinish );
		}
	}

	private void NudgeFinish()
	{
		actor.FacePosition( ppGirl.ppGirlController.previousTarget.position );
	}

	/// <summary>
	/// aggro range the charge to the nearest enemy within range.
	/// </summary>
	private void LookForNextAutoAttack()
	{
		if ( target != null )
		{
			Actor targetActor = target.GetComponent<Actor>();
			if ( targetActor != null )
			{
				if ( !targetActor.isDead )
				{
					if ( targetActor.gameObject.activeInHierarchy )
					{
						foreach ( Transform child in targetActor.transform )
						{
							if ( child.tag.Equals( "TargetRange" ) && child.gameObject.activeInHierarchy )
							{
								{
									ppGirl.stateMachine.DisableAllBehavior();
									object[] contactObject = new object[ 3 ];
									contactObject[ 0 ] = targetActor.transform;
									contactObject[ 1 ] = string.Empty;
									contactObject[ 2 ] = true;
									ppGirl.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
									ppGirl.stateMachine.SwitchToBehavior( AIBehaviorType.Charge, true, contactObject );
									return;
								}
							}
						}
					}
				}
			}
		}

		// initial raycast to check for something in line of sight (only check frontwards, not backwards)
		float direction = ( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ) ? ( ppGirl.FacingDirection == -1 ? 1 : -1 ) : ( ppGirl.FacingDirection == 1 ? 1 : -1 );
		RaycastHit2D[] hits = new RaycastHit2D[ 15 ];
		// Radius 15 and length lineOfSightLength on the Ranges layer; at most 15 hits are stored.
		Physics2D.CircleCastNonAlloc( transform.position, 15, new Vector2( 0, direction ), hits, lineOfSightLength, 1 << LayerMask.NameToLayer( "Ranges" ) );

		if ( hits.Length > 0 )
		{
			for ( int i = 0; i < hits.Length; i++ )
			{
				if ( hits[ i ].collider != null && hits[ i ].collider.tag.Equals( "TargetRange" ) && hits[ i ].collider.transform.parent.tag.Equals( "Enemy" ) )
				{
					EnemyActor enemy = hits[ i ].collider.gameObject.GetComponentInParent<EnemyActor>();
					if ( !enemy.isDead && enemy.stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn && enemy.enemyType != EnemyType.White && GameController.IsValidTargetingPosition( hits[ i ].collider.gameObject.transform.position ) )
					{
						{
							ppGirl.stateMachine.DisableAllBehavior();
							object[] contactObject = new object[ 3 ];
							contactObject[ 0 ] = hits[ i ].collider.transform.parent;
							contactObject[ 1 ] = string.Empty;
							contactObject[ 2 ] = true;
							ppGirl.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
							ppGirl.stateMachine.SwitchToBehavior( AIBehaviorType.Charge, true, contactObject );

							return;
						}
					}
				}
			}
		}

		Physics2D.OverlapAreaNonAlloc( ppGirl.aggroRange.bounds.min, ppGirl.aggroRange.bounds.max, nearbyHits, LayerMask.GetMask( new string[] { "Ranges" } ) );

		// Just check all the ranges for enemies / valid attackable objects
		for ( int i = 0; i < nearbyHits.Length; i++ )
		{
			if ( nearbyHits[ i ] != null && nearbyHits[ i ].gameObject.tag == "TargetRange" && nearbyHits[ i ].transform.parent.gameObject.layer == LayerMask.NameToLayer( "Enemy" ) )
			{
				EnemyActor enemy = ( EnemyActor )nearbyHits[ i ].gameObject.transform.parent.gameObject.GetComponent<Actor>();
				if ( !enemy.isDead && enemy.stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn && enemy.enemyType != EnemyType.White && GameController.IsValidTargetingPosition( nearbyHits[ i ].gameObject.transform.position ) )
				{
					ppGirl.stateMachine.DisableAllBehavior();
					object[] contactObject = new object[ 3 ];
					contactObject[ 0 ] = nearbyHits[ i ].transform.parent;
					contactObject[ 1 ] = string.Empty;
					contactObject[ 2 ] = true;
					ppGirl.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
					ppGirl.stateMachine.SwitchToBehavior( AIBehaviorType.Charge, true, contactObject );
					return;
				}
			}
			else if ( nearbyHits[ i ] != null && nearbyHits[ i ].gameObject.tag == "TargetRange" && nearbyHits[ i ].transform.parent.gameObject.layer == LayerMask.NameToLayer( "Attackable" ) && nearbyHits[ i ].transform.parent.GetComponent<Health>().IsAlive && GameController.IsValidTargetingPosition( nearbyHits[ i ].gameObject.transform.position ) )
			{
				ppGirl.stateMachine.DisableAllBehavior();
				object[] contactObject = new object[ 3 ];
				contactObject[ 0 ] = nearbyHits[ i ].transform.parent;
				contactObject[ 1 ] = string.Empty;
				contactObject[ 2 ] = true;
				ppGirl.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
				ppGirl.stateMachine.SwitchToBehavior( AIBehaviorType.Charge, true, contactObject );
				return;
			}
		}

		// Clears the buffer, since the next non-alloc query writes only as many entries as it
		// finds.
		for ( int i = 0; i < nearbyHits.Length; i++ )
		{
			nearbyHits[ i ] = null;
		}

		parentStateMachine.SwitchToBehavior( AIBehaviorType.Idle, true );
	}

	public Transform AttackTarget
	{
		get { return target; }
	}

	public int GetCurrentComboNumber()
	{
		return comboNumber;
	}

	/// <summary>
	/// An unselected Bubbles uses fixed clip names for the first two steps; otherwise the name
	/// comes from the entry at comboNumber.
	/// </summary>
	string CurrentComboAttackName()
	{
		if ( !ppGirl.isSelected() && ppGirl.characterName == CharacterName.Bubbles )
		{
			if ( comboNumber == 0 )
				return "punch1";
			else if ( comboNumber == 1 )
				return "punch2_action";
		}

		return attackCombos[ comboNumber ].name;
	}

	int CurrentComboStartFrame()
	{
		// An unselected Bubbles takes these start frames from entries 4 and 3, matching the fixed
		// clips above.
		if ( !ppGirl.isSelected() && ppGirl.characterName == CharacterName.Bubbles )
		{
			if ( comboNumber == 0 )
			{
				return attackCombos[ 4 ].startFrame;
			}
			else if ( comboNumber == 1 )
			{
				return attackCombos[ 3 ].startFrame;
			}
		}

		return attackCombos[ comboNumber ].startFrame;
	}

	/// <summary>
	/// Returns 0 when no entry has that name.
	/// </summary>
	int GetStartFrameForAttack( string atkName )
	{
		foreach ( AttackCombo attack in attackCombos )
		{
			if ( attack.name == atkName )
			{
				return attack.startFrame;
			}
		}
		return 0;
	}

	/// <summary>
	/// Logs an error and returns null when no entry has that name.
	/// </summary>
	private AttackCombo GetAttackComboData( string atkName )
	{
		foreach ( AttackCombo attack in attackCombos )
		{
			if ( attack.name.Equals( atkName ) )
			{
				return attack;
			}
		}
		Debug.LogError( "Did not find attack animation named " + atkName );
		return null;
	}

	private bool CurrentAnimationIsAttack()
	{
		foreach ( AttackCombo attack in attackCombos )
		{
			if ( attack.name.Equals( ppGirl.animationController.currentClip.name ) )
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// For example, a scale of 1.25 becomes 2.0 with the grumpy perk; an unknown name gives 1.0
	/// without the perk factor.
	/// </summary>
	private float GetAnimTimeScaleForAttack( string atkName )
	{
		foreach ( AttackCombo attack in attackCombos )
		{
			if ( attack.name == atkName )
			{
				return attack.animationTimeScale * ( girlHasGrumpySticker ? 1.6f : 1.0f );
			}
		}
		return 1.0f;
	}

	/// <summary>
	/// These lookups use the playing clip's name rather than comboNumber, so they also serve named
	/// attacks.
	/// </summary>
	string CurrentComboAttackSound()
	{
		return GetAttackComboData( ppGirl.animationController.currentClip.name ).soundPath;
	}

	int CurrentComboAttackFrame()
	{
		return GetAttackComboData( ppGirl.animationController.currentClip.name ).attackFrame;
	}

	int CurrentComboInteruptFrame()
	{
		return GetAttackComboData( ppGirl.animationController.currentClip.name ).interuptFrame;
	}

	int CurrentComboFinishFrame()
	{
		return GetAttackComboData( ppGirl.animationController.currentClip.name ).finishFrame;
	}

	float CurrentComboDamageAmount()
	{
		return GetAttackComboData( ppGirl.animationController.currentClip.name ).damageAmount;
	}

	bool CurrentComboIsAreaAttack()
	{
		return GetAttackComboData( ppGirl.animationController.currentClip.name ).areaAttack;
	}

	/// <summary>
	/// Only a positive amount counts as pushback here.
	/// </summary>
	bool CurrentComboAttackHasPushBack()
	{
		return GetAttackComboData( ppGirl.animationController.currentClip.name ).pushbackAmount > 0;
	}

	float CurrentComboAttackPushbackAmount()
	{
		return GetAttackComboData( ppGirl.animationController.currentClip.name ).pushbackAmount;
	}
}
