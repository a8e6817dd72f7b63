/*
 * Resting state for a bomb: on entry it plays the "Idle" animation with the true flag, and it does
 * nothing on update or exit.
 */
using UnityEngine;

public class Bomb_State_Idle: State {
	private Actor			_bomb;
	private GameGridObject	_gridObject;
	
	public Bomb_State_Idle(Actor bomb) {
		_bomb      = bomb;
		_gridObject = _bomb.GetComponent<GameGridObject>();
	}

	public override void Enter(params object[] args) {
		_bomb.animationController.Play( "Idle", true );
	}
	
	public override void Update() {
	}
	
	public override void LateUpdate() {
	}
	
	public override void Exit() {
	}
}
