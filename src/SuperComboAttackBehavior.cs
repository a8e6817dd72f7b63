using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;
using TMPro;

//Handles animations for character during the super combo attack, DOES NOT move the character across the screen, only handles anim stuff and facing direction/orientation
//Handled in ppGirlController
//SCA = Super Combo Attack
public class SuperComboAttackBehavior : AIBehavior
{
	[HideInInspector]
	public List<AttackCombo> attackCombos = new List<AttackCombo>();

	[Tooltip("Multiplies the damage of all attacks")]
	public float           globalDamageScale = 1;

	[Tooltip("Modify the speed of all attack animations")]
	public float           globalAnimationTimeScale = 1;

    public float           oneTwoPunchDuration = 1.5f; //this is the original speed of the idle anim (besock's idle anim in SCA).  The attack animations should be timeScaled to match this speed.  If the game is at 2x speed, the old blastem animation will be the current speed of the fastest combo.  The new combo will be this speed and will match the regular combo speeds

	private Dictionary<float, List<HitCollider>> hitCollidersGroupedByDelay = new Dictionary<float, List<HitCollider>>();

	//Following similar to DefensiveCounterAttackBehavior
	//this is to calculate enemies for damage and interst, since no enemies menacing as this is a purely defensive behavior
	public List<Collider> enemiesIncludedInAtk = new List<Collider>();

	private PPGirl ppGirl;
	private Transform target;
	private bool attacked;
	private bool currentAnimIsIdle;
	private int currentAnimFrame;
	private bool increaseCombo; //increases combo number.. basically decides if you can advance the anim.. will attempt to advance combo starting on "interupt frame"
	private bool startedScoreTotalExit;
	private int orientationAdjust;

	private int comboNumber; //used to decide which attack to use next
	private int lastAttemptedCombo; //used to make sure you don't miss attacks

	//settings
	private float 		   nonSelectedModifier = 1;
	private float          comboResetTime = 1;
	public bool allowDirectionChange;

	//for effects
	private bool        initialAttack = true;  //we don't want the character to wait to attack.  It looks crappy
	private Camera      mainCamera;
	private Camera      uiCamera;
	private ActionSortObject actionSort;
	private Dictionary<tk2dBaseSprite, int>  profSpriteSortingOrders = new Dictionary<tk2dBaseSprite, int>();   

	private GameObject  tapEffect;
	Vector3             initialAttackPosition;
	private GameObject  scoreTotalObj;
 	private int         scorePerHit;
	private int         numOfHits;
 	private int         currentBonusScore;

    private int timesScreenClicked;  //used for triggering the done presenting visual on the player hand... keep track of how many times the player clicks on the screen
    private bool checkingForClicks;  //allows us to check for screen clicks from the player.. ignores timing or level of correctness of presses.. will be flagged false when the player presses more than 7 times

    private bool wasCancelledFromNullTarget;
    private Health targetHealth;
    private static SuperComboAttackData superComboData;

	//for pausing the action a bit after contact
	private bool actionPaused;
	private float actionPauseTimer;
	private AEControllerTk2d actionPauseTarget;

	private bool checkHitSuccess;

	private TextMeshPro scoreTotalText;
	private Animator scoreTotalAnimator;
	private Vector3 scoreTotalOriginalScale;

	protected override void Awake()
	{
		base.Awake();

		if(superComboData == null)
		{
            superComboData = Resources.Load("Data/SuperComboAttackData") as SuperComboAttackData;
		}
	}

	protected override void Start()
	{
		base.Start();

		ppGirl = actor as PPGirl;
		mainCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();

		actionSort = actor.GetComponent<ActionSortObject>();

		//calculate number of hits for this super combo attack
		Dictionary<float, List<AttackCollider>> hitCollidersGroupedByDelay = new Dictionary<float, List<AttackCollider>>();

		// numOfHits counts distinct collider delays per combo, because colliders that share a
		// delay land together and score as one hit. For example, delays 0, 0 and 0.1 count as 2
		// hits.
		numOfHits = 0;
		foreach(AttackCombo combo in attackCombos)
		{
			hitCollidersGroupedByDelay.Clear();
			foreach(var aCollider in combo.attackColliders)
			{
				if(hitCollidersGroupedByDelay.ContainsKey(aCollider.delay))
				{
					hitCollidersGroupedByDelay[aCollider.delay].Add(aCollider);
				}
				else if(!hitCollidersGroupedByDelay.ContainsKey(aCollider.delay))
				{
					hitCollidersGroupedByDelay.Add(aCollider.delay, new List<AttackCollider>());
					hitCollidersGroupedByDelay[aCollider.delay].Add(aCollider);
				}
			}

			numOfHits += hitCollidersGroupedByDelay.Count;
		}
	}

