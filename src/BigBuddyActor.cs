using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The Big Buddy boss: it stands on four tiles (its own and those of its three child grid objects)
/// and jumps off the stage to land on the heroines. In Action mode the enemy AI sends it into its
/// jump; in Puzzle mode it waits its turns (BigBuddyIdleBehavior_Puzzle), then calls in enemies
/// through eye cubes while few are left, or jumps. A jump carries over a flip at the step it was
/// on. Enemies thrown at it stun it, a few times per jump.
/// </summary>
public class BigBuddyActor : EnemyActor
{
	/// <summary>
	/// The steps of the jump attack. COROUNDING is the last step on the ground, where thrown
	/// enemies still reach it.
	/// </summary>
	public enum JumpAttackStage
	{
		None,
		ReadyingJump,
		JumpingUp,
		HoldingAtTop,
		FallingDown,
		Outro,
		COROUNDING = ReadyingJump,
	}

	/// <summary>
	/// Below healthPercentage of its health, Big Buddy calls in enemies while at most
	/// enemyThreshold are left on the stage.
	/// </summary>
	[System.Serializable]
	public class ChargeAttackThresholdData
	{
		public float healthPercentage;
		public int enemyThreshold;
	}

	#region Inspector Properties

	public BigBuddyIdlePuzzleData idlePuzzleData;
	/// <summary>
	/// The three other tiles it stands on, next to its own cell.
	/// </summary>
	public List<GameGridObject> childGameGridObjs = new List<GameGridObject>();
	public TransformOrientationReactor transformReactor;
	/// <summary>
	/// The collider heroines aim their attacks at.
	/// </summary>
	public Collider2D targetingCollider;
	public float damageTakenByThrownEnemy;
	public float damageTakenByMatchBeams;
	public int maxTimesStunned;

	/// <summary>
	/// The enemies its eye cubes bring in, one type picked at random per cube.
	/// </summary>
	public EnemyType[] spawnAttackEnemyTypes;
	public int spawnAttackEnemyCount;

	#endregion

	[HideInInspector]
	public JumpAttackStage jumpAttackStage;

	/// <summary>
	/// The eye cubes on their way to bring in an enemy; each leaves the list when it is done.
	/// </summary>
	[HideInInspector]
	public List<EyeCubeSpawnerBigBuddy> activeEyeCubes = new List<EyeCubeSpawnerBigBuddy>();

	/// <summary>
	/// Stuns in the current jump attack.
	/// </summary>
	public int TimesStunned { get; set; }

	public int MaxTimesStunned
	{
		get { return maxTimesStunned; }
	}

	private Collider2D rootCollider;

	#region Unity Functions

