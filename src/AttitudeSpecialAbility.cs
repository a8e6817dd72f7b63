using UnityEngine;

/// <summary>
/// 
/// General behaviour for ppgirl.. includes over-rides from special abilities
/// </summary>


public class AttitudeSpecialAbility : AIBehaviorSpecialAbility {

	//Internal
	private float timer;
	private bool waitingToActivate;
	private bool effectApplied;			//If the player switches while charging, this makes sure the effect is removed

	//Special ability behavior function
	protected override void Start() {
		base.Start ();
	}
	
	//Can't use constructor for scriptable objects when we use new keyword, so we add this in instead
	protected override void EnterBehavior(params object[] parameters)
	{
		abilityButton = (SpecialAbilityButton)parameters[0];
	
		CooldownDuration = Player.instance.GetAdjustedCooldownTimeForPPGirlAbility(((PPGirl)actor).characterName, SpecialAbilityType.Attitude);
	
		// Swapping and movement stay locked until ApplyEffect or ExitBehavior releases them.
		PPGirlSelector.SetSelectorLocked( true );		//Disables character fast swap
		((PPGirl)actor).SetJoyStickEnabled( false );
		
		actor.stateMachine.SetAbleToChangeState( false );
		actor.animationController.Play( "attitude_activate", true );
		
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_buttercup_attitude" + UnityEngine.Random.Range(1, 3).ToString(), GFAudioManager.SFX_GROUP, string.Empty, 1);
		
		effectApplied = false;
		
		waitingToActivate = true;
		// The effect fires once the activation clip's full duration has passed.
		timer = Time.time + actor.animationController.GetClipByName("attitude_activate").animation.duration;
	}

	//Can't use destructor for scriptable objects... so we do all that cleanup stuff in ExitBehavior
	protected override void ExitBehavior() 
	{	
		PPGirlSelector.SetSelectorLocked( false );
		waitingToActivate = false;
		
		//Failsafe, so if the special ability ends before the actual effect, we do a cleanup
		if (effectApplied == false) {
			ApplyEffect();
		}
		
		// Reset so the next entry starts unapplied.
		effectApplied = false;
	}
	
	
	protected override void UpdateBehavior() {
		if (waitingToActivate) {
			if (Time.time > timer) {
				waitingToActivate = false;
				
				// Applied before re-enabling state changes so the switch to Idle cannot skip the
				// effect.
				ApplyEffect();
				
				actor.stateMachine.SetAbleToChangeState( true );

				actor.animationController.Play( "idle_action", true );

			    parentStateMachine.SwitchToBehavior( AIBehaviorType.Idle );
			}
		}
	}
	
	
	
	/// <summary>
	/// Sets effectApplied first so ExitBehavior, triggered by the switch to Idle, does not apply it
	/// a second time.
	/// </summary>
	private void ApplyEffect() {
		effectApplied = true;
		
		((PPGirl)actor).SetJoyStickEnabled( true );
		actor.AddStatusEffect( StatusEffectType.Attitude ); 
		
		StartCooldown();
	}



	protected override void LateUpdateBehavior() {
		
	}
}
