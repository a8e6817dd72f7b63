/*
 * Resting state in which the character does nothing; each hook is empty and only the character
 * reference is kept.
 */
using UnityEngine;

public class Idle_Behavior_Puzzle : State
{
	private PPGirl _ppGirl;

	public Idle_Behavior_Puzzle ( PPGirl ppGirl )
	{
		_ppGirl = ppGirl;
	}

	public override void Enter( params System.Object[] args )
	{
		// intentionally empty
	}

	public override void Update()
	{
		// intentionally empty
	}

	public override void LateUpdate()
	{
		// intentionally empty
	}

	public override void Exit()
	{
		// intentionally empty
	}
}
