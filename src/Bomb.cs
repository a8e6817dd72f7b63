using UnityEngine;
using System.Collections;

/// <summary>
/// Bomb lying on the stage. In Action mode it waits for the selected heroine to come near and then
/// explodes (its AI behaviors); in Puzzle mode it is caught, thrown and bumped like a heroine and
/// explodes when it hits something (its puzzle states). Detonate sets it off in either mode.
/// </summary>
public class Bomb : Actor
{
	public float damage;

	/// <summary>
	/// The heroine who last caught the bomb; crates broken by its blast are credited to her.
	/// </summary>
	[HideInInspector] public PPGirl PPGThrownBy;

	#region Unity Functions

	protected override void Awake()
	{
		base.Awake();

		_puzzleStateMachine.AddState(PPGirlAIStateNames.SPAWN, new Bomb_State_Spawn(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.IDLE, new Bomb_State_Idle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.CAUGHT, new Bomb_State_Caught(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.THROWN, new Bomb_State_Thrown(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.THROWN_LOOP, new Bomb_State_ThrownLoop(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.BUMP, new Bomb_State_Bump(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.DETONATE, new Bomb_State_Detonate(this));
	}

	/// <summary>
	/// Bombs are pooled. In Puzzle mode the Action spawn behavior is skipped and the puzzle spawn
	/// state is entered instead, at the end of the frame once the spawner has placed the bomb.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();

		PPGThrownBy = null;

		if (GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			StopDelayedBehaviorSwitch();
			StartCoroutine(DelayedPuzzleSpawn());
		}
	}

	protected override void Start()
	{
		base.Start();

		_gameModeManager.GameModeChanged += HandleGameModeChanged;
	}

	void OnDestroy()
	{
		if (_gameModeManager != null)
		{
			_gameModeManager.GameModeChanged -= HandleGameModeChanged;
		}
	}

	#endregion

	#region Public Functions

	/// <summary>
	/// Sets the bomb off: in Puzzle mode through the detonate state (once), in Action mode through
	/// the Attack behavior.
	/// </summary>
	public void Detonate()
	{
		if (GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			if (puzzleStateMachine.activeStateName != PPGirlAIStateNames.DETONATE)
			{
				puzzleStateMachine.ChangeState(PPGirlAIStateNames.DETONATE, PPGThrownBy);
			}
		}
		else
		{
			stateMachine.SwitchToBehavior(AIBehaviorType.Attack);
		}
	}

	#endregion

	#region Private Functions

	IEnumerator DelayedPuzzleSpawn()
	{
		yield return new WaitForEndOfFrame();
		_puzzleStateMachine.ChangeState(PPGirlAIStateNames.SPAWN);
	}

	/// <summary>
	/// A bomb waiting on the stage takes up the idle of the new mode.
	/// </summary>
	void HandleGameModeChanged(GameMode gameMode)
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		if (gameMode == GameMode.Puzzle)
		{
			_puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
		}
		else if (gameMode == GameMode.Action)
		{
			stateMachine.SwitchToBehavior(AIBehaviorType.Idle);
		}
	}

	#endregion
}
