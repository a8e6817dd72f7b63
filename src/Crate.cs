using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Wooden crate lying on the stage. In Puzzle mode it is caught, thrown and bumped and breaks
/// open when it hits something (its puzzle states); in Action mode it breaks when its health runs
/// out. Breaking drops one item picked at random from collectibleTypes.
/// </summary>
public class Crate : Actor
{
	/// <summary>
	/// The whole crate as drawn; hidden while the broken pieces show.
	/// </summary>
	public GameObject crateModel;

	/// <summary>
	/// Prefab of the broken pieces that replace the crate when it breaks.
	/// </summary>
	public GameObject brokenCrateObj;

	/// <summary>
	/// The items the crate may hold; one of them drops when it breaks.
	/// </summary>
	public List<CollectibleType> collectibleTypes = new List<CollectibleType>();

	/// <summary>
	/// The heroine who last caught the crate, or whose bomb broke it.
	/// </summary>
	[HideInInspector] public PPGirl PPGThrownBy;

	#region Unity Functions

	protected override void Awake()
	{
		base.Awake();

		_puzzleStateMachine.AddState(PPGirlAIStateNames.SPAWN, new Crate_State_Spawn(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.IDLE, new Crate_State_Idle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.CAUGHT, new Crate_State_Caught(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.THROWN, new Crate_State_Thrown(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.THROWN_LOOP, new Crate_State_ThrownLoop(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.BUMP, new Crate_State_Bump(this));
		// A thrown enemy that cannot push the crate sets it off as it would a bomb: it breaks.
		Crate_State_Break breakState = new Crate_State_Break(this);
		_puzzleStateMachine.AddState(PPGirlAIStateNames.BREAKOPEN, breakState);
		_puzzleStateMachine.AddState(PPGirlAIStateNames.DETONATE, breakState);
	}

	/// <summary>
	/// Crates are pooled, so a reused crate is whole again. In Puzzle mode the Action spawn
	/// behavior is skipped and the puzzle spawn state drops the crate instead, at the end of the
	/// frame once the spawner has placed it.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();

		PPGThrownBy = null;

		health.Revive();

		if (GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			StopDelayedBehaviorSwitch();
			StartCoroutine(DelayedPuzzleSpawn());
		}
	}

	protected override void Start()
	{
		base.Start();

		health.onDeath += HandleDeath;
		_gameModeManager.GameModeChanged += HandleGameModeChanged;
	}

	#endregion

	#region Public Functions

	/// <summary>
	/// Drops one item picked at random from collectibleTypes onto the crate's cell, which the
	/// breaking crate has already left.
	/// </summary>
	public void CreateCollectibles()
	{
		if (collectibleTypes.Count == 0)
		{
			return;
		}

		CollectibleType itemType = collectibleTypes[Random.Range(0, collectibleTypes.Count)];

		Point gridPos = GameGrid.instance.grid.WorldToGridPosition(transform.position);
		SpawnerManager.Create(new SpawnObject(itemType, new Vector2(gridPos.x, gridPos.y)));
	}

	public override void SetSortingOrder(int sortingOrder)
	{
		crateModel.GetComponent<Renderer>().sortingOrder = sortingOrder;
	}

	#endregion

	#region Private Functions

	IEnumerator DelayedPuzzleSpawn()
	{
		yield return new WaitForEndOfFrame();
		_puzzleStateMachine.ChangeState(PPGirlAIStateNames.SPAWN);
	}

	/// <summary>
	/// A crate dropped in Puzzle mode never ran its Action spawn behavior; in Action mode it takes
	/// up the idle, so hits count.
	/// </summary>
	void HandleGameModeChanged(GameMode gameMode)
	{
		if (gameMode == GameMode.Action && gameObject.activeInHierarchy)
		{
			stateMachine.SwitchToBehavior(AIBehaviorType.Idle);
		}
	}

	/// <summary>
	/// A crate whose health runs out breaks open like one broken in Puzzle mode.
	/// </summary>
	void HandleDeath()
	{
		_puzzleStateMachine.ChangeState(PPGirlAIStateNames.BREAKOPEN);
	}

	#endregion
}
