using UnityEngine;

/// <summary>
/// An enemy thrown or bumped into a girl: she catches it in a matrix attack (which takes it off
/// the grid into her hands), and it waits there until her throw sends it flying again. A girl who
/// cannot take it lets it drop, and it checks for a match where it stands.
/// </summary>
public class Caught_Behavior_Puzzle : State
{
	private EnemyActor _actor;
	private GameGridObject _gridObject;

	public Caught_Behavior_Puzzle(EnemyActor actor)
	{
		_actor = actor;
		_gridObject = _actor.GetComponent<GameGridObject>();
	}

	/// <summary>
	/// args[0] is the GameGridObject of the girl who catches it, on the next tile.
	/// </summary>
	public override void Enter(params object[] args)
	{
		PPGirl ppGirl = (args[0] as GameGridObject).GetComponent<PPGirl>();
		_actor.CancelChosenToAct();
		ppGirl.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MATRIX_ATTACK, _gridObject);
		if (!ppGirl.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MATRIX_ATTACK))
		{
			ChangeState(PPGirlAIStateNames.CHECK_MATCH, _gridObject.gridPosition - ppGirl.GetComponent<GameGridObject>().gridPosition);
		}
	}

	public override void Update()
	{
	}

	public override void LateUpdate()
	{
	}

	public override void Exit()
	{
	}
}