	protected override void EnterBehavior(params object[] parameters)
	{
		wasCancelledFromNullTarget = false;
		if(parameters.Length > 0)
		{
			target = parameters[0] as Transform;
		}

		if(target == null)
		{
			Debug.LogError("Super Combo Attack Target is NULL!!!");
            wasCancelledFromNullTarget = true;
			CancelSuperComboAttack(false);
			return;
		}

        increaseCombo = false;

        allowDirectionChange = true; //at the same time, AIBehaviors (above) allows everything to be true

        ppGirl.StopPhysicsMove();

        enterTime = Time.time;
		comboNumber = 0;
		ppGirl.ppGirlController.previousTarget = target;

		ppGirl.FacePosition(target.position);

		PPGirlSelector.SetSelectorLocked(true);

		ppGirl.stateMachine.SetAbleToChangeState(false);

        ppGirl.health.isInvincible = true;

		targetHealth = target.GetComponent<Health>();

		CreateTapEffect();
		initialAttack = true;
		// parameters[1] must hold a Vector3. The unboxing cast throws if it is missing or of
		// another type.
		initialAttackPosition = (Vector3)parameters[1];
        startedScoreTotalExit = false;

		// A total from the previous combo that may still be tweening is killed and returned to the
		// pool before a new one is taken.
		if(scoreTotalObj != null)
		{
		    DG.Tweening.ShortcutExtensions.DOKill( scoreTotalObj.transform, false);
    	    ObjectPool.PoolObject(scoreTotalObj, false);
   	    }

   	    scoreTotalObj = ObjectPool.GetObjectFromResource("Prefabs/GUI/SuperComboScoreTotalText", Vector3.zero);
   	    // The object is parented to the target only so the local offset places it above the
   	    // target. It is then detached so it stays put in the world instead of following the
   	    // target.
   	    scoreTotalObj.transform.parent = target;
        Vector3 desiredLocalPos = new Vector3(0, 140, 0); //this is meant for babysitter

        EnemyActor enemy = target.GetComponent<EnemyActor>();
        if(enemy != null && enemy is GiantEnemyActor)
        {
            desiredLocalPos.y = 105; //ajust down if it's a giant enemy
        }

   	    scoreTotalObj.transform.localPosition = desiredLocalPos;
   	    scoreTotalObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
   	    scoreTotalObj.transform.localScale = Vector3.one;
   	    scoreTotalObj.transform.parent = null;
   	    // This is read after detaching, so the bounce in UpdatingDamage scales back to this size.
   	    scoreTotalOriginalScale = scoreTotalObj.transform.localScale;

		if(scoreTotalText == null)
			scoreTotalText = scoreTotalObj.GetComponentInChildren<TextMeshPro>();

		scoreTotalText.text = "0";

		int maxBonus = 0;
		
		// The bonus tier comes from the combo meter at entry: below tier 2 uses tier 1 points,
		// below tier 3 uses tier 2, and anything else uses tier 3.
		if(ComboMeter.instance.currentComboAmount < GameSettings.instance.superComboThresholdTier2)
        {
			maxBonus = superComboData.bonusPointsTier1;
        }
		else if(ComboMeter.instance.currentComboAmount < GameSettings.instance.superComboThresholdTier3)
        {
        	maxBonus = superComboData.bonusPointsTier2;
        }
        else if(ComboMeter.instance.currentComboAmount >= GameSettings.instance.superComboThresholdTier3)
        {
        	maxBonus = superComboData.bonusPointsTier3;
        }

        // Integer division drops the remainder, so the total paid out can fall a little short of
        // maxBonus. For example, 1000 bonus over 7 hits gives 142 per hit, or 994 in all.
        scorePerHit = (int)((float)maxBonus / (float)numOfHits);
        currentBonusScore = 0;

		enemiesIncludedInAtk.Clear();
		// This holds the status effect's own list rather than a copy, so later Clear calls act on
		// that list.
		if(ppGirl.HasStatusEffect(StatusEffectType.SuperComboAttack))
		{
			enemiesIncludedInAtk = ppGirl.GetStatusEffect<SuperComboAttackEffect>().NearbyEnemiesColliders;
		}

		// Cleared first because Dictionary.Add throws on a duplicate sprite key.
		profSpriteSortingOrders.Clear();
        GameUI.instance.profHand.PlayTapSuperCombo();
        GameUI.instance.profHand.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

        //Grab the sprites (children of the prof hand), save their sorting order
        //and bring them forward
        var profSprites = GameUI.instance.profHand.GetComponentsInChildren<tk2dBaseSprite>(true);
        foreach (var sprite in profSprites)
        {
        	profSpriteSortingOrders.Add(sprite, sprite.SortingOrder);
        	// Brings the hand sprites to the front. Their original orders are restored after the
        	// eighth tap or on exit.
        	sprite.SortingOrder = 10;
        }

        timesScreenClicked = 0;
        checkingForClicks = true;
	}

	private void FirstAttack()
    {
        //we're doing the "first attack" here, when only one frame of the animation has played
		actor.animationController.useUnscaledTime = true;
		// Animations run on unscaled time here, so the combo plays at full speed even when
		// Time.timeScale is slowed.
		actor.animationController.timeScale = 2f;
		
		if(target != null)
		{
			EnemyActor enemy = target.GetComponent<EnemyActor>();
			if(enemy != null)
			{
				enemy.animationController.useUnscaledTime = true;
			}
			else
			{
				Debug.Log("Enemy actor is null");
			}
		}
		else
		{
			Debug.LogError("Target is Null");
			CancelSuperComboAttack(false);
		}
			
		CameraShake.instance.UseUnscaledTime = true;
		ppGirl.StopPhysicsMove();
		// Snaps the character to the position passed on entry, so the first attack always starts
		// from that point.
		actor.transform.position = initialAttackPosition;

		initialAttack = false;
		// Marks this attack as attempted. UpdateBehavior compares this value later to detect a
		// miss.
		lastAttemptedCombo = comboNumber;

		ppGirl.animationController.ClearQueue();
		ppGirl.animationController.GetClipByName(CurrentComboAttackName()).timeScale = GetAnimTimeScaleForAttack(CurrentComboAttackName()) * globalAnimationTimeScale;
		ppGirl.animationController.PlayFromFrame(CurrentComboAttackName(), CurrentComboStartFrame(),true);
	}
	
