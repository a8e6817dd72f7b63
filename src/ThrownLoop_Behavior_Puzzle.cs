/*
 * Drives a thrown enemy through a grid loop. When the next cell lies past the edge, it asks
 * GameGrid for the cell reached by wrapping, moves there, and keeps stepping until it meets an
 * occupied tile or lands on an empty one. Enter counts the loop, either globally in Simple mode or
 * per source portal otherwise. It then either flies back to the home position first or calls Move
 * at once. Update advances the actor toward destination and calls Move again on arrival, so Move
 * and Update alternate one cell at a time. Move and CheckData can end the loop by handing off to
 * THROWN, CHECK_MATCH, CAUGHT or a bump chain.
 */
using System;
using UnityEngine;

public class ThrownLoop_Behavior_Puzzle : State
{
    private EnemyActor _actor;
    private GameGridObject _gridObject;

    /// <summary>
    /// Grid step that Update passes back to Move on each arrival; Move sets it at its start, and
    /// the wrap branch replaces it with the loop result's direction.
    /// </summary>
    private Point direction;
    /// <summary>
    /// World point that Update moves toward: a tile's world position plus positionOffset scaled per
    /// axis by the grid's offsetMultiplier.
    /// </summary>
    private Vector3 destination;
    /// <summary>
    /// Unit vector taken when destination is set and not recomputed per frame; the arrival test in
    /// Update snaps to destination, so drift cannot carry the actor past it.
    /// </summary>
    private Vector3 worldDirection;
    private int bounceCount;

    public float throwSpeed = 1200f;

    public event Action OnEnterThrownLoop;

    /// <summary>
    /// Portal ID used for CanLoop checks when handing off to THROWN. It is reset to -1 on every
    /// Enter and only looked up outside Simple mode.
    /// </summary>
    private int portalIDFrom = -1;

    /// <summary>
    /// Caches the GameGridObject whose gridPosition and positionOffset every lookup and swap below
    /// reads.
    /// </summary>
    public ThrownLoop_Behavior_Puzzle(EnemyActor actor)
    {
        _actor = actor;
        _gridObject = _actor.GetComponent<GameGridObject>();
    }

    /// <summary>
    /// args[0] must be a Point; it is the direction the loop continues in.
    /// </summary>
    public override void Enter(params object[] args)
    {
        // Paired with RemoveNonIdleState in Exit.
        PuzzleModeController.AddNonIdleState(this);
        if (OnEnterThrownLoop != null)
        {
            OnEnterThrownLoop();
        }
        portalIDFrom = -1;
        // The loop is counted once per entry, before any movement, so the CanLoop checks made at
        // hand-off already include this loop.
        if(GameGrid.instance.loopMode == GameGridLoopMode.Simple)
        {
            PuzzleModeController.CountLoop();
        }
        else
        {
            portalIDFrom = GameGrid.instance.GetPortalIDByPosition(_gridObject.gridPosition);
            PuzzleModeController.CountLoop(portalIDFrom);
        }
        // Away from home, the actor flies back there first, and Update calls Move with args[0] on
        // arrival; at home it moves straight away.
        if (_actor.transform.position != _gridObject.homePosition)
        {
            direction = (Point)args[0];
            destination = _gridObject.homePosition;
            worldDirection = (destination - _actor.transform.position).normalized;
        }
        else
        {
            Move((Point)args[0]);
        }
        _actor.CancelChosenToAct();
    }

