/*
 * An empty crate state: Enter, Update, LateUpdate and Exit do nothing, and the cached grid object
 * is never read.
 */
using UnityEngine;
using DG.Tweening;

public class Crate_State_Idle : State {
	private Crate actor;
	private GameGridObject gridObject;

	public Crate_State_Idle (Crate bomb) {
		actor = bomb;
		gridObject = actor.GetComponent<GameGridObject>();
	}

	public override void Enter(params object[] args) {
	}

	public override void Update() {}

	public override void LateUpdate() {}

	public override void Exit() {
	}
}