	/// <summary>
	/// this is controlled in ppGirlController.cs
	/// used circular combo tracking because the combo list could be different per PPGirl
	/// 1. check if the indext is less that the list amount
	/// 2. use it if true, else, reset the counter, and play that attack (combos shouldn't be add based, they should be indigent
	/// </summary>
	protected override void UpdateBehavior()
	{
		if(Pause.instance.isPaused)
		{
			return;
		}

        //for pausing the action a bit after contact
        if (actionPaused && Time.unscaledTime > actionPauseTimer)
        {
            actionPaused = false;

			if(actionPauseTarget != null)
			{
				actionPauseTarget.animator.Play();
			}
            actor.animationController.animator.Play();
        }

		//handles animations through the super combo
		if (ppGirl.animationController != null)
		{
			if (CurrentAnimationIsAttack() || CurrentAnimationIsIdle())
			{
				if (!attacked)
				{
					// Colliders are spawned once per attack, when its attack frame is reached.
					// From idle they spawn immediately. The attacked flag stops repeats.
					if(CurrentAnimationIsIdle() || ppGirl.animationController.animator.currentFrame >= CurrentComboAttackFrame())
					{
						SetAttacked(true);
						CreateCurrentAttackColliders();

						if(!CurrentAnimationIsIdle())
						{
						    GFAudioManager.instance.PlayClipFromResources(CurrentComboAttackSound());
				        }

						// Wraps the index back to 0 if HitSuccess pushed it past the end of the
						// list.
						if(comboNumber > attackCombos.Count - 1)
						{
							comboNumber = 0;
						}
					}
				}

				//this is for attempting to advance to the next attack
				if(CurrentAnimationIsIdle() || ppGirl.animationController.animator.currentFrame >= CurrentComboFinishFrame())
				{
					if(attacked && increaseCombo)
					{
						//Make sure the player didn't miss the combo animation
						if(lastAttemptedCombo == comboNumber)
						{
							Debug.Log("You missed attack: " + attackCombos[comboNumber].name);
							if(comboNumber < attackCombos.Count - 1)
							{
								Debug.Log("Going to next attack anyway.");
								comboNumber++;
							}
						}

						tapEffectSet = false;

						SetAttacked(false);
						increaseCombo = false;
						lastAttemptedCombo = comboNumber;
						allowDirectionChange = false;

						// The final attack plays at timeScale 1 instead of the doubled rate set by
						// FirstAttack.
						if(comboNumber == attackCombos.Count - 1)
						{
							ppGirl.animationController.timeScale = 1;
						}

						ppGirl.animationController.ClearQueue();
						ppGirl.animationController.GetClipByName(CurrentComboAttackName()).timeScale = GetAnimTimeScaleForAttack(CurrentComboAttackName()) * globalAnimationTimeScale;
						ppGirl.animationController.PlayFromFrame(CurrentComboAttackName(), CurrentComboStartFrame(),true);

						// Returns early so the idle fallback below cannot override the attack that
						// just started.
						return;
					}
				}

				// A non-final attack that reached its last frame without a queued tap falls back
				// to idle. The final attack is left alone so its completion handler can run.
				if(!CurrentAnimationIsIdle() && ppGirl.animationController.animator.currentFrame >= ppGirl.animationController.animator.animationAsset.lastFrame && comboNumber < attackCombos.Count - 1)
				{
					increaseCombo = false;
					ppGirl.animationController.Play("idle_action", true);
				}

				//change facing to follow combo target, for 6 frames after combo starts
				if(ppGirl.animationController.animator.currentFrame < CurrentComboStartFrame() + 6)
				{
					allowDirectionChange = true; //at the same time, AIBehaviors (above) allows everything to be true
				}
				else
				{
					allowDirectionChange = false;
				}
			}
		}

		//set the girl sorting order.. comes before the target currently
		if(target != null)
		{
			Actor targetActor = target.GetComponent<Actor>();
			if(targetActor != null && targetActor.animationController != null)
			{
				actionSort.enabled = false;
				// Keeps the character drawn one order above the target. Automatic sorting is
				// turned off for the duration of the combo.
				actor.SetSortingOrder(target.GetComponent<Actor>().animationController.animator.sortingOrder + 1);
				if(targetActor.GetComponent<Rigidbody2D>() != null)
				    targetActor.GetComponent<Rigidbody2D>().isKinematic = true;
				targetActor.StopPhysicsMove();
			}
			// A dead target ends the combo early unless the final attack is already under way.
			if(targetActor.isDead && comboNumber < attackCombos.Count - 1)
			{
				  CancelSuperComboAttack();
			}
		}

		currentAnimIsIdle = CurrentAnimationIsIdle();
		currentAnimFrame = ppGirl.animationController.animator.currentFrame;
	}

	private Tween nudgeTween;
	private void NudgeTowardSideOfTarget()
    {
        //this is meant to help land the attack when the target is above or bellow the girl
        if(target != null)
        {
	        Vector3 nudgedTargetPos = target.position;
	        // If the target is more than 80 units below, the character moves to 80 above the
	        // target's y. If it is more than 70 units above, she moves to 70 below it. Smaller
	        // gaps cause no movement.
	        if(nudgedTargetPos.y <= ppGirl.transform.position.y)
	        {
	            if(ppGirl.transform.position.y - nudgedTargetPos.y > 80)
	            {
	                nudgedTargetPos.y += 80;

					// Any running nudge is killed first, so rapid taps don't stack competing
					// moves.
					if(nudgeTween != null)
					{
						DG.Tweening.TweenExtensions.Kill(nudgeTween);
					}
	                nudgeTween = DG.Tweening.ShortcutExtensions.DOMove(actor.transform, nudgedTargetPos, 0.2f).SetEase(Ease.Linear).OnComplete(NudgeFinish);
	            }
	        }
	        else if(nudgedTargetPos.y > ppGirl.transform.position.y)
	        {
	            if(ppGirl.transform.position.y - nudgedTargetPos.y < -70)
	            {
	                nudgedTargetPos.y -= 70;

					if(nudgeTween != null)
					{
						DG.Tweening.TweenExtensions.Kill(nudgeTween);
					}
	                nudgeTween = DG.Tweening.ShortcutExtensions.DOMove(actor.transform, nudgedTargetPos, 0.2f).SetEase(Ease.Linear).OnComplete(NudgeFinish);
	            }
	        }
	    }
    }

