/*
 * Drives a thrown crate across the puzzle grid one tile at a time until something on a tile ends
 * the throw. Enter either sends the crate back to its grid home position first or picks the first
 * tile at once. Update then moves it toward destination and, on each arrival, calls Move to choose
 * the next tile. Move updates the grid, sets destination and worldDirection for Update, or hands
 * off to another state. The state stays registered as non-idle with PuzzleModeController from
 * Enter to Exit.
 */
using UnityEngine;

public class Crate_State_ThrownLoop : State
{
	Crate actor;
	GameGridObject gridObject;

	Point direction;
	Vector3 destination;
	Vector3 worldDirection;
	int bounceCount;

	/// <summary>
	/// Speed in world units per second: at a 0.016 s frame the crate moves 1200 * 0.016 = 19.2
	/// units.
	/// </summary>
	public float throwSpeed = 1200.000f;

	public Crate_State_ThrownLoop(Crate actor)
	{
		this.actor = actor;
		gridObject = actor.GetComponent<GameGridObject>();
	}

	public override void Enter(params object[] args)
	{
		PuzzleModeController.AddNonIdleState(this);
		PuzzleModeController.CountLoop();

		// A crate away from its home position first travels back to it, and Update calls Move with
		// the stored direction once it arrives.
		if (actor.transform.position != gridObject.homePosition)
		{
			direction = (Point)args[0];
			destination = gridObject.homePosition;
			worldDirection = (destination - actor.transform.position).normalized;
		}
		else
		{
			Move((Point)args[0]);
		}
	}

	public override void Update()
	{
		var deltaPosition = throwSpeed * Time.deltaTime;

		// While any character has SuperSpeed the step uses unscaled time, so a reduced
		// Time.timeScale does not slow the crate.
		if (StatusEffectsManager.AnyCharacterHasEffect(StatusEffectType.SuperSpeed))
		{
			deltaPosition = throwSpeed * Time.unscaledDeltaTime;
		}

		// Snapping when the step would reach or pass the destination prevents overshoot; Move then
		// picks the next tile, so the throw repeats frame after frame until a ChangeState ends it.
		if (deltaPosition >= Vector3.Distance(actor.transform.position, destination))
		{
			actor.transform.position = destination;
			Move(direction);
		} else
		{
			actor.transform.position += worldDirection * deltaPosition;
		}
	}

	public override void LateUpdate()
	{

	}

	public override void Exit()
	{
		PuzzleModeController.RemoveNonIdleState(this);
	}

