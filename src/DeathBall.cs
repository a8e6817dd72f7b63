using UnityEngine;

/// <summary>
/// The ball Buttercup throws with her Death Ball ability. It only lives on the puzzle grid: its
/// puzzle states fly it across the grid, let the girls catch it and bring it back to her.
/// </summary>
public class DeathBall : Actor
{
	protected override void Awake()
	{
		base.Awake();

		_puzzleStateMachine.AddState(PPGirlAIStateNames.THROWN, new DeathBall_State_Thrown(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.THROWN_LOOP, new DeathBall_State_ThrownLoop(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.CAUGHT, new DeathBall_State_Caught(this));
	}

	/// <summary>
	/// The ball has no Action-mode behaviors, so the default behavior switch is not wanted.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		StopDelayedBehaviorSwitch();
	}
}