    /// <summary>
    /// Looks at the cell one step ahead and acts on its contents. It either sets a new destination
    /// for Update, or changes state, or in the wrap branch moves the object and calls itself again
    /// from the new cell.
    /// </summary>
    private void Move(Point direction)
    {
        this.direction = direction;
        // A null result means the plain step leaves the grid.
        GameGridTileData dataAtGridPosition = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction);
        if (dataAtGridPosition == null)
        {
            // loop
            dataAtGridPosition = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction, true);
            // Still no cell even with wrapping allowed.
            if (dataAtGridPosition == null)
            {
                // A diagonal step keeps only one axis: with x outside the columns, say x = -1, a
                // (1,1) step becomes (1,0); with x inside, it becomes (0,1).
                if (direction.x != 0 && direction.y != 0)
                {
                    if (_gridObject.gridPosition.x < 0 || _gridObject.gridPosition.x >= GameGrid.instance.columns)
                    {
                        direction.y = 0;
                    }
                    else
                    {
                        direction.x = 0;
                    }
                    dataAtGridPosition = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction, true);
                    // The clamped step reached a cell, so move there as a normal wrapped step and
                    // let Update continue.
                    if (dataAtGridPosition != null)
                    {
                        destination = GameGrid.instance.grid.GridToWorldPosition(dataAtGridPosition.gridPosition) + new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
                        worldDirection = (destination - _actor.transform.position).normalized;
                        GameGrid.instance.SwapObjects(_gridObject.gridPosition, dataAtGridPosition.gridPosition, false);
                        return;
                    }
                }
                // The grid gives where the wrap lands and which way to continue. This swap passes
                // true, unlike the others here, and Move runs again from the new cell with that
                // direction.
                GameGridLoopResult loopResult = GameGrid.instance.GetLoopResult(_gridObject.gridPosition, direction);
                GameGrid.instance.SwapObjects(_gridObject.gridPosition, loopResult.position, true);
                Move(loopResult.direction);
                return;
            }
            else
            {
                // The wrapped step found a cell. The grid swap happens now, so the grid holds the
                // object at its target while Update is still animating the flight.
                destination = GameGrid.instance.grid.GridToWorldPosition(dataAtGridPosition.gridPosition) + new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
                worldDirection = (destination - _actor.transform.position).normalized;
                GameGrid.instance.SwapObjects(_gridObject.gridPosition, dataAtGridPosition.gridPosition, false);
            }
        }
        else if (dataAtGridPosition.topObject == null)
        {
            // Empty tile: the object is placed on it and control returns to the normal thrown
            // state, told to reset the loop count when no loop is left (CanLoop false). In portal
            // mode with no portal ID it stays false.
            GameGrid.instance.SwapObjects(_gridObject.gridPosition, dataAtGridPosition.gridPosition, false);
            bool resetLoopCount = false;
            if(GameGrid.instance.loopMode == GameGridLoopMode.Simple)
            {
                resetLoopCount = !PuzzleModeController.CanLoop();
            }
            else
            {
                if(portalIDFrom != -1)
                {
                    resetLoopCount = !PuzzleModeController.CanLoop(portalIDFrom);
                }
            }
            // Args follow the order Thrown_Behavior_Puzzle.Enter reads them: direction,
            // ignoreCornerRule false, bounceCount 0, forceMove false, forceGridPos zero,
            // resetLoopCount.
            ChangeState(PPGirlAIStateNames.THROWN, new object[]
            {
                        direction,
                        false,
                        0,
                        false,
                        Point.zero,
                        resetLoopCount
            });
        }
        else if (dataAtGridPosition.topObject.tag.Equals("Interactable"))
        {
            // The bump chain is walked from its last entry down to index 0. Each BUMP is delayed
            // by bumpDelay times its index, so index 3 waits 3 × bumpDelay and index 0 starts at
            // once.
            BumpCheckResult bump = BumpChecker.GetBump(_gridObject, dataAtGridPosition.topObject, direction);
            if (bump.enemies.Count > 0)
            {
                int lastIndex = bump.enemies.Count - 1;
                for (int i = lastIndex; i >= 0; i--)
                {
                    // Only the last entry may catch, and only when lastTileObject is a Player that
                    // is not dead.
                    if (i == lastIndex && bump.lastTileObject != null && bump.lastTileObject.tag.Equals("Player") &&
                        !bump.lastTileObject.GetComponent<PPGirl>().isDead)
                    {
                        // attack the last puzzle girl as it is a danger tile
                        bump.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, new object[]
						{
							bump.lastTileObject
						});
                    }
                    else if (i == 1 && bump.enemies[i].tag.Equals("Interactable"))
                    {
                        //if the actual colliding object is not an enemy
                        bump.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP, new object[]
						{
							bump.enemies[i].GetComponent<GameGridObject>(),
							bump.directions[i],
							bump.directions[i],
							(GameSettings.instance.bumpDelay * i)
						});
                    }
                    else
                    {
                        bump.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP, new object[]
						{
							_gridObject,
							bump.directions[0],
							bump.directions[i],
							(GameSettings.instance.bumpDelay * i)
						});
                    }
                }
            }
            else
            {
                // Nothing to push, so stop and let CHECK_MATCH resolve the landing.
                ChangeState(PPGirlAIStateNames.CHECK_MATCH, new object[]
				{
					direction
				});
            }
            // Hitting an Interactable ends looping whether or not anything was bumped.
            PuzzleModeController.ResetLoopCount();
        }
        else
        {
            // Any other occupant is resolved by tag in CheckData.
            CheckData(dataAtGridPosition);
        }
    }

    /// <summary>
    /// Resolves a hit on an occupied cell by the occupant: live or dead Player, Enemy, Collectible,
    /// TileEffector, a child of an Enemy, or anything else. The Collectible and TileEffector
    /// branches move onto the cell and continue as THROWN; the others catch, bump, match, die or
    /// stop.
    /// </summary>
    private void CheckData(GameGridTileData data)
    {
        // A live player in the path catches this object.
        if (data.topObject.tag.Equals("Player") && !data.topObject.GetComponent<PPGirl>().isDead)
        {
            ChangeState(PPGirlAIStateNames.CAUGHT, new object[]
			{
				data.topObject
			});
        }
        else if (data.topObject.tag.Equals("Player") && data.topObject.GetComponent<PPGirl>().isDead)
        {
            // A dead player does not catch; it is treated as the start of a bump chain with the
            // same ordering and delays as above.
            BumpCheckResult bump = BumpChecker.GetBump(_gridObject, data.topObject, direction);
            if (bump.enemies.Count > 0)
            {
                int lastIndex = bump.enemies.Count - 1;
                for (int i = lastIndex; i >= 0; i--)
                {
                    if (i == lastIndex && bump.lastTileObject != null && bump.lastTileObject.tag.Equals("Player") &&
                        !bump.lastTileObject.GetComponent<PPGirl>().isDead)
                    {
                        // attack the last puzzle girl as it is a danger tile
                        bump.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, new object[]
						{
							bump.lastTileObject
						});
                    }
                    else
                    {
                        bump.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP, new object[]
						{
							_gridObject,
							bump.directions[0],
							bump.directions[i],
							(GameSettings.instance.bumpDelay * i)
						});
                    }
                }
            }
        }
        else if (data.topObject.tag.Equals("Enemy"))
        {
            EnemyActor enemy = data.topObject.GetComponent<EnemyActor>();
            // A spawning enemy does not block. This object is removed from its cell and added at
            // the enemy's cell rather than swapped, and Update keeps flying.
            if (enemy.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.SPAWN))
            {
                destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition) + new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
                worldDirection = (destination - _actor.transform.position).normalized;
                _gridObject.RemoveFromGrid();
                GameGrid.instance.AddToGrid(_gridObject, data.gridPosition, false, false);
            }
            else if (!GameSettings.instance.bumpBeforeMatch && enemy.colorType.Equals(_actor.colorType) && MatchChecker.IsMatch(_gridObject))
            {
                _actor.animationController.Play("Idle");
                CameraShake.instance.SetPositionIntensity(7f, 7f, 0);
                ChangeState(PPGirlAIStateNames.CHECK_MATCH, new object[]
				{
					direction
				});
                // cancel loops
                PuzzleModeController.ResetLoopCount();
            }
            else
            {
                // A pushable enemy starts a bump chain. Here the catching case also requires the
                // last enemy itself not to be dead.
                if (!data.topObject.isStatic)
                {
                    BumpCheckResult bump = BumpChecker.GetBump(_gridObject, data.topObject, direction);
                    if (bump.enemies.Count > 0)
                    {
                        int lastIndex = bump.enemies.Count - 1;
                        for (int i = lastIndex; i >= 0; i--)
                        {
                            if (i == lastIndex && bump.lastTileObject != null && bump.lastTileObject.tag.Equals("Player") &&
                                !bump.lastTileObject.GetComponent<PPGirl>().isDead && !bump.enemies[i].isDead)
                            {
                                // attack the last puzzle girl as it is a danger tile
                                bump.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, new object[]
								{
									bump.lastTileObject
								});
                            }
                            else
                            {
                                bump.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP, new object[]
								{
									_gridObject,
									bump.directions[0],
									bump.directions[i],
									(GameSettings.instance.bumpDelay * i)
								});
                            }
                        }
                    }
                    else
                    {
                        ChangeState(PPGirlAIStateNames.CHECK_MATCH, new object[]
						{
							direction
						});
                    }
                }
                else
                {
                    // A static enemy kills the thrown actor.
                    _actor.Die(true);
                }
                // cancel loops
                PuzzleModeController.ResetLoopCount();
            }
        }
        else if (data.topObject.tag.Equals("Collectible"))
        {
            // The collectible is taken, and the object swaps into its cell and continues as a
            // normal throw.
            data.topObject.GetComponent<Collectible>().Collect(_actor, null);
            destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition) + new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
            worldDirection = (destination - _actor.transform.position).normalized;
            GameGrid.instance.SwapObjects(_gridObject.gridPosition, data.gridPosition, false);
            // do the thrown state
            bool resetLoopCount = false;
            if(GameGrid.instance.loopMode == GameGridLoopMode.Simple)
            {
                resetLoopCount = !PuzzleModeController.CanLoop();
            }
            else
            {
                if(portalIDFrom != -1)
                {
                    resetLoopCount = !PuzzleModeController.CanLoop(portalIDFrom);
                }
            }
            ChangeState(PPGirlAIStateNames.THROWN, new object[]
			{
				direction,
				false,
				0,
				false,
				Point.zero,
                resetLoopCount
			});
        }
        else if (data.topObject.tag.Equals("TileEffector"))
        {
            // Enters the effector's cell by remove and add, applies the effect, then continues as
            // a normal throw.
            destination = _gridObject.gameGrid.grid.GridToWorldPosition(data.gridPosition) + new Vector3(_gridObject.positionOffset.x * _gridObject.gameGrid.offsetMultiplier.x, _gridObject.positionOffset.y * _gridObject.gameGrid.offsetMultiplier.y);
            worldDirection = (destination - _actor.transform.position).normalized;
            _gridObject.RemoveFromGrid();
            GameGrid.instance.AddToGrid(_gridObject, data.gridPosition, false, false);
            TileEffector tileEffector = data.topObject.GetComponent<TileEffector>();
            if (tileEffector != null)
            {
                tileEffector.AffectActor(_actor);
            }
            // do the thrown state
            bool resetLoopCount = false;
            if(GameGrid.instance.loopMode == GameGridLoopMode.Simple)
            {
                resetLoopCount = !PuzzleModeController.CanLoop();
            }
            else
            {
                if(portalIDFrom != -1)
                {
                    resetLoopCount = !PuzzleModeController.CanLoop(portalIDFrom);
                }
            }
            ChangeState(PPGirlAIStateNames.THROWN, new object[]
			{
				direction,
				false,
				0,
				false,
				Point.zero,
                resetLoopCount
			});
        }
        else if (data.topObject.transform.parent != null && data.topObject.transform.parent.tag.Equals("Enemy"))
        {
            // A static child of an Enemy kills the thrown actor and ends looping.
            if (data.topObject.isStatic)
            {
                _actor.Die(true);
                // cancel loops
                PuzzleModeController.ResetLoopCount();
            }
        }
        else
        {
            // Any other occupant stops the throw for CHECK_MATCH.
            ChangeState(PPGirlAIStateNames.CHECK_MATCH, new object[]
			{
				direction
			});

            // cancel loops
            PuzzleModeController.ResetLoopCount();
        }
    }

    /// <summary>
    /// Step length is throwSpeed times frame time, so 1200 × 1/60 s = 20 units per frame. Any
    /// SuperSpeed effect switches to unscaled time, so a lowered timeScale does not slow the
    /// flight.
    /// </summary>
    public override void Update()
    {
        float distanceToTravel = throwSpeed * Time.deltaTime;
        if(StatusEffectsManager.AnyCharacterHasEffect(StatusEffectType.SuperSpeed))
        {
            distanceToTravel = throwSpeed * Time.unscaledDeltaTime;
        }
        // If this frame's step reaches or passes the target, snap onto it and let Move pick the
        // next cell, so the actor never overshoots.
        if (distanceToTravel >= Vector3.Distance(_actor.transform.position, destination))
        {
            _actor.transform.position = destination;
            Move(direction);
        }
        else
        {
            _actor.transform.position += worldDirection * distanceToTravel;
        }
    }

    public override void LateUpdate()
    {
    }

    /// <summary>
    /// Undoes the AddNonIdleState done in Enter.
    /// </summary>
    public override void Exit()
    {
        PuzzleModeController.RemoveNonIdleState(this);
    }
}