	/// <summary>
	/// A null result from the plain lookup means the step leaves the normal tiles, so the lookup is
	/// retried with the true flag before falling back to the grid's loop result.
	/// </summary>
	private void Move(Point direction)
	{
		this.direction = direction;
		var data = GameGrid.instance.GetDataAtGridPosition(gridObject.gridPosition + direction);

		if (data == null)
		{
			data = GameGrid.instance.GetDataAtGridPosition(gridObject.gridPosition + direction, true);

			if (data == null)
			{
				if (direction.IsDiagonal())
				{
					// For a diagonal step one component is dropped: a crate outside the column
					// range keeps x and drops y, otherwise it keeps y and drops x, and the
					// straightened step is tried once more.
					if (gridObject.gridPosition.x < 0 || gridObject.gridPosition.x >= GameGrid.instance.columns) direction.y = 0;
					else direction.x = 0;

					data = GameGrid.instance.GetDataAtGridPosition(gridObject.gridPosition + direction, true);

					if (data != null)
					{
						destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition)
									+ new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
											  gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
						worldDirection = (destination - actor.transform.position).normalized;

						GameGrid.instance.SwapObjects(gridObject.gridPosition, data.gridPosition);
						return;
					}
				}

				// Still no tile: the grid reports a new position and direction, the crate is
				// swapped there, and Move recurses so the following tile sets the destination.
				GameGridLoopResult loopResult = GameGrid.instance.GetLoopResult(gridObject.gridPosition, direction);
				GameGrid.instance.SwapObjects(gridObject.gridPosition, loopResult.position, true);

				Move(loopResult.direction);

				return;
			} else
			{
				// Destination is the tile's world position plus the object's offset scaled by the
				// grid's multiplier, the same formula used in each branch that keeps the crate
				// flying.
				destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition)
	                    + new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
	                                  gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
				worldDirection = (destination - actor.transform.position).normalized;

				GameGrid.instance.SwapObjects(gridObject.gridPosition, data.gridPosition);
			}
		} else if (data.topObject == null)
		{
			GameGrid.instance.SwapObjects(gridObject.gridPosition, data.gridPosition);

			// An empty tile hands the crate to THROWN with the same direction after the grid swap.
			ChangeState(PPGirlAIStateNames.THROWN, direction);
		} else if (data.topObject.tag.Equals("Player") && !data.topObject.GetComponent<PPGirl>().isDead)
		{
			ChangeState(PPGirlAIStateNames.CAUGHT, data.topObject);
		} else if (data.topObject.tag.Equals("Enemy"))
		{
			var enemy = data.topObject.GetComponent<EnemyActor>();

			// A spawning enemy does not stop the crate; it moves onto that tile without a swap.
			if (enemy.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.SPAWN))
			{
				destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition)
	                    + new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
	                                  gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);

				worldDirection = (destination - actor.transform.position).normalized;

				gridObject.RemoveFromGrid();
				GameGrid.instance.AddToGrid(gridObject, data.gridPosition);
			} else if (!GameSettings.instance.bumpBeforeMatch)
			{
				CameraShake.instance.SetPositionIntensity(7f, 7f);
				ChangeState(PPGirlAIStateNames.BREAKOPEN);
			} else
			{
				var bumpCheckResult = BumpChecker.GetBump(gridObject, data.topObject, direction);

				if (bumpCheckResult.enemies.Count > 0)
				{
					// Enemies are walked from last to first; only the last may be caught by a
					// living player on lastTileObject, and the rest are bumped with delay
					// bumpDelay * i, so three enemies get 2, 1 and 0 times bumpDelay.
					var cachedIndex = bumpCheckResult.enemies.Count - 1;
					for (var i = cachedIndex; i >= 0; i--)
					{
						if (i == cachedIndex && bumpCheckResult.lastTileObject != null && bumpCheckResult.lastTileObject.tag.Equals("Player") && !bumpCheckResult.lastTileObject.GetComponent<PPGirl>().isDead)
						{
							bumpCheckResult.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, bumpCheckResult.lastTileObject);
						} else
						{
							bumpCheckResult.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP,
							                                                          gridObject,
							                                                          bumpCheckResult.directions[0],
							                                                          bumpCheckResult.directions[i],
							                                                          GameSettings.instance.bumpDelay * i);
						}
					}
				} else
				{
					ChangeState(PPGirlAIStateNames.BREAKOPEN);
				}
			}
		} else if (data.topObject.tag.Equals("Collectible"))
		{
			// Collectibles are picked up and the crate keeps flying through their tile.
			data.topObject.GetComponent<Collectible>().Collect(actor);
			destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition)
									+ new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
											  	  gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
			worldDirection = (destination - actor.transform.position).normalized;

			GameGrid.instance.SwapObjects(gridObject.gridPosition, data.gridPosition);
		} else if (data.topObject.tag.Equals("TileEffector"))
		{
			destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition)
	                    + new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
	                                  gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);

			worldDirection = (destination - actor.transform.position).normalized;

			var tileEffect = data.topObject.GetComponent<TileEffector>();
			tileEffect.AffectActor(actor);

			gridObject.RemoveFromGrid();
			GameGrid.instance.AddToGrid(gridObject, data.gridPosition);
		} else if (data.topObject.transform.parent != null && data.topObject.transform.parent.tag.Equals("Enemy"))
		{
			// A child of an enemy stops the crate only when static; otherwise no new destination
			// is set.
			if (data.topObject.isStatic) ChangeState(PPGirlAIStateNames.BREAKOPEN);
		} else
		{
			ChangeState(PPGirlAIStateNames.BREAKOPEN);
		}
	}
}