	protected override void Awake()
	{
		base.Awake();

		rootCollider = GetComponent<Collider2D>();

		_puzzleStateMachine.RemoveState(PPGirlAIStateNames.IDLE);
		_puzzleStateMachine.AddState(PPGirlAIStateNames.IDLE, new BigBuddyIdleBehavior_Puzzle(this, idlePuzzleData));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.ATTACKING, new SpawnAttackPuzzle(this));
		_puzzleStateMachine.AddState(PPGirlAIStateNames.CHARGE, new BigBuddyJumpAttackBehavior_Puzzle(this));
	}

	protected override void Start()
	{
		base.Start();

		stateMachine.GetBehavior(AIBehaviorType.Dizzy).onEnter += HandleDizzyEntered;
		stateMachine.GetBehavior(AIBehaviorType.Attack).onExit += HandleAttackExited;

		// The spawner puts it on its own cell; it takes its other three tiles here.
		AddSelfToGrid();
	}

	#endregion

	#region Big Buddy

	/// <summary>
	/// Takes its four tiles around the cell it stands on: its own cell is where its position, less
	/// its grid offset, falls.
	/// </summary>
	public void AddSelfToGrid()
	{
		GameGrid grid = GameGrid.instance;
		Vector3 cellPosition = transform.position - new Vector3(gameGridObject.positionOffset.x * grid.offsetMultiplier.x, gameGridObject.positionOffset.y * grid.offsetMultiplier.y);
		Point cell = grid.grid.WorldToGridPosition(cellPosition);

		grid.AddToGrid(gameGridObject, cell);
		Point[] childOffsets = ChildCellOffsets();
		for (int i = 0; i < childGameGridObjs.Count; i++)
		{
			grid.AddToGrid(childGameGridObjs[i], cell + childOffsets[i]);
		}
	}

	public void RemoveSelfFromGrid()
	{
		PuzzleModeController.instance.RemoveGameGridObject(gameGridObject);
		for (int i = 0; i < childGameGridObjs.Count; i++)
		{
			PuzzleModeController.instance.RemoveGameGridObject(childGameGridObjs[i]);
		}
	}

	/// <summary>
	/// Its other tiles are to the right and below its cell, or to the left and above it when the
	/// device is upside down.
	/// </summary>
	private Point[] ChildCellOffsets()
	{
		if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown)
		{
			return new Point[] { GridDirection.left, GridDirection.upLeft, GridDirection.up };
		}
		return new Point[] { GridDirection.right, GridDirection.downRight, GridDirection.down };
	}

	public void SetTargetingColliderActive(bool active)
	{
		targetingCollider.enabled = active;
	}

	public void SetCounterColliderActive(bool active)
	{
		counterColliderObject.SetActive(active);
	}

	public void SetRootColliderActive(bool active)
	{
		rootCollider.enabled = active;
	}

	private void HandleDizzyEntered(AIBehaviorType behaviorType)
	{
		TimesStunned++;
	}

	/// <summary>
	/// The Action mode jump was its order to act; it is done when the jump is over.
	/// </summary>
	private void HandleAttackExited(AIBehaviorType behaviorType)
	{
		FinishedAllActions();
	}

	#endregion

	#region Enemy Overrides

	/// <summary>
	/// A jump in progress goes on in the new mode at the step it was on; a jump that is landing
	/// ends with the flip. Otherwise it idles in the new mode.
	/// </summary>
	protected override void HandleGameModeChanged(GameMode newGameMode)
	{
		JumpAttackStage stage = jumpAttackStage;
		if (stage > JumpAttackStage.HoldingAtTop)
		{
			stage = JumpAttackStage.None;
		}

		CancelChosenToAct();
		stateMachine.DisableAllBehavior();
		_puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL);
		// Leaving the jump of the old mode reset the stage.
		jumpAttackStage = stage;

		if (newGameMode == GameMode.Puzzle)
		{
			if (stage <= JumpAttackStage.COROUNDING)
			{
				AddSelfToGrid();
			}
			_puzzleStateMachine.ChangeState(stage != JumpAttackStage.None ? PPGirlAIStateNames.CHARGE : PPGirlAIStateNames.IDLE);
		}
		else
		{
			stateMachine.SwitchToBehavior(stage != JumpAttackStage.None ? AIBehaviorType.Attack : AIBehaviorType.Idle, true);
		}
	}

	/// <summary>
	/// Big Buddy takes hits without flinching; only enemies thrown at it stun it.
	/// </summary>
	protected override void DamageTaken(DamageInfo damageInfo)
	{
	}

	/// <summary>
	/// Chosen to act in Action mode, it jumps.
	/// </summary>
	public override void ChosenToAct()
	{
		base.ChosenToAct();
		AlertEnemy();
	}

	public override void AlertEnemy()
	{
		stateMachine.SwitchToBehavior(AIBehaviorType.Attack, true);
	}

	/// <summary>
	/// Its eye cubes bring no one in once it is down, it leaves all four tiles, and its fall wins
	/// the stage.
	/// </summary>
	public override void Die(bool animateDeath)
	{
		foreach (EyeCubeSpawnerBigBuddy eyeCube in activeEyeCubes)
		{
			eyeCube.CancelSpawning();
		}
		RemoveSelfFromGrid();

		base.Die(animateDeath);
		SpawnerManager.instance.StartStageWon();
	}

	/// <summary>
	/// None of its behaviours opens a counter window, and it has no Thrown behaviour.
	/// </summary>
	public override bool CanBeCountered()
	{
		return false;
	}

	public override bool InRangeToAttackPuzzle()
	{
		return false;
	}

	public override void SetUpToTarget(Transform target)
	{
		SetTarget(target);
	}

	/// <summary>
	/// Its landing spot is shown by its shadow, not by danger tiles.
	/// </summary>
	public override void SetDangerTiles(bool isDangerous)
	{
	}

	/// <summary>
	/// Big Buddy only moves by jumping.
	/// </summary>
	public override Point GetMovePositionTowardTarget_Puzzle(Transform target)
	{
		return gameGridObject.gridPosition;
	}

	#endregion

	/// <summary>
	/// Puzzle mode spawn attack: Big Buddy sends spawnAttackEnemyCount eye cubes to free cells, each
	/// bringing in an enemy there, and idles again once the cubes have landed.
	/// </summary>
	private class SpawnAttackPuzzle : State
	{
		private BigBuddyActor bbActor;
		private float endTime;

		public SpawnAttackPuzzle(BigBuddyActor actor)
		{
			bbActor = actor;
		}

		public override void Enter(params object[] args)
		{
			PuzzleModeController.AddNonIdleState(this);
			bbActor.animationController.Play("SpawnAttackPuzzle", true);
			bbActor.animationController.AddToQueue("IdlePuzzle");

			List<Point> freeCells = new List<Point>();
			for (int x = 0; x < GameGrid.instance.columns; x++)
			{
				for (int y = 0; y < GameGrid.instance.rows; y++)
				{
					Point cell = new Point(x, y);
					if (GameGrid.instance.GetObjectAtGridPosition(cell) == null)
					{
						freeCells.Add(cell);
					}
				}
			}

			float longestMove = 0f;
			for (int i = 0; i < bbActor.spawnAttackEnemyCount && freeCells.Count > 0; i++)
			{
				Point cell = freeCells[Random.Range(0, freeCells.Count)];
				freeCells.Remove(cell);

				EnemyType type = bbActor.spawnAttackEnemyTypes[Random.Range(0, bbActor.spawnAttackEnemyTypes.Length)];
				GameObject cubeObj = ObjectPool.GetObjectFromResource("Prefabs/FX/EyeCubeSpawnerBigBuddy", bbActor.animationController.transform.position, true);
				// The cube holds its cell from now on, so nothing else takes it on the way.
				PuzzleModeController.instance.AddGameGridObject(cubeObj.GetComponent<GameGridObject>(), cell.y, cell.x);

				EyeCubeSpawnerBigBuddy cube = cubeObj.GetComponent<EyeCubeSpawnerBigBuddy>();
				// The cubes leave one after the other, each a little slower.
				cube.Initialize(new SpawnObject(type, (Vector2)cell, 1), Mathf.Min(0.1f * i, 0.5f), bbActor);
				longestMove = Mathf.Max(longestMove, cube.MoveTweenDuration);
			}

			endTime = Time.time + longestMove;
		}

		public override void Update()
		{
			if (Time.time >= endTime)
			{
				ChangeState(PPGirlAIStateNames.IDLE);
			}
		}

		public override void LateUpdate()
		{
		}

		public override void Exit()
		{
			PuzzleModeController.RemoveNonIdleState(this);
		}
	}
}
