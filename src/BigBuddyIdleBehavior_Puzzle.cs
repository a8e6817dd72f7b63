using UnityEngine;
using System.Collections.Generic;

public class BigBuddyIdleBehavior_Puzzle : State {

	private BigBuddyIdlePuzzleData idleData;
	private BigBuddyActor bbActor;
	/// <summary>
	/// Counts enemy turns since Enter; reset on every entry.
	/// </summary>
	private int turnCounter = 0;
	
	public BigBuddyIdleBehavior_Puzzle(BigBuddyActor actor, BigBuddyIdlePuzzleData newIdleData) {
		bbActor = actor;
		idleData = newIdleData;
	}
	
	public override void Enter(params object[] args) {
		// Unsubscribed in Exit, so each Enter must be paired with an Exit or the handler runs
		// twice.
		TurnController.instance.onEnemyTurn += HandleOnEnemyTurn;
		turnCounter = 0;
	}

	private void HandleOnEnemyTurn() {
		turnCounter++;
		// Stays true on every later turn until the state changes, so an attack is chosen each turn
		// once the cooldown is reached; a cooldown of 0 never attacks.
		if (idleData.attackTurnCooldown > 0 && turnCounter >= idleData.attackTurnCooldown) {
			// Default enemy count when no threshold applies; 2 sits above any health fraction, so
			// the first match is always taken.
			int turnThreshold = 3;
			float currentThresholdPercentageDiff = 2f;
			foreach (BigBuddyActor.ChargeAttackThresholdData earlierTransitionData in idleData.spawnAttackEnemyThreshold) {
				// Example: at 300/1000 health (0.3), entries at 0.5 and 0.25 give 0.5, since 0.25
				// is not above 0.3.
				if (bbActor.health.CurrentHealth/bbActor.health.MaxHealth < earlierTransitionData.healthPercentage 
				    && earlierTransitionData.healthPercentage < currentThresholdPercentageDiff) {
					currentThresholdPercentageDiff = earlierTransitionData.healthPercentage;
					turnThreshold = earlierTransitionData.enemyThreshold;
				}
			}

			// Few enough enemies means a direct attack; otherwise the boss charges.
			if (SpawnerManager.instance.enemies.Count <= turnThreshold) {
				ChangeState(PPGirlAIStateNames.ATTACKING);
			} else {
				ChangeState(PPGirlAIStateNames.CHARGE);
			}
		}
	}

	public void ForceAttackNextTurn() {
		turnCounter = idleData.attackTurnCooldown;
	}

	public override void Exit() {
		TurnController.instance.onEnemyTurn -= HandleOnEnemyTurn;
	}
	
	/// <summary>
	/// Runs every frame, so with one enemy or none the next enemy turn triggers an attack, unless
	/// a cooldown of 0 turns attacks off.
	/// </summary>
	public override void Update() {
		// force attack next turn if only 1 enemy left
		if (SpawnerManager.instance.enemies.Count <= 1) {
			ForceAttackNextTurn();
		}
	}
	
	public override void LateUpdate() {}
}
