/*
 * Runs the unicorn horn ability, or goes straight back to Idle if it is on cooldown. Otherwise it
 * starts the cooldown and animations, and after 1 s spawns and activates a pooled UnicornHorn at
 * the actor's position. After 2 more seconds it plays the outro and returns to Idle.
 */
using UnityEngine;
using System.Collections;

public class UnicornHornSpecialAttack : AIBehaviorSpecialAbility {

	private UnicornHorn unicornHorn;

	protected override void EnterBehavior(params object[] parameters){

		if (IsOnCooldown) {
			parentStateMachine.SwitchToBehavior (AIBehaviorType.Idle);
		} else {
			abilityButton = (SpecialAbilityButton)parameters [0];

			CooldownDuration = Player.instance.GetAdjustedCooldownTimeForPPGirlAbility((actor as PPGirl).characterName, SpecialAbilityType.UnicornHorn);
			StartCooldown();

			actor.animationController.Play ("unicorn_horn_intro", true);
			actor.animationController.AddToQueue ("unicorn_horn_loop");

			// Started by name so that ExitBehavior can stop it by name. Leaving before the first
			// second means no horn is spawned.
			StartCoroutine ("DelayStart");

		}
	}

	private IEnumerator DelayStart(){
		
		yield return new WaitForSeconds (1.0f);
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_bubbles_unicornhorn_activate", GFAudioManager.SFX_GROUP);

		UnicornHorn unicornHorn = ObjectPool.GetObjectFromResource<UnicornHorn>("Prefabs/UnicornHorn", actor.transform.position);
		unicornHorn.Activate();

		yield return new WaitForSeconds (2.0f);
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_bubbles_unicornhorn", GFAudioManager.SFX_GROUP);
		actor.animationController.Play ("unicorn_horn_outro", true);
		actor.animationController.AddToQueue ("idle_action");
		parentStateMachine.SwitchToBehavior (AIBehaviorType.Idle);
	}

	protected override void ExitBehavior(){
		StopCoroutine ("DelayStart");
	}

	protected override void UpdateBehavior(){
	}

	protected override void LateUpdateBehavior(){
	}
}
