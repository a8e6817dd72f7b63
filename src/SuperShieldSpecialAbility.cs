/*
 * Activates the super shield in a single step on entry. It takes the ability button from the
 * parameters, spawns a pooled shield as a child of the actor, plays sounds and the shield
 * animation, starts the cooldown and returns straight to Idle.
 */
using UnityEngine;

public class SuperShieldSpecialAbility : AIBehaviorSpecialAbility {

	private GameObject shieldObj;


	protected override void Start () {
		base.Start ();
	}

	protected override void EnterBehavior(params object[] parameters){
		abilityButton = (SpecialAbilityButton)parameters [0];

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_gui_abilityactivate", GFAudioManager.SFX_GROUP);
		shieldObj = ObjectPool.GetObjectFromResource ("Prefabs/GameObjects/SupersonicShield", Vector3.zero);
		shieldObj.transform.parent = actor.transform;
		shieldObj.transform.localPosition = new Vector3 (0, 0, 2);
		shieldObj.transform.localRotation = Quaternion.Euler (Vector3.zero);
		shieldObj.GetComponent<SupersonicShield> ().Activate ();

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_ability_shield", GFAudioManager.SFX_GROUP);
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_blossom_supersonicshield_enable", GFAudioManager.SFX_GROUP);
		// Integer Random.Range excludes 3, so voice clip 1 or 2 plays.
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_blossom_shield" + Random.Range (1, 3).ToString(), GFAudioManager.SFX_GROUP);

		// The actor's ReactToDamage is given the spawned shield's Health as its deflect target,
		// which ties damage handling to this shield.
		actor.GetComponent<ReactToDamage> ().SetDeflectTarget (shieldObj.GetComponent<Health>());

		actor.animationController.Play ("shield", true);
		actor.animationController.AddToQueue ("idle_action");

		CooldownDuration = Player.instance.GetAdjustedCooldownTimeForPPGirlAbility ((actor as PPGirl).characterName, SpecialAbilityType.SuperShield);
		StartCooldown ();

		parentStateMachine.SwitchToBehavior (AIBehaviorType.Idle);
	}

	protected override void ExitBehavior(){
	}

	protected override void UpdateBehavior(){
	}

	protected override void LateUpdateBehavior(){
	}
}
