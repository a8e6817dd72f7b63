using UnityEngine;

/// <summary>
/// A girl's dash in Puzzle mode. She flies tile by tile in the swiped direction, picking up what
/// lies on her way and looping across the grid's edge when allowed, until something stops her: an
/// enemy she then attacks (matrix attack), an interactable she catches, or a wall, another girl or
/// the corner rule, where she simply stops. With forceMove set she flies straight to forceGridPos
/// instead, whatever lies between.
/// </summary>
public class Move_Behavior_Puzzle : State
{
	private PPGirl _ppGirl;
	private GameGridObject _gridObject;

	private Point direction;
	private Vector3 destination;
	private Vector3 worldDirection;

	public float moveSpeed = 1200f;
	public bool forceMove;
	public Point forceGridPos = Point.zero;

	public Move_Behavior_Puzzle(PPGirl ppGirl)
	{
		_ppGirl = ppGirl;
		_gridObject = _ppGirl.GetComponent<GameGridObject>();
	}

	/// <summary>
	/// args[0] is the direction as a Point. It is not used while forceMove is set.
	/// </summary>
	public override void Enter(params object[] args)
	{
		PuzzleModeController.AddNonIdleState(this);
		PuzzleModeController.ResetLoopCount();

		direction = (Point)args[0];
		_ppGirl.animationController.Play("fly_side", true);

		if (forceMove)
		{
			destination = GameGrid.instance.grid.GridToWorldPosition(forceGridPos) + GetOffset();
			worldDirection = (destination - _ppGirl.transform.position).normalized;
			_ppGirl.FacePosition(destination);
		}
		else
		{
			Move(direction);
		}
	}

	/// <summary>
	/// The tile on the far edge of the field where a straight dash leaving the field at from would
	/// come back in, or null when it may not loop there: a diagonal, no loop tile beyond the edge,
	/// something fixed on it, or no loops left.
	/// </summary>
	public static GameGridTileData GetLoopLanding(Point from, Point direction)
	{
		GameGrid gameGrid = GameGrid.instance;
		Point nextPosition = from + direction;
		GameGridTileData loopData = gameGrid.GetDataAtGridPosition(nextPosition, true);
		if (direction.IsDiagonal() || loopData == null || gameGrid.isDataStatic(loopData)
			|| !PuzzleModeController.CanLoop(gameGrid.GetPortalIDByPosition(nextPosition)))
		{
			return null;
		}
		Point landing = new Point((nextPosition.x % gameGrid.columns + gameGrid.columns) % gameGrid.columns,
			(nextPosition.y % gameGrid.rows + gameGrid.rows) % gameGrid.rows);
		return gameGrid.GetDataAtGridPosition(landing);
	}

	private Vector3 GetOffset()
	{
		return new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
	}

	/// <summary>
	/// Decides the next tile of the dash from what lies on it.
	/// </summary>
	private void Move(Point direction)
	{
		this.direction = direction;
		GameGrid gameGrid = GameGrid.instance;
		Point nextPosition = _gridObject.gridPosition + direction;
		GameGridTileData data = gameGrid.GetDataAtGridPosition(nextPosition);

		if (data == null)
		{
			// Off the field: she loops round to the far edge when the grid allows it there, and
			// flies in from beyond that edge.
			data = GetLoopLanding(_gridObject.gridPosition, direction);
			if (data == null || !(data.topObject == null || data.topObject.tag.Equals("Collectible")))
			{
				Stop();
				return;
			}
			PuzzleModeController.CountLoop(gameGrid.GetPortalIDByPosition(nextPosition));
			Vector3 landing = gameGrid.grid.GridToWorldPosition(data.gridPosition) + GetOffset();
			_ppGirl.transform.position = landing - new Vector3(direction.x * gameGrid.grid.tileWidth, -direction.y * gameGrid.grid.tileHeight);
			if (data.topObject != null)
			{
				data.topObject.GetComponent<Collectible>().Collect(_ppGirl, null);
			}
			StepOnto(data);
			return;
		}

		if (MatchChecker.IsCornerRule(_gridObject.gridPosition, direction))
		{
			Stop();
			return;
		}

		GameGridObject topObject = data.topObject;
		if (topObject == null)
		{
			StepOnto(data);
		}
		else if (topObject.tag.Equals("Collectible"))
		{
			topObject.GetComponent<Collectible>().Collect(_ppGirl, null);
			StepOnto(data);
		}
		else if (topObject.tag.Equals("TileEffector"))
		{
			// The effector stays on its tile, so she is stacked on it; a jello tile sends her on in
			// its own direction.
			TileEffector tileEffector = topObject.GetComponent<TileEffector>();
			if (tileEffector is JelloBounceTile)
			{
				this.direction = ((JelloBounceTile)tileEffector).MoveDirection;
			}
			tileEffector.AffectActor(_ppGirl);
			SetDestination(data);
			_gridObject.RemoveFromGrid();
			gameGrid.AddToGrid(_gridObject, data.gridPosition, false, false);
		}
		else if (topObject.tag.Equals("Enemy"))
		{
			EnemyActor enemy = topObject.GetComponent<EnemyActor>();
			if (enemy.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.SPAWN))
			{
				// A puddle still spawning does not block; she passes over it.
				SetDestination(data);
				_gridObject.RemoveFromGrid();
				gameGrid.AddToGrid(_gridObject, data.gridPosition, false, false);
			}
			else if (!topObject.isStatic)
			{
				ChangeState(PPGirlAIStateNames.MATRIX_ATTACK, topObject);
			}
			else
			{
				Stop();
			}
		}
		else if (topObject.tag.Equals("Interactable") && topObject.GetComponent<Actor>() != null
			&& topObject.GetComponent<Actor>().puzzleStateMachine.GetState(PPGirlAIStateNames.CAUGHT) != null)
		{
			// She catches the interactable; its caught state takes over the throw.
			_ppGirl.animationController.Play("idle_puzzle");
			ChangeState(PPGirlAIStateNames.IDLE);
			topObject.GetComponent<Actor>().puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, _gridObject);
		}
		else
		{
			Stop();
		}
	}

	private void SetDestination(GameGridTileData data)
	{
		destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition) + GetOffset();
		worldDirection = (destination - _ppGirl.transform.position).normalized;
		_ppGirl.FacePosition(destination);
	}

	private void StepOnto(GameGridTileData data)
	{
		SetDestination(data);
		GameGrid.instance.SwapObjects(_gridObject.gridPosition, data.gridPosition, false);
	}

	/// <summary>
	/// A dash that killed her ends in FAINT instead of IDLE, as a bump does.
	/// </summary>
	private void Stop()
	{
		if (_ppGirl.isDead)
		{
			ChangeState(PPGirlAIStateNames.FAINT);
			return;
		}
		_ppGirl.animationController.Play("idle_puzzle", true);
		ChangeState(PPGirlAIStateNames.IDLE);
	}

	public override void Update()
	{
		float step = moveSpeed * Time.deltaTime;
		if (StatusEffectsManager.AnyCharacterHasEffect(StatusEffectType.SuperSpeed))
		{
			step = moveSpeed * Time.unscaledDeltaTime;
		}

		if (step >= Vector3.Distance(_ppGirl.transform.position, destination))
		{
			_ppGirl.transform.position = destination;
			if (forceMove)
			{
				GameGrid.instance.SwapObjects(_gridObject.gridPosition, forceGridPos, false);
				Stop();
			}
			else
			{
				Move(direction);
			}
		}
		else
		{
			_ppGirl.transform.position += worldDirection * step;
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
