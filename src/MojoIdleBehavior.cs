/*
 * Keeps the boss idle until both fists are attached, then picks its next attack after a one-second
 * wait, unless it was entered in end-game mode.
 */
using UnityEngine;

public class MojoIdleBehavior : AIBehavior {

	private MojoMechActor mojo;
	private bool endGame;
	private float attackTimer;
	private bool attackTimerActive;

	protected override void Start() {
		base.Start();
		mojo = (MojoMechActor)actor;
	}

	protected override void EnterBehavior(params object[] parameters) {
		actor.animationController.Play(mojo.GetMojoIdleAnimation());
		attackTimerActive = false;

		endGame = false;
		// An optional first parameter of true sets end-game mode, which blocks the timer from ever
		// arming.
		if(parameters.Length > 0) {
			endGame = (bool) parameters[0];
		}
	}
	
	protected override void ExitBehavior() {
		attackTimerActive = false;
	}

	protected override void UpdateBehavior() {
		if(mojo.FistsAttached >= 2 && !attackTimerActive && !endGame) {
			attackTimer = Time.time + 1f;
			attackTimerActive = true;
		}

		if(attackTimerActive && Time.time > attackTimer) {
			// About 60% of picks are ProjectileAttack and the rest are Attack.
			AIBehaviorType nextAttackType = (Random.value <= 0.6f) ? AIBehaviorType.ProjectileAttack : AIBehaviorType.Attack;
			actor.stateMachine.SwitchToBehavior(nextAttackType, true);
		}
	}

	protected override void LateUpdateBehavior() {
		
	}
}
