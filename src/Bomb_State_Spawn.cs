/*
 * Plays the bomb's "Spawn" animation on entry and listens for the animator's completion event. The
 * handler unsubscribes itself before switching the puzzle state machine to IDLE, so each entry
 * triggers exactly one transition.
 */
using UnityEngine;

public class Bomb_State_Spawn: State {
	private Actor			_bomb;
	private GameGridObject	_gridObject;
	
	public Bomb_State_Spawn(Actor bomb) {
		_bomb      = bomb;
		_gridObject = _bomb.GetComponent<GameGridObject>();
	}

	public override void Enter(params object[] args) {
		_bomb.animationController.Play( "Spawn", true );
		_bomb.animationController.animator.AnimationComplete += HandleAnimationComplete;
	}

	private void HandleAnimationComplete(AEAnimator obj) {
		_bomb.animationController.animator.AnimationComplete -= HandleAnimationComplete;
		_bomb.puzzleStateMachine.ChangeState( PPGirlAIStateNames.IDLE );
	}
	
	public override void Update() {
	}
	
	public override void LateUpdate() {
	}
	
	public override void Exit() {
	}
}
