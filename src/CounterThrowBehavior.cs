/*
 * Runs the counter-throw slow-motion sequence for a PPGirl. EnterBehavior gets the countered
 * target, stuns it, dims the other enemies, makes the girl invincible, zooms and darkens the
 * screen, and subscribes to swipes. Update then ramps Time.timeScale down to targetTimeScale and
 * holds it for slowdownDuration unscaled seconds; if nothing happens in that time, it ends the
 * counter. A swipe throws the target along the camera-corrected swipe direction, restores normal
 * time and plays a finishing animation whose completion calls EndCounterThrow. ExitBehavior undoes
 * every change made on entry. The static flags are shared by all instances.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class CounterThrowBehavior : AIBehavior
{
	/// <summary>
	/// How long the game stays slowed down once the target time scale is reached.
	/// </summary>
	public float slowdownDuration = 2.0f;
	public float blackOverlayTargetAlpha = 0.4f;

	public float targetZoomFactor = 1.2f;
	public float throwDistance = 200f;
    public static bool allowSwipeCounter = true;
    public static bool allowSmashCounter = true;

	/// <summary>
	/// Change in time scale per unscaled second while ramping down. From 1.0 it reaches 0.1 after
	/// about (1.0 - 0.1) / 2 = 0.45 s, whatever the frame rate.
	/// </summary>
	private float reductionRate = -2.0f;
	private float targetTimeScale = 0.1f;

	IEnumerator moveToCoroutine = null;
	IEnumerator throwCoroutine = null;

	private PPGirl ppGirl;
	private Transform target;
	private Actor targetActor;
	public bool targetThrown {get; protected set;}
	
	private bool attackStarted = false;

	private string originalSortingOrder;
	private string originalTargetSortingOrder;

	private GameObject counterFX;

	private float timeInCounter;
	private bool inCounter;

    /// <summary>
    /// Static, so once set the first-counter hint is not shown again by any instance.
    /// </summary>
    public static bool counterUIShown;

    private GameObject profHandParent;

    private bool targetTimeScaleReached;
    private float slowDownTimer;
    /// <summary>
    /// Static pause gate checked by Update alongside Pause.instance.isPaused.
    /// </summary>
    public static bool paused;

	#region AIBehavior Overrides

	protected override void Start ()
	{
		base.Start ();
		ppGirl = actor as PPGirl;
	}

	/// <summary>
	/// parameters[0] must be a Transform whose object has an Actor. An optional parameters[1] is a
	/// GameObject with FadeSprites, which is faded out when the counter ends.
	/// </summary>
	protected override void EnterBehavior (params object[] parameters)
	{
		timeInCounter = 0f;
		inCounter = true;

		SpeedLines.instance.ActivateSpeedLines (true);
		PPGirlSelector.SetSelectorLocked (true);
		ppGirl.health.isInvincible = true; //take no damage

		target = parameters [0] as Transform;
		targetActor = target.GetComponent<Actor> ();

		EnemyActor targetEnemy = targetActor as EnemyActor;
		if (targetEnemy != null)
		{
			targetEnemy.BeingCountered = true;
		}

		if (parameters.Length > 1)
		{
			counterFX = (GameObject)parameters [1];
		}

		// The sorting layer names are saved so ExitBehavior can put both actors back after moving
		// them to "Effects".
		originalSortingOrder = actor.animationController.animator.sortingLayerName;
		originalTargetSortingOrder = targetActor.animationController.animator.sortingLayerName;
		
		actor.animationController.animator.sortingLayerName = "Effects";
		targetActor.animationController.animator.sortingLayerName = "Effects";

		// Enemies not being countered are greyed out, unless iced, and lose their tap,
		// counter-collider and overlay objects. The countered enemy is forced back to white.
		foreach (GameObject enemyObject in SpawnerManager.instance.enemies)
		{
			EnemyActor enemyActor = enemyObject.GetComponent<EnemyActor> ();

			if (enemyActor != null && !enemyActor.BeingCountered)
			{
				if (!enemyActor.HasStatusEffect (StatusEffectType.IceBreath)) //this is unfortunate
				{
					enemyActor.animationController.animator.SetColor (Color.grey);
				}

				if (enemyActor.tapObject != null)
				{
					enemyActor.tapObject.SetActive (false);
				}

				if (enemyActor.counterColliderObject != null)
				{
					enemyActor.counterColliderObject.SetActive(false);
				}

				if (enemyActor.overlayObject != null)
				{
					enemyActor.overlayObject.SetActive(false);
				}
			}
			else if (enemyActor != null && enemyActor.BeingCountered == true && !enemyActor.HasStatusEffect (StatusEffectType.IceBreath))
			{
				enemyActor.animationController.animator.SetColor(Color.white);
			}
		}

		// A MojoFist target, or a dead one, is left in its current behaviour. Any other target is
		// switched to Dizzy and plays Panic.
		if (!(targetActor is MojoFist) && !targetActor.isDead)
		{
			targetActor.stateMachine.DisableAllBehavior();
			targetActor.stateMachine.SwitchToBehavior (AIBehaviorType.Dizzy, true);
			targetActor.animationController.Play("Panic", true);
		}

		if (ppGirl.characterName == CharacterName.Blossom)
		{
            ppGirl.animationController.Play("uppercut_anticipation");
		}
		else if (ppGirl.characterName == CharacterName.Bubbles)
		{
			ppGirl.animationController.Play("smashdown_anticipation", true);
			ppGirl.animationController.AddToQueue("smashdown_loop");
		}
		else if(ppGirl.characterName == CharacterName.Buttercup)
		{
			ppGirl.animationController.Play("smashdown_anticipation", true);
		}

		targetThrown = false;

		ppGirl.SetJoyStickEnabled(false);

		targetTimeScaleReached = false;

		// Camera zoom is only raised when three or fewer action-camera objects exist. The larger
		// of the current and this behaviour's zoom factor wins, so an existing bigger zoom is
		// kept.
		if (GameCamera.instance.actionCameraObjs.Count <= 3)
		{
			GameCamera.instance.targetZoomFactor = GameCamera.instance.targetZoomFactor < targetZoomFactor ? targetZoomFactor : GameCamera.instance.targetZoomFactor;
			GameCamera.instance.ignoreSeparationZoom = true;
		}

		// For the first three Mojo Fist counters, the professor hand swipe hint is placed over the
		// fist.
		if (targetActor is MojoFist && MojoFist.timesMojoFistThrown < 3)
		{
			MojoProfHandSwipe();
		}

		BlackOverlay.instance.Fade (blackOverlayTargetAlpha, 1.0f, Ease.Linear);

		SwipeManager.instance.SwipeOccurred += HandleSwipeOccurred;

		// The first counter after the counter tutorial sets a saved flag so this hint appears only
		// once.
		if (SaveUtility.GetInt("GAME_TUTORIAL_COUNTER_COMPLETE") == 1 && SaveUtility.GetInt("GAME_FIRST_COUNTER_COMPLETE") == 0)
        {
            if (Tutorial.instance.currentStep == TutorialStep.NONE || Tutorial.instance.currentStep >= TutorialStep.DiveDown)
            {
                SaveUtility.SetInt("GAME_FIRST_COUNTER_COMPLETE", 1, true);
                GameUI.instance.counterTapOrSwipe.SetActive(true);
            }

		}

        if (!counterUIShown)
        {
            if (Tutorial.instance.currentStep == TutorialStep.NONE || Tutorial.instance.currentStep > TutorialStep.DiveDown)
            {
                counterUIShown = true;

                // Stages 01_10 and 03_10 get the swipe-only hint; all other stages get the
                // tap-or-swipe hint.
                if (SpawnerManager.stageID == Stage.ID_01_10 || SpawnerManager.stageID == Stage.ID_03_10)
                {
                    GameUI.instance.counterSwipe.SetActive(true);
                }
                else
                {
                    GameUI.instance.counterTapOrSwipe.SetActive(true);
                }
            }
        }

        GameUI.instance.progressBarHideGroup.SetActive(false);
	}

	private void HandleSwipeOccurred (SwipeResult swipeResult)
	{
        // The swipe is ignored while counters are disabled or the game is paused. The subscription
        // stays, so a later swipe can still count.
        if (!allowSwipeCounter || Pause.instance.isPaused)
        {
            return;
        }

		if (targetActor is MojoFist)
		{
			ResetProfHand();
		}

        // If any girl has a super combo attack running, the swipe is ignored and the counter
        // continues.
        foreach(PPGirl girl in GameController.instance.ppGirls)
        {
            if (girl.IsSuperComboAttackActive())
            {
                return;
            }
        }

        StartCoroutine(CreateExclamationEffect(swipeResult));
        PlayPPGirlYeaSound();

        GameUI.instance.counterSwipe.SetActive(false);
        GameUI.instance.counterTapOrSwipe.SetActive(false);

		// Clearing inCounter stops Update from re-showing the hint UI after the swipe.
		inCounter = false;

		SwipeManager.instance.SwipeOccurred -= HandleSwipeOccurred;

		// Setting this flag here stops Update from slowing time any further after the swipe, and
		// time is restored to normal right away. The timeout restarts from the swipe, so it does
		// not cut off the attack animation that ends the throw.
		slowDownTimer = Time.unscaledTime + slowdownDuration;
		targetTimeScaleReached = true;
		Time.timeScale = 1.0f;
		SpeedLines.instance.DeactivateSpeedLines (true);
		GameCamera.instance.ignoreSeparationZoom = false;
		BlackOverlay.instance.Fade (0.0f, 0.1f, Ease.Linear);

		if (counterFX != null)
		{
			counterFX.GetComponent<FadeSprites>().StartFadeOut();
		}

		targetThrown = true;

		if (ppGirl.characterName == CharacterName.Blossom)
		{
			ppGirl.animationController.PlayFromFrame ("uppercut", 21, true);
		}
		else if (ppGirl.characterName == CharacterName.Bubbles)
		{
			ppGirl.animationController.Play("bigkick", true);
		}
		else if (ppGirl.characterName == CharacterName.Buttercup)
		{
			ppGirl.animationController.Play("smashdown", true);
		}

		// The completion handler unsubscribes itself and ends the counter, so the girl returns to
		// idle after the finishing animation.
		ppGirl.animationController.animator.AnimationComplete += HandleUppercutComplete;

		// The swipe vector is rotated by the camera's roll so a screen-space swipe maps to the
		// matching world direction when the camera is rotated.
		Vector3 throwDirection = Quaternion.Euler (0, 0, Camera.main.transform.localRotation.eulerAngles.z) * swipeResult.direction;

		// The target is handed to its Thrown behaviour with the world direction and throwDistance
		// as parameters.
		targetActor.stateMachine.SwitchToBehavior (AIBehaviorType.Thrown, true, throwDirection, throwDistance);

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_throwfromcounterattack",
			GFAudioManager.SFX_GROUP, "", 1f);
	}

    private void PlayPPGirlYeaSound()
    {
        // Each voice line has a 30% chance: a roll at or above 0.7. Random.Range with ints
        // excludes its upper bound, so Blossom and Bubbles pick variants 1 to 4 and Buttercup
        // picks 1 to 3.
        if (ppGirl.characterName == CharacterName.Blossom && Random.Range(0f, 1f) >= 0.7f)
        {
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_blossom_yeah" + Random.Range(1, 5),
				GFAudioManager.SFX_GROUP, "", 1f);
		}
		if (ppGirl.characterName == CharacterName.Bubbles && Random.Range(0f, 1f) >= 0.7f)
        {
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_bubbles_yeah" + Random.Range(1, 5),
				GFAudioManager.SFX_GROUP, "", 1f);
		}
		if (ppGirl.characterName == CharacterName.Buttercup && Random.Range(0f, 1f) >= 0.7f)
        {
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_buttercup_yeah" + Random.Range(1, 4),
				GFAudioManager.SFX_GROUP, "", 1f);
		}
    }

    /// <summary>
    /// Places the exclamation backing and word beside the target, on the side opposite the swipe.
    /// </summary>
    private IEnumerator CreateExclamationEffect(SwipeResult swipeInfo)
    {
		GameObject exclamationBacking = ObjectPool.GetObjectFromResource ("Prefabs/FX/ExclamationBacking");
		GameObject exclamationWord = null;
        if (Language.CurrentLanguage() == LanguageCode.EN)
        {
			exclamationWord = ObjectPool.GetObjectFromResource ("Prefabs/FX/ExclamationWord");
		}
		else
        {
			exclamationWord = ObjectPool.GetObjectFromResource ("Prefabs/FX/ExclamationWordIntl");
			exclamationWord.GetComponent<LocalizedAnimator>().UpdateSpriteCollection();
		}

		// The offsets flip with the swipe's x sign. A right swipe (x > 0) gives Sign(-x) = -1, so
		// the backing sits at (-4.8, 15.5) and the word at (-16.5, 29.5) from the target. Unity's
		// Mathf.Sign(0) is 1, so a purely vertical swipe places them on the right.
		Vector3 backingOffset = new Vector3 (4.8f * Mathf.Sign (-swipeInfo.direction.x), 15.5f, 0);
		Vector3 wordOffset = new Vector3 (16.5f * Mathf.Sign (-swipeInfo.direction.x), 29.5f, 0);

		// Each object is parented to the target only to set a local offset, then unparented so it
		// keeps that world position and does not follow the thrown target.
		exclamationBacking.transform.parent = target;
		exclamationBacking.transform.localPosition = backingOffset;
		exclamationBacking.transform.localRotation = Quaternion.Euler (0, 0, 0);
		Vector3 scale = exclamationBacking.transform.localScale;
		scale.x *= Mathf.Sign (swipeInfo.direction.x);
		exclamationBacking.transform.localScale = scale;
		exclamationBacking.transform.parent = null;

		exclamationWord.transform.parent = target;
		exclamationWord.transform.localPosition = wordOffset;
		exclamationWord.transform.localRotation = (Mathf.Sign (swipeInfo.direction.x) == -1) ? Quaternion.Euler (0, 0, -105) : Quaternion.Euler (0, 0, 0);
		exclamationWord.transform.parent = null;

		// One frame is awaited before the sorting order and clip are set on the pooled animators.
		yield return new WaitForEndOfFrame ();

		// The backing draws one order behind the target.
		exclamationBacking.GetComponent<AEControllerTk2d> ().animator.SetSortingOrder (targetActor.animationController.animator.sortingOrder - 1);

		AEControllerTk2d wordAnimator = exclamationWord.GetComponent<AEControllerTk2d> ();
		// A random clip is chosen from the word animator's clip list, whose first-to-last range is
		// covered because the int upper bound is exclusive.
		string clipName = wordAnimator.clips [Random.Range (0, wordAnimator.clips.Count)].name;

		wordAnimator.PlayFromFrame (clipName, 0, true);
	}

	private void HandleUppercutComplete (AEAnimator obj)
	{
		ppGirl.animationController.animator.AnimationComplete -= HandleUppercutComplete;
		EndCounterThrow (false);
	}

	/// <summary>
	/// Restores the counter UI and sends the girl to Idle. With addIdleToQueue true, the idle
	/// animation waits for the current clip instead of cutting it.
	/// </summary>
	public void EndCounterThrow(bool addIdleToQueue = false)
	{
		GameUI.instance.progressBarHideGroup.SetActive(true);

        GameUI.instance.counterSwipe.SetActive(false);
        GameUI.instance.counterTapOrSwipe.SetActive(false);

        inCounter = false;

		if (addIdleToQueue)
		{
			ppGirl.animationController.AddToQueue ("idle_action");
		}
		else
		{
			ppGirl.animationController.Play ("idle_action");
		}

		ppGirl.stateMachine.SwitchToBehavior (AIBehaviorType.Idle, true);
	}

	/// <summary>
	/// The professor hand is flipped vertically by a scale of y = -1 and detached from its camera
	/// anchor so it can be placed freely.
	/// </summary>
	private void MojoProfHandSwipe()
	{
		ProfessorHand profHand = GameUI.instance.profHand;
		profHand.SwipeLeftSetup ();
		//flip prof hand instead of rotating everything
		Vector3 scale = profHand.transform.localScale;
		scale.y = -1f;
		profHand.transform.localScale = scale;
		profHand.trailRendererTrans.localScale = scale;

		profHand.GetComponent<tk2dCameraAnchor> ().enabled = false;

		//convert mojo fists gameobject world position to NGUI world position
		Vector3 fistPos = target.position + new Vector3 (0, 0, -100);
		Vector3 fistPosNGUIScreenPos = GameCamera.instance.cameraUnity.WorldToScreenPoint (fistPos);
		Vector3 fistPosNGUIWorldPos = GameUI.instance.cameraUnity.ScreenToWorldPoint (fistPosNGUIScreenPos);
		fistPosNGUIWorldPos.z = 0f;

		profHandParent = new GameObject ("ProfHandParent");
		profHandParent.transform.parent = GameUI.instance.transform;
		profHandParent.transform.position = fistPosNGUIWorldPos;
		profHand.transform.parent = profHandParent.transform;

		profHand.transform.localPosition = new Vector3 (32.9f, -7.8f);
		// The fist-to-mech direction (x, y) is turned 90 degrees to (-y, x), then 180 degrees is
		// added. If the mech is straight to the right, (1, 0) becomes (0, 1), atan2 gives 90, and
		// the parent is rotated to 270.
		Vector2 direction = (MojoMechActor.Instance.animationController.transform.position - fistPos).normalized;
		float temp = direction.y;
		direction.y = direction.x;
		direction.x = -temp;
		float angle = Mathf.Atan2 (direction.y, direction.x) * Mathf.Rad2Deg + 180;

		profHandParent.transform.localRotation = Quaternion.Euler(0, 0, angle);

		GameUI.instance.profHand.PlaySwipeIntro ();
	}

	/// <summary>
	/// Undoes MojoProfHandSwipe: reparents the hand to the UI root, re-enables its anchor, resets
	/// rotation and scale, hides it and destroys the temporary parent.
	/// </summary>
	private void ResetProfHand()
	{
		ProfessorHand profHand = GameUI.instance.profHand;

		profHand.transform.parent = GameUI.instance.transform;
		profHand.GetComponent<tk2dCameraAnchor> ().enabled = true;
		profHand.transform.localRotation = Quaternion.Euler(Vector3.zero);
		profHand.transform.localScale = Vector3.one;
		profHand.trailRendererTrans.localScale = Vector3.one;
		profHand.gameObject.SetActive(false);

		Destroy (profHandParent);
	}

	/// <summary>
	/// A target that dies mid-counter ends the counter at once.
	/// </summary>
	protected override void UpdateBehavior ()
	{
		if (targetActor.isDead)
		{
			EndCounterThrow (false);
		}
	}

	/// <summary>
	/// Reverses EnterBehavior whichever way the counter ended. Removing both handlers is harmless
	/// when they are no longer subscribed, since removing an absent delegate from a C# event does
	/// nothing.
	/// </summary>
	protected override void ExitBehavior ()
	{
		GameUI.instance.progressBarHideGroup.SetActive(true);

        GameUI.instance.counterSwipe.SetActive(false);
        GameUI.instance.counterTapOrSwipe.SetActive(false);

		inCounter = false;

		ppGirl.SetJoyStickEnabled (true);
		PPGirlSelector.SetSelectorLocked (false);
		ppGirl.health.isInvincible = false; //no longer takes damage

		if (targetActor is MojoFist)
		{
			ResetProfHand();
		}

		actor.animationController.animator.sortingLayerName = originalSortingOrder;
		targetActor.animationController.animator.sortingLayerName = originalTargetSortingOrder;
		
		if (targetActor is EnemyActor)
		{
			((EnemyActor)targetActor).BeingCountered = false;
		}

		foreach (GameObject enemyObject in SpawnerManager.instance.enemies)
		{
			EnemyActor enemyActor = enemyObject.GetComponent<EnemyActor> ();
			if (enemyActor != null)
			{
				if (!enemyActor.HasStatusEffect (StatusEffectType.IceBreath)) //this is unfortunate
				{
					enemyActor.animationController.animator.SetColor (Color.white);
				}

				// Each enemy that has a latch-on, melee or projectile attack behaviour rechecks
				// its counter objects, which were hidden on entry.
				if (enemyActor.stateMachine.GetBehavior<LatchOnAttackBehavior> () != null)
				{
					enemyActor.stateMachine.GetBehavior<LatchOnAttackBehavior> ().CheckCounterObjects ();
				}
				if (enemyActor.stateMachine.GetBehavior<MeleeAttackBehavior> () != null)
				{
					enemyActor.stateMachine.GetBehavior<MeleeAttackBehavior>().CheckCounterObjects();
				}
				if (enemyActor.stateMachine.GetBehavior<ProjectileAttackBehavior> () != null)
				{
					enemyActor.stateMachine.GetBehavior<ProjectileAttackBehavior>().CheckCounterObjects();
				}
			}
		}

		SwipeManager.instance.SwipeOccurred -= HandleSwipeOccurred;
		ppGirl.animationController.animator.AnimationComplete -= HandleUppercutComplete;

		targetTimeScaleReached = false;
		Time.timeScale = 1.0f;
		SpeedLines.instance.DeactivateSpeedLines (true);
		GameCamera.instance.ignoreSeparationZoom = false;
		BlackOverlay.instance.Fade (0.0f, 0.1f, Ease.Linear);
		
		if (counterFX != null)
		{
			counterFX.GetComponent<FadeSprites>().StartFadeOut();
		}

		targetThrown = false;
	}

	protected override void LateUpdateBehavior ()
	{
	}

	#endregion

	private void Update ()
	{
		// Update runs only while this behaviour is active and neither pause flag is set, so the
		// ramp and timers freeze during a pause.
		if (!isActive || paused || Pause.instance.isPaused)
		{
			return;
		}

		if (!targetTimeScaleReached)
		{
			// If the next step would reach or pass targetTimeScale, the scale is clamped to it and
			// the hold timer starts. The overlay then fades to 0.2 below its target alpha over the
			// hold.
			if (Time.timeScale + (reductionRate * Time.unscaledDeltaTime) <= targetTimeScale)
			{
				Time.timeScale = targetTimeScale;
				targetTimeScaleReached = true;
				slowDownTimer = Time.unscaledTime + slowdownDuration;
				BlackOverlay.instance.Fade (blackOverlayTargetAlpha - 0.2f, slowdownDuration, Ease.Linear);
			}
			else
			{
				Time.timeScale += (reductionRate * Time.unscaledDeltaTime);
			}
		}
		else
		{
			// Once the hold has run out with no swipe, the counter ends and time, speed lines,
			// camera and overlay are restored.
			if (Time.unscaledTime > slowDownTimer)
			{
				EndCounterThrow(false);

				Time.timeScale = 1.0f;
				SpeedLines.instance.DeactivateSpeedLines (true);
				GameCamera.instance.ignoreSeparationZoom = false;
				BlackOverlay.instance.Fade (0.0f, 0.1f, Ease.Linear);
			}
		}

		// timeInCounter counts unscaled time, so the 2-second hint delay is real time even while
		// slowed.
		timeInCounter += Time.unscaledDeltaTime;

		// After 2 unscaled seconds still in the counter, any hidden hint for this stage is shown
		// again.
		if (timeInCounter > 2f && inCounter)
		{
			if (!GameUI.instance.counterSwipe.activeSelf && (SpawnerManager.stageID == Stage.ID_01_10 || SpawnerManager.stageID == Stage.ID_03_10))
			{
				GameUI.instance.counterSwipe.SetActive(true);
			}

			if (!GameUI.instance.counterTapOrSwipe.activeSelf && (SpawnerManager.stageID != Stage.ID_01_10 && SpawnerManager.stageID != Stage.ID_03_10))
			{
				if (Tutorial.instance.currentStep == TutorialStep.NONE || Tutorial.instance.currentStep >= TutorialStep.DiveDown)
				{
					GameUI.instance.counterTapOrSwipe.SetActive(true);
				}
			}
		}
	}
}
