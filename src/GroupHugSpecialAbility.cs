/*
 * Runs the Group Hug ability as a short locked state: it plays the transition animation at double
 * speed, applies the GroupHug status effect and starts the cooldown. A coroutine waits out the
 * sped-up clip and then hands control back to Idle. ExitBehavior restores the lock and speed if
 * the state is left another way.
 */
using UnityEngine;
using System.Collections;

public class GroupHugSpecialAbility : AIBehaviorSpecialAbility 
{
	private string Note = "To Change the Properties of Group Hug, search for the GroupHugStatusEffect prefab.";
	
	protected override void EnterBehavior (params object[] parameters)
	{
		abilityButton = (SpecialAbilityButton)parameters[0];
		
		//NOTE: Sound name may change, but need to play the sound before setting AbleToChangeState to false
		//Otherwise the first couple frames are cut off.
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_gui_abilityactivate", GFAudioManager.SFX_GROUP, string.Empty, 1.0f);

		actor.stateMachine.SetAbleToChangeState(false);
		actor.animationController.timeScale = 2;
		actor.animationController.PlayFromFrame("transition", 0, true);
		actor.AddStatusEffect(StatusEffectType.GroupHug);
		
		// Random.Range with int bounds excludes the upper one, so one of three voice lines, 1 to
		// 3, is picked.
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_bubbles_grouphug" + Random.Range(1, 4).ToString(), GFAudioManager.SFX_GROUP, string.Empty, 1.0f);

		CooldownDuration = Player.instance.GetAdjustedCooldownTimeForPPGirlAbility(((PPGirl)actor).characterName, SpecialAbilityType.GroupHug);
		StartCooldown();

		// Started by name so ExitBehavior can stop it with StopCoroutine using the same string.
		StartCoroutine("DelayExit");
	}

	private IEnumerator DelayExit()
	{
		// The real wait is the clip length divided by the speed-up; for example, a 1 second clip
		// at timeScale 2 ends after 0.5 seconds.
		yield return new WaitForSeconds(actor.animationController.GetClipByName("transition").animation.duration / actor.animationController.timeScale);
		
		TransitionAnimationComplete(null);
	}
	
	private void TransitionAnimationComplete(AEAnimator obj)
	{
		actor.stateMachine.SetAbleToChangeState(true);
		actor.animationController.timeScale = 1;
		actor.animationController.Play("idle_action");
		parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
	}
	
	protected override void UpdateBehavior()
	{
	}
	protected override void ExitBehavior()
	{
		StopCoroutine("DelayExit");
		actor.stateMachine.SetAbleToChangeState(true);
		actor.animationController.timeScale = 1;
	}
	protected override void LateUpdateBehavior()
	{
	}
}
