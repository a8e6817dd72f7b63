/*
 * A State whose constructor, Enter, Exit, Update and LateUpdate are all empty, so entering it does
 * nothing.
 */
using UnityEngine;

public class BigBuddyIntroBehavior_Puzzle: State {

	public BigBuddyIntroBehavior_Puzzle() {}
	public override void Enter(params object[] args) {}
	public override void Exit() {}
	public override void Update() {}
	public override void LateUpdate() {}
}
