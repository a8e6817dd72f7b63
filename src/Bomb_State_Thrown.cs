/*
 * Moves a thrown bomb or missile across the puzzle grid one cell at a time. At each cell it
 * decides whether the actor keeps flying, bounces, loops, collects, triggers a tile, bumps enemies
 * or detonates. Enter may first send the actor back to its home position. After that, Update
 * slides the actor toward destination and calls Move on arrival. Move picks the next cell and
 * updates destination, worldDirection and the grid. The state is registered as non-idle with
 * PuzzleModeController from Enter until Exit, and wrapping off the grid hands control to
 * THROWN_LOOP with the current direction.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class Bomb_State_Thrown : State 
{
    private Actor _actor;
    private GameGridObject _gridObject;
    /// <summary>
    /// Grid step used by each Move call. Update passes it to the next Move, so any change here (a
    /// bounce or a jello tile) steers every later cell of the throw.
    /// </summary>
    private Point direction;

    /// <summary>
    /// World point the actor is sliding toward. Update snaps to it and calls Move once it lies
    /// within one frame's travel.
    /// </summary>
    private Vector3 destination;
    private Vector3 worldDirection;
    /// <summary>
    /// Diagonal border bounces taken by this state instance, compared against
    /// GameSettings.instance.maxBounces.
    /// </summary>
    private int bounceCount;
    public float throwSpeed = 1200f;

    public Bomb_State_Thrown(Actor actor) 
    {
	    _actor = actor;
        _gridObject = _actor.GetComponent<GameGridObject>();
    }
	
    public override void Enter(params object[] args) 
    {
        PuzzleModeController.AddNonIdleState(this);

        // An actor away from its home position first slides back there. In that case args[0] is
        // only stored, and Move runs from Update once the home position is reached.
        if(_actor.transform.position != _gridObject.homePosition)
        {
            direction = (Point)args[0];
            destination = _gridObject.homePosition;
            worldDirection = (destination - _actor.transform.position).normalized;
        }
        else
        {
            // args[0] must be a Point. An optional bool in args[1] skips the corner rule, but only
            // for this first step, because Update calls Move without it.
            Move((Point)args[0], args.Length > 1 ? (bool)args[1] : false);
        }

        // An actor that is inactive in the hierarchy leaves for IDLE right after the setup above.
        if(!_actor.gameObject.activeInHierarchy)
        {
            ChangeState(PPGirlAIStateNames.IDLE);
        }
    }

    void Move(Point direction, bool ignoreCornerRule = false)
    {
        this.direction = direction;
        // Looks up the neighbouring cell. A null result means the cell is outside the normal grid
        // lookup.
        GameGridTileData destinationData = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction);

        if(_actor is MojoMissileActor)
        {
            // Atan2 of the current worldDirection gives the z rotation in degrees. For example,
            // (0,1) gives 90 and (-1,0) gives 180.
            float rotationAngle = Mathf.Atan2(worldDirection.y, worldDirection.x) * Mathf.Rad2Deg;
            _actor.transform.localRotation = Quaternion.Euler(0f, 0f, rotationAngle);
        }
       
        //Out of bounds
        if(destinationData == null)
        {
            // Retries the lookup with the extra true argument. Looping needs three things: a found
            // cell, that cell not being static, and PuzzleModeController.CanLoop accepting its
            // portal ID.
            destinationData = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction, true);
            //if looping is enabled for the level, and this grid position from the out of bounds position is not a static tile, loop actor
            if(destinationData != null && !GameGrid.instance.isDataStatic(destinationData) && PuzzleModeController.CanLoop(GameGrid.instance.GetPortalIDByPosition(destinationData.gridPosition)))
            {
                // Swaps into the wrapped cell and hands the same direction to THROWN_LOOP. The
                // return stops this state from also bouncing or detonating.
                GameGrid.instance.SwapObjects(_gridObject.gridPosition, destinationData.gridPosition);
                ChangeState(PPGirlAIStateNames.THROWN_LOOP, direction);
                return;
            }

            //no loop, plays bounce animation if the diagonal direction is one valid direction

	        if(direction.IsDiagonal() && bounceCount < GameSettings.instance.maxBounces)
	        {
		        // Only diagonal throws bounce, and at most maxBounces times. Straight throws off
		        // the edge, and diagonal ones past the limit, take the else branch and detonate.
		        bounceCount++;
                Point actorDestinationGridPosition = (_gridObject.gridPosition + direction);
                bool collidedWithXBorder = false;
                bool collidedWithYBorder = false;

                int columns = GameGrid.instance.columns;
                int rows = GameGrid.instance.rows;

                //for x direction
                if (actorDestinationGridPosition.x < 0 || actorDestinationGridPosition.x >= columns)
                {
                    collidedWithXBorder = true;
                }

                //for y direction
                if (actorDestinationGridPosition.y < 0 || actorDestinationGridPosition.y >= rows)
                {
                    collidedWithYBorder = true;
                }

                //if collided with x and y borders, it means it hit the corner of the borders, diagonally
                //just set to detonate and return
                if(collidedWithXBorder && collidedWithYBorder)
                {
                    CameraShake.instance.SetPositionIntensity((Vector3)direction * 6f);
                    ChangeState(PPGirlAIStateNames.DETONATE);
                    return;
                }
                //else set direction, and move again
                else if (collidedWithXBorder)
                {
                    direction.x = -direction.x;
                }
                else
                {
                    direction.y = -direction.y;
                }

		        // The reflected direction goes back through the same checks at once, so a blocked
		        // or off-grid reflection is handled immediately. The corner rule is not skipped on
		        // this call.
		        Move(direction);
	        }
            else
            {
                // Shake strength is the step cast to Vector3 times 6, the same pattern used by
                // most detonations here.
                CameraShake.instance.SetPositionIntensity((Vector3)direction * 6f);
                ChangeState(PPGirlAIStateNames.DETONATE);
            }
            return;
        }

        //nothing is in the way
        if(destinationData.topObject == null)
        {
            //if corner rule does not ignore and does not pass corner rule
            if(!ignoreCornerRule && MatchChecker.IsCornerRule(_gridObject.gridPosition, direction))
            {
                CameraShake.instance.SetPositionIntensity((Vector3)direction * 6f);
                ChangeState(PPGirlAIStateNames.DETONATE);
            }
            else
            {
	            // The target is the cell's world position plus positionOffset scaled per axis by
	            // offsetMultiplier. For example, offset (0,10) with multiplier (1,2) adds (0,20).
	            destination = GameGrid.instance.grid.GridToWorldPosition(destinationData.gridPosition) + new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
	            _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
                worldDirection = (destination - _actor.transform.position).normalized;
	            // The grid swap happens at the start of the slide, so gridPosition already names
	            // the next cell while the actor is still travelling.
	            GameGrid.instance.SwapObjects(_gridObject.gridPosition, destinationData.gridPosition);
        	}
            return;
        }
        //if corner rule does not ignore and does not pass corner rule
        if(!ignoreCornerRule && MatchChecker.IsCornerRule(_gridObject.gridPosition, direction))
        {
                CameraShake.instance.SetPositionIntensity((Vector3)direction * 6f);
                ChangeState(PPGirlAIStateNames.DETONATE);
        }
        else
        {
            // Only a live player catches the actor. A dead player still matches "Player", but it
            // falls through every later branch to the final else and detonates.
            if (destinationData.topObject.tag.Equals("Player") && !destinationData.topObject.GetComponent<PPGirl>().isDead)
            {
                ChangeState(PPGirlAIStateNames.CAUGHT, destinationData.topObject);
            }
            else if (destinationData.topObject.tag.Equals("Enemy") || destinationData.topObject.tag.Equals("Interactable"))
            {
                Actor actor = destinationData.topObject.GetComponent<Actor>();

                //if object has just spawned, simply swap
                if(actor is EnemyActor && actor.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.SPAWN))
                {
                    destination = GameGrid.instance.grid.GridToWorldPosition(destinationData.gridPosition) + new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
                    _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
                    worldDirection = (destination - _actor.transform.position).normalized;
                    _gridObject.RemoveFromGrid();
                    GameGrid.instance.AddToGrid(_gridObject, destinationData.gridPosition);
                    return;
                }

		        //check for the bump modifier via game settings 
		        if(!GameSettings.instance.bumpBeforeMatch)
		        {
                    CameraShake.instance.SetPositionIntensity(7, 7 ,0);
                    ChangeState(PPGirlAIStateNames.DETONATE);
		        }
		        //otherwise go through with the bump
		        else if(!destinationData.topObject.isStatic)
		        {
                    // Static targets skip bumping and detonate in the else below.
                    BumpCheckResult bump = BumpChecker.GetBump(_gridObject, destinationData.topObject, direction);
                   
                    //if bump count is greater than 0, at least 1 enemy will be bumped
                    if(bump.enemies.Count > 0) 
                    {
                        //we need to iterate the tilegoodies from back to front
                        int lastBumpedIndex = bump.enemies.Count - 1;
                        // The loop runs from the far end of the chain back to the hit object. Each
                        // BUMP gets this grid object, the first chain direction, its own direction
                        // and a delay of bumpDelay * i. For example, with three enemies and a
                        // bumpDelay of 0.1, the far one waits 0.2 and the hit one waits 0. The far
                        // one goes to CAUGHT instead when a live player sits past the chain.
                        for(int i = lastBumpedIndex; i >= 0; i--)
                        {
                            //if this is the last bumped actor and the last tile object is the player
                            if(i == lastBumpedIndex && bump.lastTileObject != null && bump.lastTileObject.tag.Equals("Player") &&
                            bump.lastTileObject.GetComponent<PPGirl>().isDead == false)
                            {
                                bump.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, bump.lastTileObject);
                                continue;
                            }

                            bump.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP, this._gridObject,
                                                    bump.directions[0], bump.directions[i], GameSettings.instance.bumpDelay * i);
                        }
                    }
                    //go through with detonation anyway if no bump result
                    else
                    {
                        CameraShake.instance.SetPositionIntensity((Vector3)direction * 6f);
                        ChangeState(PPGirlAIStateNames.DETONATE);
                    }


		        }
        		else
                {
                    CameraShake.instance.SetPositionIntensity((Vector3)direction * 6f);
                    ChangeState(PPGirlAIStateNames.DETONATE);
                }
            }
            else if (destinationData.topObject.tag.Equals("Collectible"))
            {
                // Collect receives the actor and its PPGThrownBy for a Bomb or MojoMissileActor.
                // Other actor types skip collecting but still move into the cell.
                if(_actor is Bomb)
                    destinationData.topObject.GetComponent<Collectible>().Collect(_actor, ((Bomb)_actor).PPGThrownBy);
                else if (_actor is MojoMissileActor)
                    destinationData.topObject.GetComponent<Collectible>().Collect(_actor, ((MojoMissileActor)_actor).PPGThrownBy);
                destination = GameGrid.instance.grid.GridToWorldPosition(destinationData.gridPosition) + new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
                _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
                worldDirection = (destination - _actor.transform.position).normalized;
                GameGrid.instance.SwapObjects(_gridObject.gridPosition, destinationData.gridPosition);
            }
            else if (destinationData.topObject.tag.Equals("TileEffector"))
            {
                // Stays true unless active spikes detonate the actor. In that case no new
                // destination is set and the grid is left as it is.
                bool positionChanged = true;
                TileEffector effector = destinationData.topObject.GetComponent<TileEffector>();

                if(effector is JelloBounceTile)
                {
                    // A jello tile replaces the stored direction, so the step after this cell
                    // follows the tile's MoveDirection.
                    this.direction = ((JelloBounceTile)effector).MoveDirection;
                }
                //check for active spikes
                else if(effector is SpikeTile && ((SpikeTile)effector).SpikesActive)
                {
                    positionChanged = false;
                    CameraShake.instance.SetPositionIntensity((Vector3)direction * 6f);
                    ChangeState(PPGirlAIStateNames.DETONATE);
                }

                // AffectActor runs for every effector, including active spikes after the detonate
                // request.
                effector.AffectActor(_actor);
                //redo position because tile effector can definitely change position
                //of actor (portal, for example)
                //also check above, if it does not change the position, do not redo position nor swap
                if(positionChanged)
                {
                    // Recomputed after AffectActor because the effector can move the actor. The
                    // actor is then placed with RemoveFromGrid and AddToGrid rather than swapped
                    // with the effector.
                    destination = GameGrid.instance.grid.GridToWorldPosition(destinationData.gridPosition) + new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
                    _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
                    worldDirection = (destination - _actor.transform.position).normalized;
                    _gridObject.RemoveFromGrid();
                    GameGrid.instance.AddToGrid(_gridObject, destinationData.gridPosition);
                }
            }
            else 
            {
                CameraShake.instance.SetPositionIntensity((Vector3)direction * 6f);
                ChangeState(PPGirlAIStateNames.DETONATE);
            }
        }
    }
	
    public override void Update() 
    {
	    // Distance per frame is throwSpeed times the frame time. For example, 1200 * 0.016 gives
	    // 19.2 world units.
	    float distanceToTravel = throwSpeed * Time.deltaTime;

        if (StatusEffectsManager.AnyCharacterHasEffect(StatusEffectType.SuperSpeed))
        {
            // While any character has SuperSpeed, unscaled time is used, so Time.timeScale does
            // not slow the throw.
            distanceToTravel = throwSpeed * Time.unscaledDeltaTime;
        }

	    // When the remaining distance fits in this frame, the actor snaps to destination instead
	    // of overshooting, and Move chooses the next cell.
	    if(distanceToTravel >= Vector3.Distance(_actor.transform.position, destination))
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

    public override void Exit() 
    {
        // Pairs with AddNonIdleState in Enter.
        PuzzleModeController.RemoveNonIdleState(this);
    }
}
