/*
 * Runs the laser eyes ability. The LaserSpecial prefab is loaded once at start and kept hidden
 * under the actor, and on entry the lasereyes animation plays with the state locked. Animator
 * events drive the rest: frame 35 activates and fires the beam, and the animation's end unlocks
 * the actor and returns to Idle. Swipes during the ability can flip the beam's side.
 */
using UnityEngine;
using System.Collections;

public class LaserSpecialAttack : AIBehaviorSpecialAbility
{
	////////////////////////////////////////////////////////////////////////
	// 	MEMBER VARS
	////////////////////////////////////////////////////////////////////////	
	public float damage = 10f;
	public float damageTickInterval = 0.02f;
	public float fireDuration = 1.5f;
	public Vector2 laserPositionOffset;
	public float knockbackSpeed = 100f;
	public bool allowSwipingToChangeDirection = true;

	private tk2dSlicedSprite laserSprite;

	////////////////////////////////////////////////////////////////////////
	// 	FUNCTIONS
	////////////////////////////////////////////////////////////////////////	
	//	INHERITED Functions
	protected override void Start ()
	{
		base.Start();
		
		StartCoroutine(AsyncLoadLaser());
	}

	private IEnumerator AsyncLoadLaser()
	{
		// The beam is not ready until this load finishes; entering the behavior before then goes
		// straight back to Idle.
		ResourceRequest laserAsync = Resources.LoadAsync("Prefabs/LaserSpecial");
		
		while(!laserAsync.isDone)
		{
			yield return null;
		}
		
		laserSprite = (Instantiate(laserAsync.asset) as GameObject).GetComponent<tk2dSlicedSprite>();
		laserSprite.transform.parent = actor.transform;
		laserSprite.transform.localPosition = Vector3.zero;
		laserSprite.gameObject.SetActive(false);
	}

	protected override void EnterBehavior (params object[] parameters)
	{
		// Entering during cooldown also goes straight back to Idle.
		if(!IsOnCooldown && laserSprite != null)
		{
			abilityButton = (SpecialAbilityButton)parameters[0];
			
			CooldownDuration = Player.instance.GetAdjustedCooldownTimeForPPGirlAbility(((PPGirl)actor).characterName, SpecialAbilityType.LaserEyes);

			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_gui_abilityactivate", GFAudioManager.SFX_GROUP, string.Empty, 1.0f);
			
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_" + ((PPGirl)actor).characterName.ToString().ToLower() + "_lasereyes", GFAudioManager.SFX_GROUP, string.Empty, 1.0f);
			
			((PPGirl)actor).SetJoyStickEnabled(false);
			
			StartCoroutine(AnimationWorkAround());
		}
		else
		{
			parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
		}
	}
	
	private IEnumerator AnimationWorkAround()
	{
		// The lock, the animation and the event subscriptions wait until the end of the frame
		// after entry.
		yield return new WaitForEndOfFrame();
		
		actor.stateMachine.SetAbleToChangeState(false);
		actor.animationController.Play("lasereyes", true);
		actor.animationController.animator.EnterFrame += HandleIntroLaserEnterFrame;
		
		actor.animationController.animator.AnimationComplete += HandleLaserFinished;
		
		SwipeManager.instance.SwipeOccurred += HandleSwipeOccurred;
		
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_ability_lasereyes", GFAudioManager.SFX_GROUP, string.Empty, 1.0f);
	}
	
	private void HandleIntroLaserEnterFrame(int currentFrame)
	{
		// Unsubscribes on the first frame at or past 35, so the beam fires once per animation.
		if(currentFrame >= 35)
		{
			actor.animationController.animator.EnterFrame -= HandleIntroLaserEnterFrame;
			
			StartFiring();
		}
	}
	
	private void HandleLaserFinished(AEAnimator obj)
	{
		actor.animationController.animator.AnimationComplete -= HandleLaserFinished;
		FinishedFiring();
	}

	private void StartFiring()
	{
		// The object is activated before FireLaser, since Unity cannot start coroutines on an
		// inactive GameObject.
		laserSprite.gameObject.SetActive(true);
		
		LaserProjectile script = laserSprite.GetComponent<LaserProjectile>();

		// damageTickInterval becomes the beam's damage interval, so by default the beam ticks
		// every 0.02 seconds for fireDuration seconds.
		script.FireLaser(damage, fireDuration, actor.FacingDirection, knockbackSpeed, damageTickInterval);

		// The offset's x is mirrored by facing: an offset of (40, 10) facing -1 puts the beam at
		// (-40, 10).
		Vector3 newLocation = new Vector3(laserPositionOffset.x * actor.FacingDirection, laserPositionOffset.y);
		laserSprite.transform.localPosition = newLocation;
		
		// The cooldown starts when the beam fires, not when the ability is entered.
		StartCooldown();
	}

	private void FinishedFiring()
	{
		actor.stateMachine.SetAbleToChangeState(true);
		
		((PPGirl)actor).SetJoyStickEnabled(true);
		
		SwipeManager.instance.SwipeOccurred -= HandleSwipeOccurred;
		
		actor.animationController.Play("idle_action");
		parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
	}
	
	private void HandleSwipeOccurred(SwipeResult swipeResult)
	{
		// Only a swipe that starts on this same girl and is mostly horizontal (x part above 0.8 in
		// size) turns the beam; its sign gives the new side, -1 or 1.
		if(allowSwipingToChangeDirection && swipeResult.startedOnPPGirl && swipeResult.ppGirl == (PPGirl)actor && Mathf.Abs(swipeResult.direction.x) > 0.8f)
		{
			int direction = (int)Mathf.Sign(swipeResult.direction.x);
			
			actor.FacingDirection = direction;
			
			Vector3 newLocation = new Vector3(laserPositionOffset.x * actor.FacingDirection, laserPositionOffset.y);
			laserSprite.transform.localPosition = newLocation;
			
			laserSprite.GetComponent<LaserProjectile>().SetLaserDirection(direction);
		}
	}
	
	protected override void ExitBehavior ()
	{
		// Swipe handling ends whichever way the behavior is left.
		SwipeManager.instance.SwipeOccurred -= HandleSwipeOccurred;
	}	
	protected override void UpdateBehavior()
	{
	}
	protected override void LateUpdateBehavior()
	{
	}
}
