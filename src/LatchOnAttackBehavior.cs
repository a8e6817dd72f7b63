/*
 * Drives an enemy that, after a counterable wind-up, chases a girl character, tweens onto a
 * per-character offset beside her and bites her on a set frame of its loop. EnterBehavior starts
 * AttackSequence, which hands a PhysicsMove a latch position with ReachedAttackTarget as its
 * arrival callback. While chasing, UpdateBehavior re-paths; once latched, LateUpdateBehavior pins
 * the enemy to the girl. When no other girl can be selected, the player escapes by tapping, and
 * the enemy takes its own maximum health as damage. ExitBehavior undoes the setup: coroutines,
 * frame handlers, effects and the girl's latch status.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class LatchOnAttackBehavior : AIBehavior
{
	//Declarations
	#region Static
	[System.Serializable]
	public struct LatchOnPosition
	{
		public CharacterName ppgName;
		public Vector3 rightPositionOffset;
		public Vector3 leftPositionOffset;
	}
	#endregion

	#region Inspector Variables
	public float moveSpeed;
	public float damage = 1f;
	public float damageTimeInterval = 2f;
	public int numOfTapsEscape = 12;
	public GameObject handAnimator;
	/// <summary>
	/// Searched by GetLatchPosition by character name; a girl with no entry gets -Vector3.one as
	/// her latch position.
	/// </summary>
	public LatchOnPosition[] latchOnPositions;
	#endregion
	
	#region Private Members
	private PPGirl ppgTarget;
	private EnemyActor enemyActor;
	private Transform target;
	/// <summary>
	/// Grid cell the current move was aimed at; UpdateBehavior re-paths only when the target's cell
	/// differs from it.
	/// </summary>
	private Point lastTargetedPoint = Point.zero;
	private bool attachedToTarget;
	private bool chasingTarget;
	private bool dealingDamage;
	/// <summary>
	/// Set once the snap tween onto the latch point finishes; until then LateUpdateBehavior leaves
	/// the tween in control of position.
	/// </summary>
	private bool fixTweenComplete;
	private GameObject helpEffect;
	private bool onlyOneGirlAlive;
	private Vector3 ppgTargetOriginalLocalPos;
	/// <summary>
	/// Offset of the latch point from the girl, captured once on latching; LateUpdateBehavior adds
	/// it to her position each frame so the enemy rides along with her.
	/// </summary>
	private Vector3 relativeLatchPosition;
	private Tweener shakeTween;
	private int tapCounter;
	private GameObject tapEffect;
	private IEnumerator tapCoroutine;
	/// <summary>
	/// Negated and scaled by the orientation sign in TapSequence, so the tap icon tilts the
	/// opposite way on each swap.
	/// </summary>
	private Vector3 tapRotation = new Vector3(0, 0, -15);
	#endregion

	#region Public Properties
	public bool counterable { get; set; }
	#endregion

	//Functions
	#region Unity Lifecycle
	protected override void Start()
	{
		base.Start();
		enemyActor = (EnemyActor)actor;
	}
	#endregion
	
	#region Override Functions
	/// <summary>
	/// parameters[0] must be the target's Transform carrying a PPGirl. The flags are reset so
	/// values left by an earlier run of this behavior don't carry into this one.
	/// </summary>
	protected override void EnterBehavior(params object[] parameters)
	{
		target = (Transform)parameters[0];
		ppgTarget = target.GetComponent<PPGirl>();
		attachedToTarget = false;
		chasingTarget = false;
		dealingDamage = false;
		onlyOneGirlAlive = false;
		fixTweenComplete = false;
		StartCoroutine(AttackSequence());
	}
	private IEnumerator AttackSequence()
	{
		yield return new WaitForEndOfFrame();
		AEControllerTk2d animController = actor.animationController;
		animController.Play("AttackIntroAction");
		enemyActor.canBePushedBack = false;
		actor.FacePosition(target.position);
		actor.GetComponent<Rigidbody2D>().isKinematic = true;
		// Random.Range with ints excludes the maximum, so the clip suffix is 1 or 2.
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_yellow_alert" + Random.Range(1,3).ToString(), GFAudioManager.SFX_GROUP);
		yield return new WaitForEndOfFrame();
		// The counter window lasts the length of the intro clip; counterable is cleared right
		// after the wait below.
		counterable = true;
		if (enemyActor.CanBeCountered())
		{
			enemyActor.tapObject.SetActive(true);
			enemyActor.CreateCounterRing();
		}
		enemyActor.overlayObject.SetActive(true);
		yield return new WaitForSeconds(animController.GetClipByName("AttackIntroAction").animation.duration);
		animController.Play("AttackLoop",true);
		counterable = false;
		enemyActor.tapObject.SetActive(false);
		enemyActor.overlayObject.SetActive(false);
		chasingTarget = true;
		// The latch position is computed once here and later refreshed only by re-pathing in
		// UpdateBehavior; arrival invokes ReachedAttackTarget.
		StartCoroutine(StartMoveTo(GetLatchPosition(ppgTarget),moveSpeed, ReachedAttackTarget));
	}

		/// <summary>
		/// Re-shows the counter visuals only while the window is open, null-checking each object;
		/// the counter collider is enabled whether or not counterable is set.
		/// </summary>
		public void CheckCounterObjects()
	{
		if (actor == null)
			return;

		EnemyActor enemyActor = (EnemyActor)actor;

		if (this.counterable == true)
		{
			if (enemyActor.tapObject != null)
				enemyActor.tapObject.SetActive(true);

			if (enemyActor.counterPing != null)
				enemyActor.counterPing.SetActive(true);

			if (enemyActor.overlayObject != null)
				enemyActor.overlayObject.SetActive(true);
		}

		if (enemyActor.counterColliderObject != null)
		{
			enemyActor.counterColliderObject.SetActive(true);
		}
	}	



	/// <summary>
	/// Waits a frame, adds a PhysicsMove to the actor if it has none, starts the move and records
	/// the destination's grid cell in lastTargetedPoint.
	/// </summary>
	private IEnumerator StartMoveTo(Vector3 movePosition, float speed, System.Action<bool> callback, bool usePath = true)
	{
		yield return new WaitForEndOfFrame();
		if (actor.GetComponent<PhysicsMove>() == null)
		{
			actor.gameObject.AddComponent<PhysicsMove>();
		}
		actor.GetComponent<PhysicsMove>().MoveToPosition(movePosition,speed,callback,usePath);
		lastTargetedPoint = GameGrid.instance.grid.WorldToGridPosition(movePosition);
	}
	private void ReachedAttackTarget(bool hitStageCollider)
	{
		StartCoroutine(ReachedAttackTargetSequence()); 
	}
	private IEnumerator ReachedAttackTargetSequence()
	{
		// A living girl with the immunity perk shows bonus text and sends this enemy to Idle; she
		// turns to face it only if she is idle herself.
		if (!ppgTarget.isDead && ppgTarget.HasPerk(PerkType.YellowImmunity))
		{
			ppgTarget.DisplayBonusText(Language.Get("IMMUNE"));
			actor.StopPhysicsMove();
			actor.animationController.Play("Idle",true);
			parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle,true);
			if (ppgTarget.stateMachine.CurrentBehaviorType == AIBehaviorType.Idle)
			{
				ppgTarget.FacePosition(transform.position);
			}		
			yield break;
		}
		// A target that is dead or mid-Charge is not latched; the else branch below sends the
		// enemy back to Idle instead.
		if (!ppgTarget.isDead && ppgTarget.stateMachine.CurrentBehaviorType != AIBehaviorType.Charge)
		{
			attachedToTarget = true;
			chasingTarget = false;
			// The girl's behaviors are disabled and she is idled; the status effect records this
			// actor so ExitBehavior can tell whose latch it is.
			ppgTarget.stateMachine.DisableAllBehavior();
			ppgTarget.stateMachine.SwitchToBehavior(AIBehaviorType.Idle,true);
			ppgTarget.FacePosition(actor.transform.position);
			ppgTarget.AddStatusEffect(StatusEffectType.YellowEnemyLatch);
			ppgTarget.GetStatusEffect<YellowEnemyLatchEffect>().EnemyAttached = (EnemyYellowActor)actor;
			switch (ppgTarget.characterName)
			{
				case CharacterName.Blossom:
				case CharacterName.Bubbles:
					ppgTarget.animationController.Play("hit1", true);
					break;
				case CharacterName.Buttercup:
					ppgTarget.animationController.Play("hit1_action", true);
					break;
			}
			// The handler freezes her hurt clip on a fixed frame and then removes itself.
			ppgTarget.animationController.animator.EnterFrame += HandleEnterFrameOnPPGHurt;
			// The result sets the escape mode: false means no other girl could be selected, so
			// tap-to-escape starts below.
			bool anotherGirlWasSelected = PPGirlSelector.SelectRandomGirl(true);
			Vector3 latchPos = GetLatchPosition(ppgTarget); 
			relativeLatchPosition = latchPos - ppgTarget.transform.position;
			// Speed-based, so the duration depends on distance: with moveSpeed 100 the enemy
			// covers 130 units per second.
			Tweener fixPosTween = actor.transform.DOMove(latchPos,moveSpeed*1.3f).SetSpeedBased(true);
			yield return fixPosTween.WaitForCompletion();
			fixTweenComplete = true;
			actor.animationController.Play("BiteLoop", true);
			actor.animationController.animator.EnterFrame += HandleBiteLoopEnterFrame;
			handAnimator.SetActive(true);
			handAnimator.GetComponent<AEControllerTk2d>().animator.SetSortingOrder(ppgTarget.animationController.animator.sortingOrder+1);
			if (!anotherGirlWasSelected)
			{
				onlyOneGirlAlive = true;
				tapCounter = 0;
				// Stored so each tap's shake restarts from her rest position instead of drifting.
				ppgTargetOriginalLocalPos = ppgTarget.animationController.transform.localPosition;
				tapCoroutine = TapSequence();
				StartCoroutine(tapCoroutine);
			}
			if (Language.CurrentLanguage() == LanguageCode.EN)
			{
				helpEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/HelpEffect",default(Vector3),true);
			}
			else
			{
				helpEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/HelpEffectInternational",default(Vector3),true);
				helpEffect.GetComponent<LocalizedAnimator>().UpdateSpriteCollection();
			}
			helpEffect.transform.position = target.position;
			helpEffect.transform.parent = actor.transform;
			// The x offset is mirrored by FacingDirection (67.1 or -67.1), and the tilt is 310 or
			// 10 degrees to match.
			helpEffect.transform.localPosition = new Vector3(67.1f*actor.FacingDirection,84f,0);
			float angle = actor.FacingDirection == 1 ? 310 : 10;
			helpEffect.transform.localRotation = Quaternion.Euler(0,0,angle);
		}
		else
		{
			actor.StopPhysicsMove();
			actor.animationController.Play("Idle",true);
			parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle,true);
		}
	}
	private void HandleEnterFrameOnPPGHurt(int currentFrame)
	{
		// Buttercup's clip stops on frame 27 and the others on 25; unsubscribing first makes the
		// stop happen once.
		int frameToStop = ppgTarget.characterName == CharacterName.Buttercup? 27:25;
		if (currentFrame == frameToStop)
		{
			ppgTarget.animationController.animator.EnterFrame -= HandleEnterFrameOnPPGHurt;
			ppgTarget.animationController.Stop();
		}
	}
	private void HandleBiteLoopEnterFrame(int curFrame)
	{
		// Damage is dealt once per pass through this frame of the bite loop, so the bite rate
		// follows the clip's length.
		if (curFrame == 102)
		{
			// Integer Random.Range picks a chomp clip suffix from 1 to 4.
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_yellow_chomp"+Random.Range(1,5).ToString(), GFAudioManager.SFX_GROUP);
			target.GetComponent<ReactToDamage>().React(new DamageInfo(damage,actor.gameObject,DamageType.None));
		}
	}
	protected override void UpdateBehavior()
	{
		if (target != null && chasingTarget)
		{
			actor.FacePosition(target.position);
			Point targetPoint = GameGrid.instance.grid.WorldToGridPosition(target.position);
			// Re-paths only when the target enters a new grid cell; movement within the same cell
			// keeps the current path.
			if (!targetPoint.Equals(lastTargetedPoint) && base.transform.parent.gameObject.GetComponent<PhysicsMove>() != null)
			{
				base.transform.parent.gameObject.GetComponent<PhysicsMove>().RecalculatePath(GetLatchPosition(ppgTarget));
				lastTargetedPoint = GameGrid.instance.grid.WorldToGridPosition(target.position);
			}
		}
		if (onlyOneGirlAlive && InputHelper.GetButtonDown())
		{
			// The previous shake is killed and her position restored before a new one starts, so
			// rapid taps don't compound offsets.
			shakeTween.Kill();
			ppgTarget.animationController.transform.localPosition = ppgTargetOriginalLocalPos;
			shakeTween = ppgTarget.animationController.transform.DOShakePosition(0.1f, 10.0f, 50, 90.0f);  
			tapCounter++;
			// With numOfTapsEscape at 12, the twelfth press plays the girl's strike clip and deals
			// the enemy damage equal to its max health.
			if (tapCounter >= numOfTapsEscape)
			{
				switch (ppgTarget.characterName)
				{
					case CharacterName.Blossom:
						ppgTarget.animationController.PlayFromFrame("uppercut", 21);
						break;
					case CharacterName.Bubbles:
						ppgTarget.animationController.PlayFromFrame("punch3", 14);
						break;
					case CharacterName.Buttercup:
						ppgTarget.animationController.PlayFromFrame("punchup", 10);
						break;
				}
				ppgTarget.animationController.AddToQueue("idle_action");
				actor.GetComponent<ReactToDamage>().React(new DamageInfo(actor.health.MaxHealth,ppgTarget.gameObject,DamageType.None));
			}
		}
	}
	protected override void LateUpdateBehavior()
	{
		if (attachedToTarget && fixTweenComplete)
		{
			// This runs in LateUpdate, so it follows the girl's position after her own Update has
			// moved her.
			actor.transform.position = ppgTarget.transform.position + relativeLatchPosition;
		}
		// Drops to Idle when the target is dead, is latched by another enemy (she has the effect
		// but this one isn't attached), or is in a super combo.
		if (ppgTarget.isDead || (ppgTarget.HasStatusEffect(StatusEffectType.YellowEnemyLatch) && !attachedToTarget) || 
            ppgTarget.HasStatusEffect(StatusEffectType.SuperComboAttack))
		{
			actor.StopPhysicsMove();
			actor.animationController.Play("Idle",true);
			parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle,true);
		}
	}
	protected override void ExitBehavior()
	{
		StopAllCoroutines();
		actor.StopPhysicsMove();
		enemyActor.canBePushedBack = true;
		attachedToTarget = false;
		chasingTarget = false;
		dealingDamage = false;
		handAnimator.SetActive(false);
		ObjectPool.PoolObject(helpEffect);
		// Only the enemy recorded on the effect hands off its removal, so another enemy's latch is
		// left alone. It passes the escape mode and the girl's current clip duration.
		if (ppgTarget.HasStatusEffect(StatusEffectType.YellowEnemyLatch))
		{
			YellowEnemyLatchEffect latchEffect = ppgTarget.GetStatusEffect<YellowEnemyLatchEffect>();
			if (latchEffect.EnemyAttached == (EnemyYellowActor)actor)
			{
				latchEffect.CheckForFinalRemoval(onlyOneGirlAlive,ppgTarget.animationController.currentClip.animation.duration);
			}
		}
		enemyActor.tapObject.SetActive(false);
		enemyActor.overlayObject.SetActive(false);
		enemyActor.FinishedAllActions();
		// tapCoroutine is set only in escape mode. TapSequence loops forever, so its effect is
		// destroyed and the coroutine stopped here.
		if (tapCoroutine != null)
		{
			Destroy(tapEffect);
			StopCoroutine(tapCoroutine);
		}
		// Removing a handler that was never added is harmless in C#, so both unsubscribes run
		// however far the sequence got.
		actor.animationController.animator.EnterFrame -= HandleBiteLoopEnterFrame;
		ppgTarget.animationController.animator.EnterFrame -= HandleEnterFrameOnPPGHurt;
	}
	private IEnumerator TapSequence()
	{
		if (Language.CurrentLanguage() == LanguageCode.EN)
		{
			tapEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/TapEffect",default(Vector3),true);
		}
		else
		{
			tapEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/TapEffectInternational",default(Vector3),true);
			tapEffect.GetComponent<LocalizedAnimator>().UpdateSpriteCollection();
		}
		AEControllerTk2d tapAnimator = tapEffect.GetComponent<AEControllerTk2d>();
		tapAnimator.Play("On");
		// LandscapeLeft flips the x sign, e.g. the left offset becomes (-34, 34) instead of (34,
		// 34). Both points are projected from the game camera into the UI camera and flattened to
		// z 0.
		int orientationAdjust = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? -1 : 1;
		Vector3 leftOffset = new Vector3(34 * orientationAdjust, 34);
		Vector3 rightOffset = new Vector3(34 * orientationAdjust, -34);
		Vector3 finalWorldPosLeft = GameCamera.instance.cameraUnity.WorldToOtherCameraWorldPoint(GameUI.instance.cameraUnity, ppgTarget.transform.position+ leftOffset);
		Vector3 finalWorldPosRight = GameCamera.instance.cameraUnity.WorldToOtherCameraWorldPoint(GameUI.instance.cameraUnity, ppgTarget.transform.position+ rightOffset);
		finalWorldPosLeft.z = 0; 
		finalWorldPosRight.z = 0;
		tapEffect.transform.position = finalWorldPosLeft;
		float timer = 0;
		while (true)
		{
			timer += Time.deltaTime;
			// Every 0.33 seconds the icon replays from frame 11 and swaps between the two points,
			// tilting 15 degrees the other way each time.
			if (timer > 0.33f)
			{
				timer = 0;
				tapAnimator.PlayFromFrame("On", 11,true);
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
	private Vector3 GetLatchPosition(PPGirl ppGirl)
	{
		foreach (LatchOnPosition lop in latchOnPositions)
		{
			if (lop.ppgName == ppGirl.characterName)
			{
				int orientationModifier = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? 1 : -1;
				// A girl below the enemy gets leftPositionOffset and one at or above gets
				// rightPositionOffset; the first matching entry wins.
				if (ppGirl.transform.position.y < actor.transform.position.y)
				{
					return ppGirl.transform.position + lop.leftPositionOffset;
				}
				else if (ppGirl.transform.position.y >= actor.transform.position.y)
				{
					return ppGirl.transform.position + lop.rightPositionOffset;
				}
			}
		}
		// Reached only when no entry names the girl's character.
		return -Vector3.one;
	}
	#endregion
}
