/*
 * Moves a thrown crate cell by cell along a grid direction at throwSpeed units per second. Enter
 * first sends the crate back to its home position if it is off it; otherwise it calls Move, which
 * looks at the next cell, sets destination and worldDirection, and moves the crate into that cell
 * on the grid, while Update walks toward destination and calls Move again on arrival. Move can end
 * the flight by changing state: a portal loop, a catch by a living player, or breaking open
 * against walls, corners, blockers, active spikes or a bump with no enemies; diagonal throws off
 * the board bounce up to maxBounces times.
 */
using UnityEngine;

public class Crate_State_Thrown : State {
	private Crate actor;
	private GameGridObject gridObject;
	private Point direction;
	private Vector3 destination;
	private Vector3 worldDirection;
	private int bounceCount = 0;

	/// <summary>
	/// Units per second, for both scaled and unscaled movement in Update.
	/// </summary>
	public float throwSpeed = 1200;

	public Crate_State_Thrown (Crate actor) {
		this.actor = actor;
		gridObject = actor.GetComponent<GameGridObject>();
	}

	public override void Enter(params object[] args) {
		PuzzleModeController.AddNonIdleState(this);

        // Off home: fly back to homePosition first, and Update calls Move with the stored
        // direction on arrival; args[1] applies only when Move runs directly from Enter.
        if(actor.transform.position != gridObject.homePosition)
        {
            direction = (Point)args[0];
            destination = gridObject.homePosition;
            worldDirection = (destination - actor.transform.position).normalized;
        }
        else
		    Move((Point)args[0], (args.Length > 1) ? (bool)args[1] : false);
	}

