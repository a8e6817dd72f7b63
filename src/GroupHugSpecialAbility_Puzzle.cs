/*
 * Runs the group-hug special ability. Enter locks the state machine, plays the transition
 * animation, adds the GroupHug status effect, plays one of three voice clips and starts the
 * cooldown. When the transition animation completes, the handler unlocks the machine and returns
 * to idle.
 */
using UnityEngine;

public class GroupHugSpecialAbility_Puzzle : StateSpecialAbility
{
	#region Fields and Properties

	private PPGirl ppGirl;
	private int radiusTiles = 2;
	private int healAmount = 3;

	#endregion
		
	public GroupHugSpecialAbility_Puzzle(PPGirl ppGirl)
	{
		this.ppGirl = ppGirl;
		// The turn count set here is replaced in Enter by the Player's adjusted value.
		this.cooldownDuration = 25;
		this.cooldownTurns = 10;
	}

	public override void Enter(params System.Object[] args)
	{
		base.Enter(args);
		// args[0] must be the SpecialAbilityButton that triggered the ability.
		button = (SpecialAbilityButton)args[0];
		// Locked so nothing else can switch state until the transition animation finishes.
		ppGirl.puzzleStateMachine.AbleToChangeState = false;
		ppGirl.animationController.Play("transition",true);
		ppGirl.animationController.animator.AnimationComplete += TransitionAnimationComplete;
		ppGirl.AddStatusEffect (StatusEffectType.GroupHug);
		this.cooldownTurns = Player.instance.GetAdjustedCooldownTurnsForPPGirlAbility ( ppGirl.characterName, SpecialAbilityType.GroupHugSugar );

		// Random.Range with integers excludes the upper bound, giving clip suffix 1, 2 or 3.
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_bubbles_grouphug" + UnityEngine.Random.Range(1,4).ToString(), GFAudioManager.SFX_GROUP);

		StartCooldown();
	}

	public override void Exit()
	{
		// Also unsubscribes here, so the handler cannot fire after the state is left some other
		// way.
		ppGirl.animationController.animator.AnimationComplete -= TransitionAnimationComplete;
	}
	
	private void TransitionAnimationComplete(AEAnimator obj)
	{
		ppGirl.animationController.animator.AnimationComplete -= TransitionAnimationComplete;
		ppGirl.puzzleStateMachine.AbleToChangeState = true;
		ppGirl.animationController.Play( "idle_puzzle" );
		ChangeState(PPGirlAIStateNames.IDLE);
	}

	public override void Update()
	{
		// intentionally empty
	}
	
	public override void LateUpdate()
	{
		// intentionally empty
	}
}