    private void NudgeFinish()
    {
        ppGirl.FacePosition(target.position);
    }
	
	private void SetAttacked(bool boolSet)
	{
		attacked = boolSet;
	}
	
	//this Fixed a lot of weird stuff with pausing.. if it's a weird issue, do it in update
	//Because LateUpdate is called after all Update functions have been called
	private void LateUpdate()
	{
		// Taps are read here rather than in UpdateBehavior, and only while this behavior and the
		// combo effect are both active.
		if(ppGirl.IsSuperComboAttackActive() == false || isActive == false)
		{
		    return;
        }

        if(Pause.instance.isPaused)
        {
	    	return;
	    }

		//to match colliders
		if(target != null)
		{
			ppGirl.FacePosition(target.position);
		}

		if(InputHelper.GetButtonDown(InputHelper.Button.Left) || InputHelper.GetButtonDown(InputHelper.Button.Right))
		{
			NudgeTowardSideOfTarget();
			if(initialAttack) //if this is the first input (by the player), do the "first attack"
			{
				FirstAttack();
			}
			else
			{
				// No new tap prompt is placed for the last two attacks. The prompt is hidden
				// instead.
				if(comboNumber < attackCombos.Count - 2)
				{
					CreateTapEffect();
				}
				else
				{
					tapEffect.SetActive(false);
				}
				AttemptAdvancingCombo();
			}

			timesScreenClicked++;
			// After the eighth tap, the hand prompt is hidden and its sprites get their colour and
			// sorting back. checkingForClicks keeps this from running again.
			if(timesScreenClicked > 7 && checkingForClicks)
			{
				checkingForClicks = false;
				foreach(var profHandSprite in profSpriteSortingOrders)
				{
					profHandSprite.Key.color = Color.white;
					profHandSprite.Key.SortingOrder = profHandSprite.Value;
				}

				GameUI.instance.profHand.gameObject.SetActive(false);
				GameUI.instance.profHand.transform.localScale = Vector3.one;
   	    	}
		}
	}

	protected override void LateUpdateBehavior()
	{
	}

	protected override void ExitBehavior()
	{
        // Nothing was set up when entry failed on a null target, so there is nothing to undo.
        if(wasCancelledFromNullTarget)
        {
            return;
        }

		ppGirl.health.isInvincible = false;

		if(ppGirl.HasStatusEffect(StatusEffectType.SuperComboAttack))
		{
			ppGirl.GetStatusEffect<SuperComboAttackEffect>().FinishEffect();
		}

		if(target != null)
		{
			Actor targetActor = target.GetComponent<Actor>();
			if(targetActor != null && GameModeManager.instance.gameMode == GameMode.Action)
			{
				targetActor.GetComponent<Rigidbody2D>().isKinematic = false;
			}
		}
		// This also stops any pending UpdatingDamage coroutines, so score updates still waiting on
		// their delay never show.
		StopAllCoroutines();
		actor.animationController.timeScale = 1;
		target = null;
		SetAttacked(false);
		increaseCombo = false;
		checkHitSuccess = false;

		allowDirectionChange = true;
		actionSort.enabled = true;

		StopCoroutine("ComboResetTimer");
		tapEffectSet = false;

		if(tapEffect != null)
		{
			ObjectPool.PoolObject(tapEffect, true);
		}
		tapEffect = null;

        //only restart timer for recent character
		if (ppGirl.isSelected())
		{
            // Only the selected character restarts the timer that resets comboNumber to 0 after
            // comboResetTime.
            StartCoroutine("ComboResetTimer");
        }

		// Sends the score total off even if the final hit never triggered it. The
		// startedScoreTotalExit flag prevents a second exit.
		StartScoreTotalExit();

		//reset the sprites sorting orders
		foreach(var profHandSprite in profSpriteSortingOrders)
		{
			profHandSprite.Key.SortingOrder = profHandSprite.Value;
		}
		profSpriteSortingOrders.Clear();
		GameUI.instance.profHand.gameObject.SetActive(false);

		PPGirlSelector.SetSelectorLocked(false);
	    GameUI.instance.ShowAllInGameButComboMeter(true);

		// Controller input stays blocked for 0.5 seconds after the combo ends.
		ppGirl.ppGirlController.allowInput = false;
		TimerManager.StartTimer(0.5f, () => { ppGirl.ppGirlController.allowInput = true; });
	}

