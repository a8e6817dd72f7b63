/*
 * Dizzy reaction for the Mojo mech. It plays a dizzy animation chosen by whether any fists are
 * still attached, shows a dizzy sprite above the mech and plays hurt sounds. After dizzyDuration
 * seconds it waits for the current animation loop to finish, then switches to Idle. ExitBehavior
 * stops that wait and pools the sprite.
 */
using UnityEngine;
using System.Collections;

public class MojoDizzyBehavior : AIBehavior {

	/// <summary>
	/// Seconds spent dizzy before waiting for a loop end; at 0, the switch to Idle comes at the
	/// first loop completion.
	/// </summary>
	public float dizzyDuration = 0f;

	private MojoMechActor mojo;
	private GameObject dizzyObj;
	private System.Action loopComplete;

	protected override void Start() {
		base.Start();
		mojo = (MojoMechActor)actor;
	}

	protected override void EnterBehavior(params object[] parameters) {
		if (mojo.FistsAttached > 0) {
			actor.animationController.Play("IdleDizzyAction", true);
		} else {
			actor.animationController.Play("HitNoHandsAction", true);
			actor.animationController.AddToQueue("IdleDizzyActionNoHands");
		}
		dizzyObj = ObjectPool.GetObjectFromResource("Prefabs/FX/DizzySpriteCentered", actor.transform.position);
		dizzyObj.transform.parent = actor.transform;
		dizzyObj.transform.localPosition = new Vector3(0f, 150f, 0f);
		dizzyObj.transform.localScale = new Vector3(2.25f, 2.25f, 2.25f);
		dizzyObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
		// One above the mech's sorting order, so the sprite draws in front of it.
		dizzyObj.GetComponentInChildren<AEControllerTk2d>().animator.SetSortingOrder(mojo.animationController.animator.sortingOrder + 1);
		string soundStr = mojo.hurtBigSfx[Random.Range(0, mojo.hurtBigSfx.Length)];
		mojo.PlayVoiceOverSfx("Audio/Sound/" + soundStr);
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_mojo_hitdizzy", GFAudioManager.SFX_GROUP, string.Empty, 1f);
		// Started by name so that ExitBehavior can stop it with StopCoroutine("WaitToExit").
		StartCoroutine("WaitToExit");
	}

	private IEnumerator WaitToExit() {
		float timer = dizzyDuration;
		while(timer > 0) {
			timer -= Time.deltaTime;
			yield return null;
		}
		bool canExit = false;
		// The exit waits for a loop boundary so the dizzy animation is not cut mid-loop. The
		// handler is kept in a field so that ExitBehavior can unsubscribe it if the behavior ends
		// first.
		loopComplete = () => {
			canExit = true;
		};
		actor.animationController.animator.LoopComplete += loopComplete;
		while (!canExit) {
			yield return null;
		}
		if (loopComplete != null) {
			actor.animationController.animator.LoopComplete -= loopComplete;
		}
		parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle);
	}

	protected override void ExitBehavior() {
		this.StopCoroutine("WaitToExit");
		if (loopComplete != null) {
			actor.animationController.animator.LoopComplete -= loopComplete;
		}
		if (dizzyObj != null) {
			ObjectPool.PoolObject(dizzyObj);
		}
	}

	protected override void UpdateBehavior() {}
	protected override void LateUpdateBehavior() {}
}
