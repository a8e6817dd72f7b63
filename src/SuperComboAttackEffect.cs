/*
 * Runs a status effect on a player character. It plays an activation animation first. Once a
 * charge begins, it makes every player character invincible, locks screen orientation and zooms
 * the camera onto the target enemy. When the charge lands, it slows global time, parks the target
 * and enemies near the landing point, and starts a timeout. Calls go in order: InitStatusEffect,
 * then ChargeStarted, then ChargeFinished or ChargeCancelled, and FinishEffect undoes the camera,
 * time scale, invincibility, sorting and UI changes. Update and EffectTimeOut count in unscaled
 * time, so they keep running while Time.timeScale is lowered.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class SuperComboAttackEffect : StatusEffect
{
	/// <summary>
	/// Pooled spin effect parented to the actor; InitStatusEffect returns any earlier instance to
	/// the pool before taking a new one, and OnRemoved and HandleGameModeChanged also return it.
	/// </summary>
	private GameObject spinEffect;

	/// <summary>
	/// Filled by IncludeNearbyEnemiesInAttack with colliders of enemies caught around the landing
	/// point, never the target's own; cleared on each such call, while FinishEffect leaves it as
	/// is.
	/// </summary>
	public List<UnityEngine.Collider> NearbyEnemiesColliders { get; set; }

	/// <summary>
	/// Unscaled seconds that OneTwoPunchingActive stays true after ChargeFinished.
	/// </summary>
	public float oneTwoPunchingDuration = 1.5f;
	/// <summary>
	/// Time.timeScale applied from ChargeFinished until FinishEffect or ChargeCancelled sets it
	/// back to 1.
	/// </summary>
	public float timeScaleDuringAttack = 0.1f;
	/// <summary>
	/// Unscaled seconds, not counting paused frames, before EffectTimeOut ends the effect.
	/// </summary>
	public float superComboTimeOutDuration = 15f;
	/// <summary>
	/// Enemies whose animation timing and sorting layer IncludeNearbyEnemiesInAttack changed, kept
	/// so ResetNearbyEnemies can put them back.
	/// </summary>
	private List<EnemyActor> enemiesNearby = new List<EnemyActor>();

	/// <summary>
	/// inSuperComboMode is true from ChargeStarted until FinishEffect, ChargeCancelled or
	/// OnRemoved; wasInSuperComboMode holds its value as of the last FinishEffect, so
	/// HandleGameModeChanged can tell that a combo already ran.
	/// </summary>
	private bool inSuperComboMode, wasInSuperComboMode, forceOneTwoPunching;
	private float oneTwoTimer;

	private PPGirl ppGirl;
	private EnemyActor enemyActor;

	/// <summary>
	/// True while ActivationFinishDelay is waiting, so OnDestroy can restore idle animation and
	/// state changes if the object goes away mid-animation.
	/// </summary>
	private bool activationDelayActive;

	public bool InSuperComboMode
	{
		get { return inSuperComboMode; }
	}

	public bool OneTwoPunchingActive
	{
		get { return forceOneTwoPunching; }
	}

	/// <summary>
	/// Landing point passed to ChargeStarted; IncludeNearbyEnemiesInAttack centres its search near
	/// it.
	/// </summary>
	private Vector3 targetMovePosition;

	/// <summary>
	/// Plays the arrive animation and blocks state changes unless the actor is busy in one of the
	/// listed behaviours. It then resets the mode flags, attaches a fresh spin effect, and drops a
	/// one-off ring effect at the actor's position. The actor is cast to PPGirl, so it must be one.
	/// </summary>
	public override void InitStatusEffect(Actor actor)
	{
		this.actor = actor;

		if(NearbyEnemiesColliders == null)
		{
			NearbyEnemiesColliders = new List<UnityEngine.Collider>();
		}

        AIBehaviorType currBehaviorType = actor.stateMachine.CurrentBehaviorType;
        if ((currBehaviorType != AIBehaviorType.LaserEyesSpecialAbility) &&
            (currBehaviorType != AIBehaviorType.SmashdownAttack) &&
            (currBehaviorType != AIBehaviorType.Hurt) &&
            (currBehaviorType != AIBehaviorType.SuperComboAttack) && 
            (currBehaviorType != AIBehaviorType.ThrowAttack))
		{
			actor.animationController.Play("arrive_action");
			actor.stateMachine.SetAbleToChangeState(false);

			// The clip duration bounds the wait; the coroutine also ends early once another clip
			// replaces arrive_action.
			StartCoroutine(ActivationFinishDelay(actor.animationController.GetClipByName("arrive_action").animation.duration));
			// Random.Range with int arguments excludes the upper bound, so the clip suffix is 1, 2
			// or 3.
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_" + ((PPGirl)actor).characterName.ToString().ToLower() + "_scombotrigger" + Random.Range(1, 4), GFAudioManager.SFX_GROUP, string.Empty, 1f);
		}
        else
        {
            Debug.Log(actor.name + " was in " + currBehaviorType.ToString() + " state and did not play Super Combo Activation Animation");
        }

		ppGirl = (PPGirl)actor;

		inSuperComboMode = false;
		wasInSuperComboMode = false;
		isChargeFinished = false;

		if(spinEffect != null)
		{
            ObjectPool.PoolObject(spinEffect, true);
		}
		spinEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/SuperComboAtkSpinEffect", Vector3.zero, true);
		spinEffect.name += "_SPICE";
		spinEffect.transform.parent = actor.transform;
		spinEffect.transform.localPosition = Vector3.zero;
		spinEffect.transform.localRotation = Quaternion.Euler(Vector3.zero);
		spinEffect.transform.localScale = Vector3.one;

		GameObject ringEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/Combo_CircleRing_Trigger2", Vector3.zero, true);
		ringEffect.transform.position = actor.transform.position;

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_supercombo_initialactivate", GFAudioManager.SFX_GROUP, string.Empty, 1f);
	}

	/// <summary>
	/// A destroyed object's coroutines stop, so if ActivationFinishDelay was still waiting, this
	/// does the restore it would have done.
	/// </summary>
	private void OnDestroy()
	{
		base.OnDestroy();
		if(activationDelayActive)
		{
			activationDelayActive = false;
			actor.animationController.Play("idle_action");
			actor.stateMachine.SetAbleToChangeState(true);
		}
	}

	/// <summary>
	/// Waits until delayDuration seconds of scaled time pass or the current clip stops being
	/// arrive_action, then returns the actor to idle and allows state changes again.
	/// </summary>
	private IEnumerator ActivationFinishDelay(float delayDuration)
	{
		float timer = 0f;
		activationDelayActive = true;
        while (timer < delayDuration && actor.animationController.currentClip.name.Equals("arrive_action"))
        {
            timer += Time.deltaTime;		//This won't work with slow-mo...
            yield return null;
		}

		activationDelayActive = false;
		actor.animationController.Play("idle_action");
		actor.stateMachine.SetAbleToChangeState(true);
	}

	/// <summary>
	/// Starts the dash toward targetEnemy: stores the landing point, sets invincibility, and takes
	/// camera auto-behaviour off. Zoom and overlay fade run over the travel time
	/// distance/moveSpeed; for example, 300 units at 600 units per second zooms both cameras to 1.5
	/// in 0.5 s. targetEnemy needs an EnemyActor for ChargeFinished to proceed.
	/// </summary>
	public void ChargeStarted(Transform targetEnemy, Vector3 targetMovePosition, float moveSpeed)
	{
		inSuperComboMode = true;
		enemyActor = targetEnemy.GetComponent<EnemyActor>();

		//Make the actor permanently invincibile..
		actor.health.isPermanentInvincible = true;

		this.targetMovePosition = targetMovePosition;

		for(int i = 0; i < GameController.instance.ppGirls.Length; i++)
		{
			GameController.instance.ppGirls[i].health.isInvincible = true;
		}

		//Lock the screen orientation so that it doesn't change (smoothly) while in the middle of Super Combo..
		if(MojoMechActor.Instance == null)
		{
			ScreenOrientationManager.instance.lockOrientation = true;
			ScreenOrientationManager.instance.isEnabled = false;
		}

		//Zoom in before we actually hit the enemy..
		StopCoroutine("CheckZoomOutTweens");

		GameCamera.instance.ignoreSeparationZoom = true;
		GameCamera.instance.allowAutoZooming = false;
		GameCamera.instance.ignoreCameraBoundsChecking = true;
		GameCamera.instance.ignorePositionOffsetUpdate = true;

		if(EverythingNiceBar.instance != null)
		{
			EverythingNiceBar.instance.HideBar(true);
		}

		GameController.instance.StartedSuperComboEvent();

		float targetMovePositonDistance = Vector3.Distance(targetMovePosition, actor.transform.position);

		DOTween.To(()=> {return GameCamera.instance.cameraTk2d.ZoomFactor;}, x=> {GameCamera.instance.cameraTk2d.ZoomFactor = x;}, 1.5f, targetMovePositonDistance/moveSpeed);
		DOTween.To(()=> {return GameCamera.instance.alwaysBelowCamera.ZoomFactor;}, x=> {GameCamera.instance.alwaysBelowCamera.ZoomFactor = x;}, 1.5f, targetMovePositonDistance/moveSpeed);

		// In LandscapeLeft the horizontal sign is positive and the vertical one flipped, otherwise
		// the reverse; e.g. LandscapeLeft, facing 1, normal enemy gives offset (100, -50), and a
		// giant enemy uses 110 instead of 100.
		int orientationCorrectSelector = (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft) ? -1 : 1;
		int orientationCorrectXAxis = (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft) ? 1 : -1;
		int giantEnemyBiasX = (enemyActor is GiantEnemyActor) ? 110 : 100;

		Vector3 offset = new Vector3(giantEnemyBiasX * orientationCorrectXAxis, (actor.FacingDirection * 50) * orientationCorrectSelector);
		GameCamera.instance.ForceFollow(actor.gameObject.transform, 36, offset);

		BlackOverlay.instance.Fade(0.27f,targetMovePositonDistance/moveSpeed,Ease.Linear,0f);


		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_supercombo_engageenemy", GFAudioManager.SFX_GROUP, string.Empty, 1f);
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_" + ((PPGirl)actor).characterName.ToString().ToLower() + "_scombouse" + Random.Range(1, 4), GFAudioManager.SFX_GROUP, "combouse", 1f);

		PPGirlSelector.SetSelectorLocked(true);

		// Any other player character in ThrowAttack has its counter throw ended with false.
		foreach(PPGirl girl in GameController.instance.ppGirls)
		{
			if(girl != ppGirl)
			{
				if(girl.stateMachine.CurrentBehaviorType == AIBehaviorType.ThrowAttack)
				{
					// Counter Throw ..
					girl.stateMachine.GetBehavior<CounterThrowBehavior>().EndCounterThrow(false);
				}
			}
		}
	}

	/// <summary>
	/// Clears only the actor's permanent invincibility and the time scale here, then runs
	/// FinishEffect with removeEffect false, so this status effect stays attached.
	/// </summary>
	public void ChargeCancelled()
	{
		inSuperComboMode = false;
		actor.health.isPermanentInvincible = false;
		Time.timeScale = 1f;

		FinishEffect(false);
	}

	/// <summary>
	/// Set by ChargeFinished and cleared at the end of FinishEffect; FinishEffect hides the cinema
	/// bars only when it is true, since only ChargeFinished shows them.
	/// </summary>
	public bool isChargeFinished { get; set; }

	/// <summary>
	/// Pooled background parented to the camera; FinishEffect fades it out through its FadeSprites.
	/// </summary>
	public GameObject actionBackground { get; set; }

	/// <summary>
	/// Called when the dash reaches the target. It lowers the time scale and parks the target:
	/// Dizzy for giants, otherwise Idle with all behaviours disabled. It moves actor and target to
	/// the Effects layer, gathers nearby enemies, zeroes other player characters' damage and starts
	/// the timeout. With no target it finishes without removing the effect and returns before any
	/// of this.
	/// </summary>
	public void ChargeFinished()
	{
		isChargeFinished = true;
		Time.timeScale = timeScaleDuringAttack;

		if (enemyActor != null)
		{
			if (enemyActor is GiantEnemyActor)
			{
				enemyActor.stateMachine.SwitchToBehavior(AIBehaviorType.Dizzy);
			}
			else
			{
				enemyActor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle);
				enemyActor.stateMachine.DisableAllBehavior();
			}

			actor.animationController.animator.SetSortingLayerName("Effects");
			actor.animationController.animator.SetSortingOrder(0);
			enemyActor.animationController.animator.SetSortingLayerName("Effects");
			enemyActor.animationController.animator.SetSortingOrder(0);

			// Keeps the target animating at normal speed while Time.timeScale is lowered.
			enemyActor.animationController.useUnscaledTime = true;
			if (enemyActor.animationController.ContainsClip("Panic"))
			{
				enemyActor.animationController.Play("Panic");
			}
		}
		else
		{
			Debug.LogError("Super Combo Attack, Target Enemy Actor is NULL!!!");
			FinishEffect(false);
			return;
		}

		IncludeNearbyEnemiesInAttack();

		actionBackground = ObjectPool.GetObjectFromResource("Prefabs/FX/Action_Matrix_BG",Vector3.zero,true);
		actionBackground.transform.parent = GameCamera.instance.transform;
		actionBackground.transform.localPosition = new Vector3(0f,0f,5f);
		actionBackground.transform.localRotation = Quaternion.Euler(Vector3.zero);
		
		ResizeToScreen resizer = actionBackground.GetComponent<ResizeToScreen>();
		resizer.widthFactor16_9 = 0f;
		resizer.heightFactor16_9 = 0f;
		resizer.targetCamera = GameCamera.instance.cameraUnity;
		resizer.SetXDirection(actor.FacingDirection);

		for(int i = 0; i < GameController.instance.ppGirls.Length; i++)
		{
			if(GameController.instance.ppGirls[i] != ppGirl)
			{
				GameController.instance.ppGirls[i].stateMachine.GetBehavior<Attacking_Behavior>().globalDamageScale = 0f;
			}
		}

		// Makes new DOTween tweens ignore the lowered Time.timeScale; FinishEffect sets this back
		// to false.
		DOTween.defaultTimeScaleIndependent = true;

		forceOneTwoPunching = true;
		oneTwoTimer = 0f;
		// Stopping by name first restarts the timeout from zero if ChargeFinished runs again.
		StopCoroutine("EffectTimeOut");
		StartCoroutine("EffectTimeOut");

		GameUI.instance.DisplayInGameItems(false);
		GameUI.instance.ShowCinemaBars(0.5f);
	}

	/// <summary>
	/// Adds unscaled time only on unpaused frames, so the limit ignores both the slowed time scale
	/// and pauses; once it reaches superComboTimeOutDuration it finishes and removes the effect.
	/// </summary>
	private IEnumerator EffectTimeOut()
	{
		float timer = 0f;
		while(timer < superComboTimeOutDuration)
		{
			if(Pause.instance.isPaused == false)
			{
				timer += Time.unscaledDeltaTime;
			}
			yield return null;
		}

		FinishEffect(true);
	}

	/// <summary>
	/// While punching is forced, oneTwoTimer grows by unscaled time, and the flag clears on the
	/// first unpaused frame after it reaches oneTwoPunchingDuration; at 1.5 s and 60 fps that is
	/// about 90 frames after ChargeFinished.
	/// </summary>
	void Update()
	{
		if(Pause.instance.isPaused)
		{
			return;
		}

		if(forceOneTwoPunching && oneTwoTimer < oneTwoPunchingDuration)
		{
			oneTwoTimer += Time.unscaledDeltaTime;
		}
		else if(forceOneTwoPunching && oneTwoTimer >= oneTwoPunchingDuration)
		{
            forceOneTwoPunching = false;
		}
	}

	/// <summary>
	/// Reverses ChargeStarted and ChargeFinished: records whether combo mode was on, then restores
	/// orientation, invincibility, time scale, camera, sorting, damage scale and UI, and returns
	/// the actor to idle. removeEffect decides whether the status effect is also removed and picks
	/// the final argument passed to BlackOverlay.Fade.
	/// </summary>
	public void FinishEffect(bool removeEffect = true)
	{
		wasInSuperComboMode = inSuperComboMode;

		inSuperComboMode = false;

		//Remove the combo announcer sfx..
		GFAudioManager.instance.StopById("combouse");

		if(MojoMechActor.Instance == null)
		{
			//Return the correct screen orientation operations..
			if(SpawnerManager.stageID > Stage.Test_Episode_2 || SpawnerManager.stageID == Stage.None)
			{
				//Reset screen orientation things..
				ScreenOrientationManager.instance.lockOrientation = false;
				ScreenOrientationManager.instance.isEnabled = true;
			}
		}

		for(int i = 0; i < GameController.instance.ppGirls.Length; i++)
		{
			GameController.instance.ppGirls[i].health.isInvincible = false;
		}

		if(removeEffect == true)
		{
			RemoveThisEffect();
		}

		Time.timeScale = 1f;
		CameraShake.instance.UseUnscaledTime = false;

		GameCamera.instance.FinishForceFollow();
		DOTween.defaultTimeScaleIndependent = false;

		//Game mode events..
		GameController.instance.FinishedSuperComboEvent();

		actor.health.isPermanentInvincible = false;

		actor.stateMachine.SetAbleToChangeState(true);

		//Return animation and behavior state to NORMAL..

		bool nextSCAtkComboFlag = false;
		SuperComboAttackBehavior thisSCAtkBehavior = actor.stateMachine.GetBehavior<SuperComboAttackBehavior>();
		foreach(AttackCombo atkCombo in thisSCAtkBehavior.attackCombos)
		{
			if(actor.animationController.currentClip.name.Equals(atkCombo.name))
			{
				nextSCAtkComboFlag = true;
			}
		}

		if(nextSCAtkComboFlag)
		{
			actor.animationController.AddToQueue("idle_action");
		}
		else
		{
			actor.animationController.Play("idle_action", true);
		}
		actor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle);

		actor.animationController.useUnscaledTime = false;
		actor.animationController.animator.SetSortingLayerName("Character");

		if(enemyActor != null)
		{
			enemyActor.animationController.useUnscaledTime = false;
			enemyActor.animationController.animator.SetSortingLayerName("Character");
		}

		ResetNearbyEnemies();

		// The zoom-out takes 0.5 s and its OnComplete restores the camera flags;
		// CheckZoomOutTweens repeats that restore after 1.1 s if auto zooming is still off.
		DOTween.To(()=> {return GameCamera.instance.cameraTk2d.ZoomFactor;}, x=> {GameCamera.instance.cameraTk2d.ZoomFactor = x;}, 1f, 0.5f)
			.OnComplete(CompleteZoomOutTweens)
				.SetDelay(0f);
		DOTween.To(()=> {return GameCamera.instance.alwaysBelowCamera.ZoomFactor;}, x=> {GameCamera.instance.alwaysBelowCamera.ZoomFactor = x;}, 1f, 0.5f)
				.SetDelay(0f);

		if(removeEffect == true)
		{
			BlackOverlay.instance.Fade(0f, 0.5f, Ease.Linear, 0.75f);
		}
		else
		{
			BlackOverlay.instance.Fade(0f, 0.5f, Ease.Linear, 0f);
		}

		GameUI.instance.DisplayInGameItems(true);

		float hideSpeedFactor = 0.5f;

		if(isChargeFinished)
		{
			GameUI.instance.HideCinemaBars(hideSpeedFactor,0.75f);
		}

		ComboMeter.instance.ResetSuperAttackLayering(0.75f);

		PPGirlSelector.SetSelectorLocked(false);

		// Fade-out starts only when the background is fading in or holding, so one already fading
		// out is not restarted.
		if(actionBackground != null)
		{
			FadeSprites fade = actionBackground.GetComponent<FadeSprites>();
			if(!fade.IsFadingOut)
			{
				if(fade.IsFadingIn || fade.IsHolding)
				{
					fade.StartFadeOut();
				}
			}
		}

		for(int i = 0; i < GameController.instance.ppGirls.Length; i++)
		{
			if(GameController.instance.ppGirls[i] != ppGirl)
			{
				GameController.instance.ppGirls[i].stateMachine.GetBehavior<Attacking_Behavior>().globalDamageScale = 1f;
			}
		}

		isChargeFinished = false;

		//All zoom tweens need to be done within this window..
		StopCoroutine("CheckZoomOutTweens");
		StartCoroutine("CheckZoomOutTweens");
	}

	/// <summary>
	/// WaitForSeconds counts scaled time, which FinishEffect has already set back to 1 before
	/// starting this.
	/// </summary>
	private IEnumerator CheckZoomOutTweens()
	{
		yield return new WaitForSeconds(1.1f);
		if(GameCamera.instance.allowAutoZooming == false)
		{
			CompleteZoomOutTweens();
		}
	}

	private void CompleteZoomOutTweens()
	{
		GameCamera.instance.ignoreSeparationZoom = false;
		GameCamera.instance.allowAutoZooming = true;
		GameCamera.instance.ignoreCameraBoundsChecking = false;
		GameCamera.instance.ignorePositionOffsetUpdate = false;
		
		if(EverythingNiceBar.instance != null)
		{
			EverythingNiceBar.instance.ShowBar(false);
		}
	}

	/// <summary>
	/// Creates a temporary box only for its position and size, then queries the Enemy layer with a
	/// sphere of radius 2^0.3333 times half the box width, 80 × about 1.26 ≈ 100.8 units, and
	/// destroys the box. Each hit whose parent object is not the target and that has an EnemyActor
	/// above it is parked like the target and recorded; an enemy with several colliders in range is
	/// recorded once per collider.
	/// </summary>
	private void IncludeNearbyEnemiesInAttack()
	{
		enemiesNearby.Clear();

		if(NearbyEnemiesColliders == null)
		{
			NearbyEnemiesColliders = new List<UnityEngine.Collider>();
		}
		else
		{
			NearbyEnemiesColliders.Clear();
		}

		BoxCollider worldEnemyColliderSphereContainer = new GameObject("Super Combo Inclusion HitBox").AddComponent<BoxCollider>();
		
		int orientationCorrectMultiplier = (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft) ? 1 : -1;

		// E.g. LandscapeLeft and facing 1 give a centre 15 units right of and 80 units below
		// targetMovePosition.
		worldEnemyColliderSphereContainer.transform.position = targetMovePosition + new Vector3( 15 * orientationCorrectMultiplier , 80 * -actor.FacingDirection * orientationCorrectMultiplier , 0f); //15 , 80 is the SCAtk BHitbox center offset for Charge Attacks...
		worldEnemyColliderSphereContainer.size = new Vector3(160f, 160f, 160f);
		worldEnemyColliderSphereContainer.isTrigger = true;
		
		Collider[] nearbyColliders = Physics.OverlapSphere(worldEnemyColliderSphereContainer.transform.position, Mathf.Pow(2f, 0.3333f) * worldEnemyColliderSphereContainer.size.x/2, LayerMask.GetMask("Enemy"));
		foreach(Collider collider in nearbyColliders)
		{
			if(collider != null)
			{
				if(collider.transform.parent.gameObject != enemyActor.gameObject)
				{
					EnemyActor nearbyActor = collider.GetComponentInParent<EnemyActor>();
					if(nearbyActor != null)
					{
						enemiesNearby.Add(nearbyActor);
						NearbyEnemiesColliders.Add(collider);
						
						nearbyActor.animationController.useUnscaledTime = true;
						if(nearbyActor is GiantEnemyActor)
						{
							nearbyActor.stateMachine.SwitchToBehavior(AIBehaviorType.Dizzy);
						}
						else
						{
							nearbyActor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle);
							nearbyActor.stateMachine.DisableAllBehavior();
						}
						
						nearbyActor.animationController.animator.SetSortingLayerName("Effects");
						nearbyActor.animationController.animator.SetSortingOrder(0);
					}
				}
			}
		}
		
		Object.Destroy(worldEnemyColliderSphereContainer.gameObject);
	}

	/// <summary>
	/// Puts the gathered enemies back on the Character layer with scaled animation and empties the
	/// list; NearbyEnemiesColliders keeps its entries.
	/// </summary>
	private void ResetNearbyEnemies()
	{
		foreach(EnemyActor enemy in enemiesNearby)
		{
			enemy.animationController.useUnscaledTime = false;
			enemy.animationController.animator.SetSortingLayerName("Character");
		}

		enemiesNearby.Clear();
	}

	/// <summary>
	/// Returns the spin effect to the pool, leaves combo mode, and reports an extraTime of 0.
	/// </summary>
	public override void OnRemoved (out float extraTime)
	{
        if (spinEffect != null)
        {
            ObjectPool.PoolObject(spinEffect, true);
        }
        inSuperComboMode = false;
        extraTime = 0f;
    }

    /// <summary>
    /// Does nothing while this object is inactive. If a combo is running or has run, it finishes
    /// and removes the effect. Otherwise it pools the spin effect, removes this effect and gives
    /// the character SuperSpeed instead.
    /// </summary>
    protected override void HandleGameModeChanged(GameMode gameMode)
    {
        if (gameObject == null || gameObject.activeInHierarchy == false)
            return;

        base.HandleGameModeChanged(gameMode);

        if (inSuperComboMode || wasInSuperComboMode)
        {
            FinishEffect(true);
            RemoveThisEffect();
        }
        else
        {
            if (spinEffect != null)
            {
                ObjectPool.PoolObject(spinEffect, true);
            }

            RemoveThisEffect();
            ppGirl.AddStatusEffect(StatusEffectType.SuperSpeed);
        }
    }

    public override void NotifyLastTurn()
    {

    }
}
