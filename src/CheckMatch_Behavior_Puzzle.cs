using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where an enemy's throw or bump ends: if it now stands in a line of three or more enemies of its
/// colour, the whole line is matched, this enemy firing the beam and the others popping in turn;
/// otherwise it goes back to idle. Each matched enemy first takes a match hit (matched damage), so
/// an enemy that needs several matches only loses one.
/// </summary>
public class CheckMatch_Behavior_Puzzle : State
{
	private EnemyActor _actor;
	private GameGridObject _gridObject;

	public CheckMatch_Behavior_Puzzle(EnemyActor actor)
	{
		_actor = actor;
		_gridObject = _actor.GetComponent<GameGridObject>();
	}

	/// <summary>
	/// args[0], the direction the enemy came from, is optional and not needed here.
	/// </summary>
	public override void Enter(params object[] args)
	{
		List<EnemyActor> match = MatchChecker.GetMatch(_gridObject);
		if (match.Count == 0)
		{
			ChangeState(PPGirlAIStateNames.IDLE);
			return;
		}

		// The chain position sets each enemy's delay, so the line pops outward from this enemy.
		int chainPosition = 1;
		for (int i = 0; i < match.Count; i++)
		{
			EnemyActor enemy = match[i];
			string stateName = enemy.puzzleStateMachine.activeStateName;
			if (stateName == PPGirlAIStateNames.MATCH || stateName == PPGirlAIStateNames.MATCH_BEAM || stateName == PPGirlAIStateNames.MATCH_DAMAGED)
			{
				continue;
			}
			string matchState = (enemy == _actor) ? PPGirlAIStateNames.MATCH_BEAM : PPGirlAIStateNames.MATCH;
			enemy.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MATCH_DAMAGED, matchState, chainPosition);
			chainPosition++;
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