	private void CancelSuperComboAttack(bool removeEffect = true)
    {
        if(target != null)
		{
			Actor targetActor = target.GetComponent<Actor>();
			if(targetActor != null && GameModeManager.instance.gameMode == GameMode.Action)
			{
				targetActor.GetComponent<Rigidbody2D>().isKinematic = false;
			}
		}

		if(ppGirl.GetStatusEffect<SuperComboAttackEffect>() != null)
		{
			ppGirl.GetStatusEffect<SuperComboAttackEffect>().FinishEffect(removeEffect);
		}

		if(tapEffect != null)
		{
			tapEffect.SetActive(false);
		}

		ComboMeter.instance.ComboTextShakeReset();

		ppGirl.animationController.timeScale = 1;
		ppGirl.animationController.Play("idle_action", true);

		parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle);
    }

	IEnumerator ComboResetTimer()
	{
		yield return new WaitForSeconds(comboResetTime);
		comboNumber = 0;
	}

	private void AttemptAdvancingCombo()
	{
	    // A tap only queues the next attack once the current clip reaches its interrupt frame, or
	    // while idle. Earlier taps are ignored.
	    if(CurrentAnimationIsIdle() || ppGirl.animationController.animator.currentFrame >= attackCombos[comboNumber].interuptFrame)
        {
            increaseCombo = true;
        }
	}

	public void HitSuccess(Transform targetHit)
	{
		// checkHitSuccess is set when an attack's colliders spawn and cleared on the first hit.
		// Each attack therefore advances comboNumber at most once, however many colliders connect.
		if(checkHitSuccess)
        {
			ppGirl.ppGirlController.previousTarget = targetHit.parent;
			checkHitSuccess = false;

            StopCoroutine("ComboResetTimer");
			comboNumber++;

			//implementing this for performance and juice
            Actor targetActor = targetHit.GetComponentInParent<Actor>();
            if(targetActor != null && !targetActor.isDead) //we want this to be very aggressive with first of combo for every enemy type
	        {
                //if it's the deployment robot we don't do pausing.. the animation was off
                if((targetActor is EnemyActor && ((EnemyActor)targetActor).enemyType != EnemyType.White) || (!(targetActor is EnemyActor)))
                {
					// comboNumber was already incremented above, so subtracting 1 picks the attack
					// that just landed.
					AttackCombo currentCombo = attackCombos[Mathf.Max(0, comboNumber - 1)];

					actionPauseTarget = targetHit.parent.GetComponentInChildren<AEControllerTk2d>();
		            if(actionPauseTarget != null)
		            {
		                actionPauseTarget.animator.Stop();
		            }
					actor.animationController.animator.Stop();

					actionPaused = true;
					// The freeze uses unscaled time, so its length does not depend on
					// Time.timeScale.
					actionPauseTimer = Time.unscaledTime + currentCombo.actionPauseTime;

                    //hit the player with the shake, y is flipped with facing so it looks sick
                    Vector3 posOffset = currentCombo.cameraShakeOffset;
                    if(currentCombo.flipYCamOffsetWithFacing)
                    {
                        // The vertical shake follows facing. It is inverted again when the device
                        // is in LandscapeRight.
                        posOffset.y *= ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ? -actor.FacingDirection : actor.FacingDirection;
                    }
                    CameraShake.instance.SetPositionIntensity(currentCombo.cameraShakeIntensity, currentCombo.cameraShakeDecay, posOffset);

                    FlashOnHit enemyFlash = targetActor.GetComponent<FlashOnHit>();
                    if(enemyFlash != null)
                    {
                        float timeScale = 0.0347f;
                        // Flash duration scales with Time.timeScale. For example, at a time scale
                        // of 0.5 the flash lasts 0.01735.
                        enemyFlash.SetFlashOnTime(timeScale * Time.timeScale);
                    }

					GameObject bg = ObjectPool.GetObjectFromResource("Prefabs/FX/WhiteOverlayActionBG", Vector3.zero);
					bg.transform.parent = GameUI.instance.transform;
					bg.transform.localPosition = Vector3.zero;
                }
			}

			if(ppGirl.HasStatusEffect(StatusEffectType.SuperComboAttack))
			{
				// While one-two punching is active, the chain loops back to the first attack after
				// the second one lands.
				if(comboNumber > 1 && ppGirl.GetStatusEffect<SuperComboAttackEffect>().OneTwoPunchingActive)
				{
					comboNumber = 0;
				}
			}

			ComboMeter.instance.ShakeComboText();

			if(comboNumber > attackCombos.Count - 1)
			{
				ppGirl.animationController.timeScale = 1;

				if(tapEffect != null)
				{
					tapEffect.GetComponent<AEControllerTk2d>().PlayFromFrame("On",90);
				}
				ComboMeter.instance.ComboTextShakeReset();
				targetActor.GetComponent<FlashOnHit>().ResetFlashOnTime();

				// Held at the last index so the name lookup below stays in range.
				comboNumber = attackCombos.Count - 1; //just in case

				//bail (Blastem is done)
				if(ppGirl.GetStatusEffect<SuperComboAttackEffect>() != null)
				{
					ppGirl.GetStatusEffect<SuperComboAttackEffect>().FinishEffect(true);
				}

				if(ppGirl.animationController.currentClip.name == attackCombos[comboNumber].name)
				{
					// Returning to idle waits for the final clip to finish. The handler
					// unsubscribes itself when it fires.
					ppGirl.animationController.animator.AnimationComplete += HandleSuperComboAnimComplete;
				}
				else
				{
					Debug.LogError("Current Clip did not equal last combo in list. Current Combo: " + attackCombos[comboNumber].name + "  Current Anim name: " + ppGirl.animationController.currentClip.name);
				}
			}
		}
	}

	void HandleSuperComboAnimComplete (AEAnimator obj)
	{
		ppGirl.animationController.animator.AnimationComplete -= HandleSuperComboAnimComplete;

		ppGirl.animationController.Play("idle_action", true);
		ppGirl.stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
	}

	//Note: *Everything* is affected by hit points now... changed position of collider at creation time only
	private void CreateCurrentAttackColliders()
	{
	    checkHitSuccess = true; //we set success to true, but timesout if they miss the sweet spot
		int ppGirlFacingDirection = ppGirl.FacingDirection;
		// This is -1 in LandscapeRight and +1 otherwise, then multiplied by facing.
		orientationAdjust = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ? -1 : 1;
        orientationAdjust = orientationAdjust * ppGirlFacingDirection;

		hitCollidersGroupedByDelay.Clear();
		int colliderCounter = 0; //this is only for naming colliders
		foreach(var aCollider in attackCombos[comboNumber].attackColliders)
		{
			var newHitCollider = Instantiate(Resources.Load("Prefabs/HitColliderSCA")) as GameObject; //need specialized hit collider for SCA
			var newHitColliderBehavior = newHitCollider.GetComponent<HitColliderSCA>(); //need specialized hit collider for SCA


			newHitColliderBehavior.radius = aCollider.radius;
			newHitColliderBehavior.delay = aCollider.delay;
   		    newHitColliderBehavior.duration = aCollider.duration;
			// A selected character deals full damage scaled by globalDamageScale. Otherwise the
			// damage is scaled by nonSelectedModifier, truncated, and never below 1.
			newHitColliderBehavior.damage = (ppGirl.isSelected()) ? attackCombos[comboNumber].damageAmount * globalDamageScale : (int)Mathf.Max(1,(attackCombos[comboNumber].damageAmount * nonSelectedModifier));
			newHitColliderBehavior.critChance = attackCombos[comboNumber].critChance + ppGirl.GetCritStickerUpgrade();
			newHitColliderBehavior.critDamageMultiplier = attackCombos[comboNumber].critDamageMultiplier;
			newHitColliderBehavior.attackName = attackCombos[comboNumber].name;
			newHitColliderBehavior.hitter = ppGirl.gameObject;
			newHitColliderBehavior.superComboNotifyBehavior = this;
            newHitColliderBehavior.shakePositionDuration = attackCombos[comboNumber].shakePositionDuration;
            newHitColliderBehavior.shakePositionStrength = attackCombos[comboNumber].shakePositionStrength;
            newHitColliderBehavior.shakePositionVibrato = attackCombos[comboNumber].shakePositionVibrato;
			// All colliders of one attack share this dictionary, so those with the same delay can
			// see each other.
			newHitColliderBehavior.hitCollidersGroupedByDelay = hitCollidersGroupedByDelay;

			newHitColliderBehavior.useUnscaledTime = true; //for SCA ONLY!!!

			// Each collider carries the same per-hit score. Score is counted per delay group in
			// Start, not per collider.
			newHitColliderBehavior.score = scorePerHit;

			if(comboNumber == attackCombos.Count - 1)
			{
                newHitColliderBehavior.isFinalHit = true;
			}

    	    newHitCollider.name = "HitColliderSCA " + colliderCounter.ToString() + " -- Attack: " + attackCombos[comboNumber].name;
    	    newHitCollider.transform.parent = ppGirl.gameObject.transform;
    	    
    	    // The x offset is mirrored by facing, so hit zones stay in front of the character.
    	    newHitCollider.transform.localPosition =  new Vector3(aCollider.position.x * ppGirlFacingDirection, aCollider.position.y, aCollider.position.z);

    	    newHitCollider.SetActive(true);

    	    if(hitCollidersGroupedByDelay.ContainsKey(newHitColliderBehavior.delay))
			{
				hitCollidersGroupedByDelay[newHitColliderBehavior.delay].Add(newHitColliderBehavior);
			}
			else if(!hitCollidersGroupedByDelay.ContainsKey(newHitColliderBehavior.delay))
			{
				hitCollidersGroupedByDelay.Add(newHitColliderBehavior.delay, new List<HitCollider>());
				hitCollidersGroupedByDelay[newHitColliderBehavior.delay].Add(newHitColliderBehavior);
			}
			
		    colliderCounter++;
		}
	}

	private bool tapEffectSet = false;
	private Vector3 previousTapEffectPos;

	/// <summary>
	/// Setting up the tap effect
	///
	/// It is placed once per attack, ignored afterwards by bool tapEffectSet
	/// 
	/// 1. if the tap effect obj is null, it is taken from the pool
	/// 2. the object is placed at a random position near the target, away from the previous position
	/// 3. the "On" anim is played
	/// </summary>
	/// <param name="firstEffect">If set to <c>true</c> play the "On" anim from its start.</param>
	private void CreateTapEffect(bool firstEffect = false)
	{
		if(tapEffect == null)
		{
	        if (Language.CurrentLanguage() == LanguageCode.EN)
	        {
				tapEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/TapEffect", Vector3.zero);
			}
			else
			{
				tapEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/TapEffectInternational", Vector3.zero);
	            tapEffect.GetComponent<LocalizedAnimator>().UpdateSpriteCollection();
			}
		}
		//set it up only once
		if(tapEffectSet == true)
		{
			return;
		}

		if(uiCamera == null)
			uiCamera = GameController.instance.uiCamera.GetComponent<Camera>();

		if(target == null)
		{
			Debug.Log("Target is NULL, Create Tap Effect");

			// Jumps to the last index before cancelling, so nothing treats the combo as still
			// advancing.
			comboNumber = attackCombos.Count - 1;
			CancelSuperComboAttack();
			return;
		}

		//set the active, set and get the settings of the tap effect
		tapEffect.SetActive(true);
		tapEffectSet = true;

		// Converts the target's world position to the UI camera's space, so the prompt is placed
		// over the target on screen.
		Vector3 screenPoint = Camera.main.WorldToScreenPoint(target.position);
		Vector3 worldPoint = uiCamera.ScreenToWorldPoint(screenPoint);
		worldPoint.z = 10;

		Vector2 range = new Vector2(137, 47);
		Vector2 rangeMax = new Vector2(207,62);

		// Random.Range(-1, 1) on ints returns -1 or 0, and Mathf.Sign(0) is 1. Each axis therefore
		// picks a side at even odds. The magnitude is 137 to 207 horizontally and 47 to 62
		// vertically.
		Vector3 offset = new Vector3(Mathf.Sign(UnityEngine.Random.Range(-1, 1)) * UnityEngine.Random.Range(range.x, rangeMax.x), Mathf.Sign(UnityEngine.Random.Range(-1, 1)) * UnityEngine.Random.Range(range.y, rangeMax.y));
		Vector3 desiredPos = worldPoint + offset; //random height offset to line up blastem fox with axes

		//so the tap effect wont be too close to the previous POINT
		int maxTries = 100;
		// Up to 100 draws try to land more than 60 units from the previous prompt. If none does,
		// the last draw is used.
		for(int i = 0; i < maxTries; i++)
		{
			if(Vector3.Distance(desiredPos, previousTapEffectPos) > 60f)
			{
				break;
			}
			else
			{
				offset = new Vector3(Mathf.Sign(UnityEngine.Random.Range(-1, 1)) * UnityEngine.Random.Range(range.x, rangeMax.x), Mathf.Sign(UnityEngine.Random.Range(-1, 1)) * UnityEngine.Random.Range(range.y, rangeMax.y));
				desiredPos = worldPoint + offset; //random height offset to line up blastem fox with axes
			}
		}

		Vector3 leftSideOfScreen = uiCamera.ViewportToWorldPoint(new Vector3(0,0,0));
		Vector3 rightSideOfScreen = uiCamera.ViewportToWorldPoint(new Vector3(1,1,0));

		//Clamp this to the size of the space to stage
		desiredPos.x = Mathf.Clamp(desiredPos.x, leftSideOfScreen.x + 90, rightSideOfScreen.x - 90);
		desiredPos.y = Mathf.Min(desiredPos.y, rightSideOfScreen.y - 20); //so it wouldn't be too high

		//Set the position
		tapEffect.transform.position = desiredPos;

		previousTapEffectPos = tapEffect.transform.position;
		if(tapEffect.transform.position.x < worldPoint.x)
		{
			// The prompt is tilted 15 to 30 degrees, with the sign depending on which side of the
			// target it lands.
			tapEffect.transform.localRotation = Quaternion.Euler(0,0, UnityEngine.Random.Range(15,30));
		}
		else
		{
			tapEffect.transform.localRotation = Quaternion.Euler(0,0, UnityEngine.Random.Range(-15,-30));
		}
		
		//Set up the anim settings
		AEControllerTk2d tapEffectController = tapEffect.GetComponent<AEControllerTk2d>();
		tapEffectController.useUnscaledTime = true;
		tapEffectController.timeScale = 1.3f;

		// The first prompt plays "On" from the start. Later ones skip to frame 10.
		if(firstEffect)
			tapEffectController.Play("On");
		else
			tapEffectController.PlayFromFrame("On",10);
	}

	public void UpdateDamageTotal(float delay, int points, bool isFinalHit)
	{
		StartCoroutine(UpdatingDamage(delay, points, isFinalHit));
	}

	private IEnumerator UpdatingDamage(float delay, int points, bool isFinalHit)
	{
		if(scoreTotalAnimator == null && scoreTotalObj != null)
		{
			scoreTotalAnimator = scoreTotalObj.GetComponentInChildren<Animator>();
		}

		if(scoreTotalText == null && scoreTotalObj != null)
		{
			scoreTotalText = scoreTotalObj.GetComponentInChildren<TextMeshPro>();
		}

		// The score is added at once, but shown only after the hit's delay. This keeps the display
		// in step with when the hit lands visually.
		currentBonusScore += points;

		float timer = 0;
		// Waits on unscaled time, matching the colliders' unscaled timing.
		while(timer < delay)
		{
			timer += Time.unscaledDeltaTime;
			yield return null;
		}

		scoreTotalText.text = currentBonusScore.ToString();
		
		if(!startedScoreTotalExit)
		{
			// Kills any running bounce before restarting it. Skipped once the exit tween owns the
			// transform.
			DG.Tweening.ShortcutExtensions.DOKill(scoreTotalObj.transform, false);
			scoreTotalObj.transform.localScale = scoreTotalOriginalScale * 1.3f;
			DG.Tweening.ShortcutExtensions.DOScale(scoreTotalObj.transform, scoreTotalOriginalScale, 0.4f).SetEase(Ease.OutBounce);
		}
		
		if(isFinalHit)
		{
			float tweenDelay = 0.5f;
			yield return new WaitForSeconds(tweenDelay);

			StartScoreTotalExit();
		}
	}

	private void StartScoreTotalExit()
	{
		// Runs at most once per combo. It may be called by both the final hit and ExitBehavior.
		if(scoreTotalObj != null && !startedScoreTotalExit)
	   	{
	   		startedScoreTotalExit = true;

	   		//move the object to the UI layer.. use fancy extension method bc im cool
	   		scoreTotalObj.SetLayerRecursively(LayerMask.NameToLayer("UI"));

	   		//first calculate where the object was relative to the game camera, then get the equivalant position as if being observed by the UI camera
	   		Vector3 worldPos = GameCamera.instance.cameraUnity.WorldToOtherCameraWorldPoint(GameUI.instance.cameraUnity, scoreTotalObj.transform.position);
	   		worldPos.z = 0;
	   		scoreTotalObj.transform.position = worldPos;

	   		//zero out the local rotation bc it freaks out otherwise
	   		scoreTotalObj.transform.localRotation = Quaternion.Euler(Vector3.zero);

		    //easeInBack bits
		    ShortcutExtensions.DOMove(scoreTotalObj.transform, ScoreCounter.instance.transform.position + new Vector3(50, -30, 0), 1).SetEase(Ease.InBack).OnComplete(ScoreTotalExitTweenComplete);
		}
	}

	private void ScoreTotalExitTweenComplete()
	{
		//Play juice, and add the score
		ScoreCounter.instance.AddToScore(currentBonusScore, false);

	   	ShortcutExtensions.DOScale(scoreTotalObj.transform, Vector3.one * 4, 0.5f).SetEase(Ease.OutQuad);
	   	DG.Tweening.DOTween.ToAlpha(() => scoreTotalText.color, x => scoreTotalText.color = x, 0, 0.5f).SetEase(Ease.OutQuad).OnComplete(() => 
            {
            	// Layer, colour and scale are reset before pooling, so the next use starts clean.
            	// The references are cleared so the next entry fetches a fresh object.
            	scoreTotalObj.SetLayerRecursively(LayerMask.NameToLayer("Default"));
            	scoreTotalText.color = Color.white;
                scoreTotalObj.transform.localScale = Vector3.one;
                ObjectPool.PoolObject(scoreTotalObj);
            	scoreTotalText = null;
            	scoreTotalObj = null;
            }
        ); 
	}

    public int GetCurrentComboNumber()
    {
        return comboNumber;
    }

	//This is modified for the very first punch being punch from the girl, but the first attack of idle first for the enemy
	private string CurrentComboAttackName()
	{
	    if(ppGirl.isSelected() == false && ppGirl.characterName == CharacterName.Bubbles)
        {
            //change the unselected super combo to i.e play the first atk first but the second atk doesn't have the first one.
            if(comboNumber == 0)
            {
                return "punch1";
            }
            else if(comboNumber == 1)
            {
                return "punch2_action";
            }
        }

		return attackCombos[comboNumber].name;
	}

	private int CurrentComboStartFrame()
	{
		if(ppGirl.isSelected() == false && ppGirl.characterName == CharacterName.Bubbles)
		{
			//change the unselected super combo to i.e play the first atk first but the second atk doesn't have the first one.
			if(comboNumber == 0)
			{
				// An unselected Bubbles reuses the start frames of entries 4 and 3 for its first
				// two attacks. This needs at least five combos in the list.
				return attackCombos[4].startFrame;
			}
			else if(comboNumber == 1)
			{
				return attackCombos[3].startFrame;
			}
        }

		return attackCombos[comboNumber].startFrame;
	}

	private int GetStartFrameForAttack(string atkName)
	{
		foreach(AttackCombo attackCombo in attackCombos)
		{
			if(attackCombo.name == atkName)
			{
				return attackCombo.startFrame;
			}
		}
		// An unknown name yields frame 0.
		return 0;
	}

    private AttackCombo GetAttackComboData(string atkName)
    {
        foreach(AttackCombo attack in attackCombos)
        {
            if(attack.name.Equals(atkName))
            {
                return attack;
            }
        }
        Debug.LogError("Did not find attack animation named " + atkName);
        // Returns null, so the Current* lookups below throw if the playing clip is not one of the
        // combos.
        return null;
    }
	/// <summary>
	/// check if the current anim is an attack
	/// </summary>
	/// <returns><c>true</c>, if the current animation is an attack, <c>false</c> otherwise.</returns>
	private bool CurrentAnimationIsAttack()
	{
        foreach(AttackCombo attack in attackCombos)
        {
            if(attack.name.Equals(ppGirl.animationController.currentClip.name))
            {
                return true;
            }
        }
        return false;
	}

	private bool CurrentAnimationIsIdle()
	{
		if(ppGirl.animationController.currentClip.name.Equals("idle_action"))
		{
			return true;
		}
		return false;
	}

	private float GetAnimTimeScaleForAttack(string atkName)
	{
	    foreach(AttackCombo attackCombo in attackCombos)
		{
			if(attackCombo.name == atkName)
			{
				return attackCombo.animationTimeScale;
			}
		}
		// An unknown name plays at time scale 1.
		return 1;
	}

	private string CurrentComboAttackSound()
	{
		return GetAttackComboData(ppGirl.animationController.currentClip.name).soundPath;
	}

    private int CurrentComboAttackFrame()
	{
        return GetAttackComboData(ppGirl.animationController.currentClip.name).attackFrame;
	}

    private int CurrentComboInteruptFrame()
	{
        return GetAttackComboData(ppGirl.animationController.currentClip.name).interuptFrame;
	}

    private int CurrentComboFinishFrame()
	{
        return GetAttackComboData(ppGirl.animationController.currentClip.name).finishFrame;
	}

    private float CurrentComboDamageAmount()
	{
        return GetAttackComboData(ppGirl.animationController.currentClip.name).damageAmount;
	}

    private bool CurrentComboIsAreaAttack()
	{
        return GetAttackComboData(ppGirl.animationController.currentClip.name).areaAttack;
	}

    private bool CurrentComboAttackHasPushBack()
	{
	    return GetAttackComboData(ppGirl.animationController.currentClip.name).pushbackAmount > 0;
	}

    private float CurrentComboAttackPushbackAmount()
	{
        return GetAttackComboData(ppGirl.animationController.currentClip.name).pushbackAmount;
	}
}