	private void Move(Point direction, bool ignoreCornerRule = false) {
		this.direction = direction;
		// Null data means the next cell is off the board.
		GameGridTileData targetData = GameGrid.instance.GetDataAtGridPosition(gridObject.gridPosition + direction);

		//For grid loop board
		if(targetData == null) {
			targetData = GameGrid.instance.GetDataAtGridPosition(gridObject.gridPosition + direction, true);
			// Off the board, but the lookup with true finds non-static data whose portal allows a
			// loop: swap into it and start a portal loop.
			if(targetData != null && !GameGrid.instance.isDataStatic(targetData) && PuzzleModeController.CanLoop(GameGrid.instance.GetPortalIDByPosition(targetData.gridPosition))) {
				GameGrid.instance.SwapObjects(gridObject.gridPosition, targetData.gridPosition);

				ChangeState(PPGirlAIStateNames.THROWN_LOOP, direction);
			} else if(direction.IsDiagonal() && bounceCount < GameSettings.instance.maxBounces) // For enabling bouncing crate
            {
	            // Each bounce uses one of maxBounces; once bounceCount reaches it, an off-board
	            // diagonal breaks open.
	            bounceCount++;
                Point target = gridObject.gridPosition + direction;
                bool outOfBoundsX = false;
                bool outOfBoundsY = false;

                if(target.x < 0 || target.x >= GameGrid.instance.columns)
                {
                    outOfBoundsX = true;
                }
                if(target.y < 0 || target.y >= GameGrid.instance.rows)
                {
                    outOfBoundsY = true;
                }

                // Example on a 5x5 board: from (0,3) moving (-1,1) the target (-1,4) is out only
                // in x, so x flips to (1,1) and Move retries toward (1,4); from (0,0) moving
                // (-1,-1) both axes are out and the crate breaks.
                if(outOfBoundsX && outOfBoundsY)
                {
                    CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
                    ChangeState(PPGirlAIStateNames.BREAKOPEN);
                }
                else
                {
                    if(outOfBoundsX)
                    {
                        direction.x = -direction.x;
                    }
                    else
                    {
                        direction.y = -direction.y;
                    }
                    Move(direction);
                }
            }
            else
            {
				CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
				ChangeState(PPGirlAIStateNames.BREAKOPEN);
            }
		} else if(targetData.topObject == null) {
			// Lets you move.
			if(!ignoreCornerRule && MatchChecker.IsCornerRule(gridObject.gridPosition, direction)) {
				CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
				ChangeState(PPGirlAIStateNames.BREAKOPEN);
			} else {
				// The cell's world position plus the object's offset scaled per axis by
				// offsetMultiplier.
				destination = GameGrid.instance.grid.GridToWorldPosition(targetData.gridPosition) + new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
				worldDirection = (destination - actor.transform.position).normalized;

				// The grid swap happens now, while the crate is still flying there in Update.
				GameGrid.instance.SwapObjects(gridObject.gridPosition, targetData.gridPosition);
			}
		} else if(!ignoreCornerRule && MatchChecker.IsCornerRule(gridObject.gridPosition, direction)) {
			CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
			ChangeState(PPGirlAIStateNames.BREAKOPEN);
		} else if(targetData.topObject.tag.Equals("Player") && !targetData.topObject.GetComponent<PPGirl>().isDead) {
			// Player Check
			ChangeState(PPGirlAIStateNames.CAUGHT, targetData.topObject);
		} else if(targetData.topObject.tag.Equals("Enemy") || targetData.topObject.tag.Equals("Interactable")) {
			Actor targetActor = targetData.topObject.GetComponent<Actor>();

			// If the enemy is spawning, then just jump in front of it without bumping.
			if(targetActor is EnemyActor && targetActor.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.SPAWN)) {
				destination = GameGrid.instance.grid.GridToWorldPosition(targetData.gridPosition) + new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
				worldDirection = (destination - actor.transform.position).normalized;

				gridObject.RemoveFromGrid();
				// The crate joins the spawning enemy's cell instead of swapping with it.
				GameGrid.instance.AddToGrid(gridObject, targetData.gridPosition, false, false);
			} else if(!GameSettings.instance.bumpBeforeMatch) {
                CameraShake.instance.SetPositionIntensity(7f, 7f, 0);
                ChangeState(PPGirlAIStateNames.BREAKOPEN);
			} else if(targetActor != null && targetActor is BigBuddyActor) {
				CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
				ChangeState(PPGirlAIStateNames.BREAKOPEN);
			} else {
				BumpCheckResult result = BumpChecker.GetBump(gridObject, targetData.topObject, direction);
				if(result.enemies.Count > 0) {
					int lastIndex = result.enemies.Count - 1;

					// Walks the chain from its last entry: the last enemy is caught by a living
					// player behind it if there is one; the others bump with delays of bumpDelay
					// times their index.
					for(int i = lastIndex; i >= 0; i--) {
						if(i == lastIndex && result.lastTileObject != null && result.lastTileObject.tag.Equals("Player") && result.lastTileObject.GetComponent<PPGirl>().isDead == false) {
							result.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, result.lastTileObject);
						} else {
							result.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP, gridObject, result.directions[0], result.directions[i], GameSettings.instance.bumpDelay * i);
						}
					}
				} else {
					CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
					ChangeState(PPGirlAIStateNames.BREAKOPEN);
				}
			}
		} else if(targetData.topObject.tag.Equals("Collectible")) {
			// Collectible Check
			targetData.topObject.GetComponent<Collectible>().Collect(actor, null);

			destination = GameGrid.instance.grid.GridToWorldPosition(targetData.gridPosition) + new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
			worldDirection = (destination - actor.transform.position).normalized;

			GameGrid.instance.SwapObjects(gridObject.gridPosition, targetData.gridPosition);
		} else if(targetData.topObject.tag.Equals("TileEffector")) {
			// TileEffector check
			TileEffector tileEffector = targetData.topObject.GetComponent<TileEffector>();
			bool continueMoving = true;

			// Changes the movement direction.
			if(tileEffector is JelloBounceTile) {
				// Changes the field, so the next Move from Update goes the new way; the crate
				// still lands on this tile first.
				this.direction = ((JelloBounceTile)tileEffector).MoveDirection;
			}
			// Signals that the movement should stop early.
			else if(tileEffector is SpikeTile && ((SpikeTile)tileEffector).SpikesActive) {
				continueMoving = false;
				CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
				ChangeState(PPGirlAIStateNames.BREAKOPEN);
			}

			// Runs even when the spikes have already broken the crate.
			tileEffector.AffectActor(actor);

			if(continueMoving) {
				destination = GameGrid.instance.grid.GridToWorldPosition(targetData.gridPosition) + new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
				worldDirection = (destination - actor.transform.position).normalized;

				gridObject.RemoveFromGrid();
				GameGrid.instance.AddToGrid(gridObject, targetData.gridPosition, false, false);
			}
		} else {
			CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
			ChangeState(PPGirlAIStateNames.BREAKOPEN);
		}
	}

	public override void Update() {
		// Movement
		float distanceToTravel = throwSpeed * Time.deltaTime;

		// Any character with SuperSpeed makes the crate ignore the time scale.
		if(StatusEffectsManager.AnyCharacterHasEffect(StatusEffectType.SuperSpeed)) {
			distanceToTravel = throwSpeed * Time.unscaledDeltaTime;
		}

		// Example: at 60 frames per second a step is 1200 / 60 = 20 units; when the destination is
		// 20 or fewer units away, the crate snaps onto it and the rest of the step is dropped.
		if(distanceToTravel >= Vector3.Distance(actor.transform.position, destination)) {
			actor.transform.position = destination;
			Move(direction);
		} else {
			actor.transform.position += worldDirection * distanceToTravel;
		}
	}

	public override void LateUpdate () {}

	public override void Exit() {
		PuzzleModeController.RemoveNonIdleState(this);
	}
}
