/*
 * Makes a box react to its Health events by animating and driving the ElectricBoxGroup on its
 * parent object. Death spawns an explosion and sound and starts a group-wide cooldown, while
 * ordinary damage only blinks the group off; while the group is on cooldown, the box ignores both
 * events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ElectricBox : Actor {
	public Animator animator;
	public Renderer mesh;
	ElectricBoxGroup electricBoxGroup;
	public EnemyColor colorType;
	/// <summary>
	/// Runs as a coroutine so that Health is looked up and subscribed only after the end of the
	/// first frame. The parent object must carry an ElectricBoxGroup.
	/// </summary>
	IEnumerator Start () {

		base.Start();

		electricBoxGroup = transform.parent.gameObject.GetComponent<ElectricBoxGroup>();
		yield return new WaitForEndOfFrame();
		if(health == null){
			health = GetComponent<Health>();
		}
		health.onDamageTaken += OnDamageTaken;
		health.onDeath += OnDeath;

		// Any group color other than these three leaves colorType at its inspector value.
		if(electricBoxGroup.color == ElectricBoxGroup.BoxColor.Purple){
			colorType = EnemyColor.Purple;
		}
		if(electricBoxGroup.color == ElectricBoxGroup.BoxColor.Yellow){
			colorType = EnemyColor.Yellow;
		}
		if(electricBoxGroup.color == ElectricBoxGroup.BoxColor.Orange){
			colorType = EnemyColor.Orange;
		}
	}
	void OnDeath(){
		if(!electricBoxGroup.IsOnCooldown){
			ObjectPool.GetObjectFromResource("Prefabs/FX/ExplosionGeneric",transform.position + new Vector3(0f,0f,-65f),true);
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_items_bombexplode",GFAudioManager.SFX_GROUP,string.Empty,2f);
			animator.Play("ElectricBox_Bump");
			// Once the cooldown starts, further deaths or hits on boxes of this group are ignored.
			electricBoxGroup.StartGroupCooldown();
		}
	}
	void OnDamageTaken(DamageInfo damageInfo){

		if(!electricBoxGroup.IsOnCooldown){
			animator.Play("ElectricBox_Bump");
			electricBoxGroup.BlinkOff ();
		}

	}
}
