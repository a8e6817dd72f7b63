/*
 * Holds a grabbed girl inside the fist and squeezes her until a timer runs out, her health would
 * drop to zero or enough taps break her free. EnterBehavior locks the girl into her Trapped state,
 * starts the panic and help-bubble visuals and schedules the squeeze ticks. UpdateBehavior
 * advances both timers, pins the girl to the fist, nudges the fist away from the body or the other
 * fist, and counts taps. When no other girl can be selected, a tap-to-escape sequence runs, and a
 * static list of grabbing fists lets that sequence pass to another fist when this one lets go.
 * ExitBehavior undoes every change made to the girl and the visuals.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class FistChokeAttackBehavior : AIBehavior
{
	public float duration;
	/// <summary>
	/// Not read in this code; squeezes are paced by squeezeInterval and everyOtherTick instead.
	/// </summary>
	public int numSqueezesToDamage = 6;
	public float damage;
	public bool damagePPGOnGrab = true;
	public AEControllerTk2d panicPPGObj;
	public GameObject helpBubble;
	public Vector3 helpBubbleRightPosition;
	public Vector3 helpBubbleLeftPosition;
	public Vector3 helpBubbleRightRotation;
	public Vector3 helpBubbleLeftRotation;
	
	private PPGirl targetActor;
	/// <summary>
	/// Seconds between damage ticks, in addition to the 0.25 s wait each tick adds before
	/// restarting the timer.
	/// </summary>
	private float squeezeInterval = .93f;
	/// <summary>
	/// Where the girl is held relative to the fist, set once per grab to 10 units above or below.
	/// </summary>
	private Vector3 trappedPositionOffset;
	private MojoFist fistActor;
	private FlashOnHit panicPPGFlash;

	private Timer durationTimer;
	private Timer damageTimer;
	/// <summary>
	/// Shared by every fist instance: the fists currently holding a girl, so the tap sequence can
	/// be handed from one to another.
	/// </summary>
	private static List<FistChokeAttackBehavior> fistsGrabbingPPGs = new List<FistChokeAttackBehavior>();
	/// <summary>
	/// Set once the left-hand spacing check against the right fist has run for this grab.
	/// </summary>
	private bool checkedFistDistance = false;
	/// <summary>
	/// True while the fist may still need to be pushed away from the body; the spacing check waits
	/// until it is false.
	/// </summary>
	private bool checkingFistDistToMojo = false;
	public float correctionSpeed = 350f;
	private bool onlyOneGirlAlive = false;
	private int tapCounter;
	private string[] catchSfx = { "sfx_vo_mojo_fistcatch1", "sfx_vo_mojo_fistcatch2", "sfx_vo_mojo_fistcatch3", "sfx_vo_mojo_fistcatch4" };
	private Tweener shakeTween;
	private Vector3 fistAnimatorOriginalLocalPos;
	/// <summary>
	/// Taps needed to break free; a fist taking over the sequence starts with half of this, 10 taps
	/// already counted.
	/// </summary>
	int numOfTapsEscape = 20;

	/// <summary>
	/// Cycles through 0 to 4, and damage is dealt only on ticks where it is 0, so one tick in five
	/// hurts the girl.
	/// </summary>
	int everyOtherTick;
	
	// for touch turnaround
	private Vector3 tapRotation = new Vector3(0f, 0f, -15f);
	private GameObject tapEffect;
	private IEnumerator tapCoroutine;

	protected override void Start()
	{
		base.Start();

		fistActor = (MojoFist)actor;
		panicPPGFlash = panicPPGObj.GetComponent<FlashOnHit>();

		// Hidden until a grab starts; ActivatePanicPPG shows it and ExitBehavior hides it again.
		helpBubble.SetActive(false);

		// So now we swap-out the original bubble with the localized sprites
		if ( Language.CurrentLanguage() != LanguageCode.EN ) {
			GameObject bubbleReplacement = ObjectPool.GetObjectFromResource(
				"Prefabs/FX/HelpEffectInternational",
				Vector3.zero, true);

			bubbleReplacement.GetComponent<LocalizedAnimator>().UpdateSpriteCollection();
			bubbleReplacement.transform.parent = helpBubble.transform.parent;
			bubbleReplacement.transform.localPosition = helpBubble.transform.localPosition;
			bubbleReplacement.transform.localEulerAngles = helpBubble.transform.localEulerAngles;
			bubbleReplacement.transform.localScale = helpBubble.transform.localScale;
			bubbleReplacement.SetActive(false);

			// Ok, so this is now our go-to bubble
			Destroy(helpBubble);
			helpBubble = bubbleReplacement;
		}
	}
	
	protected override void EnterBehavior(params object[] parameters)
	{
		// The first parameter must be a Transform carrying a PPGirl; the girl is then locked so
		// nothing else can change her state while she is held.
		targetActor = ((Transform)parameters[0]).GetComponent<PPGirl>();
		targetActor.stateMachine.DisableAllBehavior();
		targetActor.stateMachine.SwitchToBehavior(AIBehaviorType.Trapped);
		targetActor.stateMachine.SetAbleToChangeState(false);
		// The girl's own sprite is hidden because the panic animation on panicPPGObj draws her
		// while she is held.
		targetActor.animationController.gameObject.SetActive(false);

		checkedFistDistance = false;
		checkingFistDistToMojo = true;
		onlyOneGirlAlive = false;
		
		targetActor.GetComponent<PPGirlSelector>().CanBeSelected = false;
		
		// if there's another girl to grab, allow that girl to be selectable
		bool selectedAnotherGirl = PPGirlSelector.SelectRandomGirl(true);
		if (!fistsGrabbingPPGs.Contains(this))
			fistsGrabbingPPGs.Add(this);
		
		if (!selectedAnotherGirl)
			StartOnlyGirlLeftSequence();
		
		trappedPositionOffset = Vector3.zero;
		// A fist below the girl holds her 10 units above its own position, otherwise 10 units
		// below.
		if (actor.transform.position.y < targetActor.transform.position.y)
		{
			trappedPositionOffset.y = 10;
		}
		else
		{
			trappedPositionOffset.y = -10;
		}

		// A duration of zero or less means the choke never times out and only ends through damage
		// or an exit.
		if (duration > 0)
		{
			if (durationTimer == null)
				durationTimer = new Timer(duration, EndChoke);
			else
				durationTimer.RestartTimer(duration, EndChoke);
		}

		// Skipped while another Mojo voice line is still playing, so lines never overlap.
		if (!GFAudioManager.instance.IsPlaying("MojoVO"))
		{
			string voiceClip = catchSfx[Random.Range(0, catchSfx.Length)];
			fistActor.mojo.PlayVoiceOverSfx("Audio/Sound/" + voiceClip);
		}
		
		StartCoroutine(ActivatePanicPPG());

		// Starting at 1, the grab call moves it to 2, then timer ticks take it to 3, 4 and 0, so
		// the first damage lands on the fourth timer tick.
		everyOtherTick = 1;
		if (damagePPGOnGrab)
		{
			DealDamageToTarget(false);
		}
		// The short delay lets the grab intro start before squeeze ticks begin.
		StartCoroutine(DelayBeforeDamageTimer(.2f));
	}

	/// <summary>
	/// Also called on another fist by DealDamageToTarget with a head start of taps. The fist
	/// animator's current local position is saved so tap shakes can be undone.
	/// </summary>
	public void StartOnlyGirlLeftSequence(int startingTapAmt = 0)
	{
		onlyOneGirlAlive = true;
		tapCounter = startingTapAmt;
		fistAnimatorOriginalLocalPos = fistActor.animationController.transform.localPosition;
		tapCoroutine = TapSequence();
		StartCoroutine(tapCoroutine);
	}

	private IEnumerator ActivatePanicPPG()
	{
		panicPPGObj.gameObject.SetActive(true);

		helpBubble.SetActive(true);
		if (actor.animationController.isFlipped)
		{
			helpBubble.transform.localPosition = helpBubbleLeftPosition;
			helpBubble.transform.localRotation = Quaternion.Euler(helpBubbleLeftRotation);
		}
		else
		{
			helpBubble.transform.localPosition = helpBubbleRightPosition;
			helpBubble.transform.localRotation = Quaternion.Euler(helpBubbleRightRotation);
		}
		
		// Waits a frame after enabling the panic object and bubble before playing its animations.
		yield return new WaitForEndOfFrame();
		
		string characterName = targetActor.characterName.ToString();
		
		// Clip names are built from the girl's character name and, for the fist, from its hand.
		panicPPGObj.Play("SqueezeIntro" + characterName);
		panicPPGObj.AddToQueue("SqueezeLoop" + characterName);
		
		string hand = fistActor.IsLeftHand ? "Left" : "Right";
		actor.animationController.Play("GrabIntro" + hand);
		actor.animationController.AddToQueue("GrabLoop" + hand);
	}
	
	private IEnumerator DelayBeforeDamageTimer(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		// The timer is created on first use and reused on later grabs.
		if (damageTimer == null)
			damageTimer = new Timer(squeezeInterval, () => DealDamageToTarget());
		else
			damageTimer.RestartTimer(squeezeInterval, () => DealDamageToTarget());
	}

	/// <summary>
	/// Runs once from EnterBehavior without rescheduling, then on every timer tick, where each tick
	/// queues the next one through DelayBeforeDamageTimer.
	/// </summary>
	private void DealDamageToTarget(bool restartTimer = true)
	{
		if (everyOtherTick==0) {
			// Damage that would take health to zero or below ends the choke instead of continuing
			// to squeeze.
			if (targetActor.health.CurrentHealth - damage <= 0)
			{
				if (onlyOneGirlAlive)
				{
					// stop tracking this fist and hand the tap sequence to another fist still grabbing
					if (fistsGrabbingPPGs.Contains(this))
						fistsGrabbingPPGs.Remove(this);
				
					// The first remaining fist takes over the tap sequence with half the required
					// taps already counted.
					if (fistsGrabbingPPGs.Count > 0)
						fistsGrabbingPPGs[0].StartOnlyGirlLeftSequence(numOfTapsEscape/2);
				}

				EndChoke();
			}
		
			ReactToDamage targetReactToDamage = targetActor.GetComponent<ReactToDamage>();
			if (targetReactToDamage != null)
				targetReactToDamage.React(new DamageInfo(damage, actor.gameObject, DamageType.None));
		}

		// The panic sprite flashes on every tick, including ticks that deal no damage.
		panicPPGFlash.StartFlash(1, .1f, .1f);

		everyOtherTick++;
		if (everyOtherTick>=5) everyOtherTick=0;

		if (restartTimer)
			StartCoroutine(DelayBeforeDamageTimer(.25f));
	}
	
	/// <summary>
	/// Returns the fist to Idle; the switch leads to ExitBehavior, which releases the girl.
	/// </summary>
	private void EndChoke()
	{
		targetActor.stateMachine.SetAbleToChangeState(true);
		actor.animationController.Play("IdleAction" + fistActor.HandName);
		parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle);
	}
	
	protected override void UpdateBehavior()
	{
		if (durationTimer != null)
			durationTimer.UpdateTimer(Time.deltaTime);
		
		if (damageTimer != null)
			damageTimer.UpdateTimer(Time.deltaTime);
		
		// The girl is moved with the fist every frame, using the offset chosen when she was
		// grabbed.
		targetActor.transform.position = actor.transform.position + trappedPositionOffset;

		// Runs only for fists that have a PhysicsMove component; otherwise the spacing check
		// further down never starts.
		if (checkingFistDistToMojo && actor.GetComponent<PhysicsMove>() != null)
		{
			// Closer than 175 units to the body pushes the fist 175 down; the check stops once
			// that move completes, or at once if the fist is already far enough.
			if (Vector3.Distance(fistActor.transform.position, fistActor.mojo.transform.position) < 175)
			{
				// Called when the corrective move finishes, ending this check so the spacing check
				// can run.
				System.Action<bool> endDistCheck = (hitStageCollider) =>
				{
					checkingFistDistToMojo = false;
					actor.StopPhysicsMove();
				};
				
				Vector3 chokeAttackMoveTarget = fistActor.transform.position + new Vector3(0, -175, 0);
				fistActor.StartMoveTo(chokeAttackMoveTarget, correctionSpeed, endDistCheck, false, true, false, true);
			}
			else
			{
				checkingFistDistToMojo = false;
			}
		}

		// This fixes the occasional issue where one hand targets a girl who's facing this hand and the other after
		if (fistActor.IsLeftHand && !checkedFistDistance && !checkingFistDistToMojo)
		{
			
			AIBehaviorType leftState = fistActor.mojo.LeftFist.stateMachine.CurrentBehaviorType;
			AIBehaviorType rightState = fistActor.mojo.RightFist.stateMachine.CurrentBehaviorType;
			
			if (leftState == AIBehaviorType.Attack || leftState == AIBehaviorType.Idle)
			{
				if (rightState == AIBehaviorType.Attack || rightState == AIBehaviorType.Idle)
				{
					float distTarget = 175;
					if (Vector3.Distance(fistActor.mojo.LeftFist.transform.position, fistActor.mojo.RightFist.transform.position) < distTarget)
					{
						Debug.Log("Move left hand because it is too close to right hand");
					
						// Tries offsets of 175 around the right fist at 270, 225, 180, 135, 90, 45
						// and 0 degrees and takes the first in grid bounds and at least 175 from
						// the body; if none passes, the 0 degree point is used.
						float dir = 270;
						Vector3 rightFistMoveTargetPos = fistActor.transform.position;
						for (; dir > -45; dir -= 45)
						{
							Vector3 dirOffset = new Vector3(distTarget * Mathf.Cos(dir * Mathf.Deg2Rad), distTarget * Mathf.Sin(dir*Mathf.Deg2Rad), 0);
							rightFistMoveTargetPos = fistActor.mojo.RightFist.transform.position + dirOffset;
							if (GameGrid.instance.IsGridPositionInBounds(GameGrid.instance.grid.WorldToGridPosition(rightFistMoveTargetPos)) && Vector3.Distance(rightFistMoveTargetPos, fistActor.mojo.transform.position) >= 175)
								break;
						}
						// The left fist, not the right one, moves to the chosen point.
						fistActor.StartMoveTo(rightFistMoveTargetPos, correctionSpeed, null, false, true, false, false, true);
					}

					checkedFistDistance = true;
				}
			}
		}

		if (onlyOneGirlAlive)
		{
			if (InputHelper.GetButtonDown(0))
			{
				// Any shake still running is stopped and the animator is put back at its saved
				// position, so repeated taps do not add up an offset.
				shakeTween.Kill();
				
				fistActor.animationController.transform.localPosition = fistAnimatorOriginalLocalPos;
				shakeTween = fistActor.animationController.transform.DOShakePosition(.1f, 10f);

				tapCounter++;
				// At the limit the girl plays a counterattack from a set frame, and the fist takes
				// its damageBeforeMalfunction as tap damage.
				if (tapCounter >= numOfTapsEscape)
				{
					switch (targetActor.characterName)
					{
						case CharacterName.Blossom:
							targetActor.animationController.PlayFromFrame("uppercut", 21);
							break;
						case CharacterName.Bubbles:
							targetActor.animationController.PlayFromFrame("punch3", 14);
							break;
						case CharacterName.Buttercup:
							targetActor.animationController.PlayFromFrame("punchup", 10);
							break;
					}
					targetActor.animationController.AddToQueue("idle_action");
					
					fistActor.GetComponent<ReactToDamage>().React(new DamageInfo(fistActor.damageBeforeMalfunction, targetActor.gameObject, DamageType.TapDamage));
				}
			}
		}
	}

	/// <summary>
	/// Places a screen-space tap prompt next to the fist and swaps it between two points every 0.33
	/// s until it is stopped in ExitBehavior.
	/// </summary>
	private IEnumerator TapSequence()
	{
		if ( Language.CurrentLanguage() == LanguageCode.EN ) {
			tapEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/TapEffect", Vector3.zero, true);
		} else {
			tapEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/TapEffectInternational", Vector3.zero, true);
			tapEffect.GetComponent<LocalizedAnimator>().UpdateSpriteCollection();
		}
			
		
		AEControllerTk2d tapAnimator = tapEffect.GetComponent<AEControllerTk2d>();
		tapAnimator.Play("On");

		// In LandscapeLeft the x offsets and the tilt are mirrored.
		int orientationAdjust = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? -1 : 1;
		Vector3 leftOffset = new Vector3(34 * orientationAdjust, 34);
		Vector3 rightOffset = new Vector3(34 * orientationAdjust, -34);
		
		// Both points are worked out once, from the fist's position at the start, and converted
		// from the game camera into the UI camera.
		Vector3 finalWorldPosLeft = GameCamera.instance.cameraUnity.WorldToOtherCameraWorldPoint(GameUI.instance.cameraUnity, fistActor.transform.position + leftOffset);
		Vector3 finalWorldPosRight = GameCamera.instance.cameraUnity.WorldToOtherCameraWorldPoint(GameUI.instance.cameraUnity, fistActor.transform.position + rightOffset);		

		finalWorldPosLeft.z = 0;
		finalWorldPosRight.z = 0;

		tapEffect.transform.position = finalWorldPosLeft;

		float timer = 0;
		while (true)
		{
			timer += Time.deltaTime;
			if (timer > .33f)
			{
				timer = 0;
				tapAnimator.PlayFromFrame("On", 11, true);
				// The current position decides the side, so each switch tilts the prompt 15
				// degrees one way or the other.
				if (tapEffect.transform.position == finalWorldPosLeft)
				{
					tapEffect.transform.localRotation = Quaternion.Euler(tapRotation * orientationAdjust);
					tapEffect.transform.position = finalWorldPosRight;
				}
				else
				{
					tapEffect.transform.localRotation = Quaternion.Euler(-tapRotation * orientationAdjust);
					tapEffect.transform.position = finalWorldPosLeft;
				}
			}

			yield return null;
		}
	}
	
	protected override void ExitBehavior()
	{
		// Stops the squeeze delay, panic intro and tap coroutines, so no tick can run after the
		// girl is released.
		StopAllCoroutines();
		if (fistsGrabbingPPGs.Contains(this))
			fistsGrabbingPPGs.Remove(this);
		
		if (tapCoroutine != null)
		{
			Destroy(tapEffect);
			StopCoroutine(tapCoroutine);
		}

		// Undoes any tap shake on the fist animator.
		fistActor.animationController.transform.localPosition = fistAnimatorOriginalLocalPos;

		helpBubble.SetActive(false);
		panicPPGObj.gameObject.SetActive(false);
		
		// Undoes the locks set in EnterBehavior and returns the girl to Idle.
		targetActor.animationController.gameObject.SetActive(true);
		
		targetActor.GetComponent<PPGirlSelector>().CanBeSelected = true;
		targetActor.stateMachine.SetAbleToChangeState(true);
		targetActor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle);
	}
	
	protected override void LateUpdateBehavior()
	{
	}
}
