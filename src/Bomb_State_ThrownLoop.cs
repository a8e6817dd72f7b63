/*
 * Moves a thrown actor while it wraps around the grid edges, using the same per-frame slide as the
 * thrown state: Update moves toward destination and calls Move on arrival. For an off-grid cell,
 * Move tries in turn the extended lookup, a diagonal reduced to one axis, and finally
 * GameGrid.GetLoopResult. It returns to THROWN as soon as the actor reaches an empty in-grid cell.
 * Each Enter also calls PuzzleModeController.CountLoop, and the state is registered as non-idle
 * between Enter and Exit.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class Bomb_State_ThrownLoop : State 
{
    private Actor _actor;
    private GameGridObject _gridObject;
    private Point direction;

    private Vector3 destination;
    private Vector3 worldDirection;
    private int bounceCount;
    public float throwSpeed = 1200f;

    public Bomb_State_ThrownLoop(Actor actor) 
    {
	    _actor = actor;
        _gridObject = _actor.GetComponent<GameGridObject>();
    }
	
	public override void Enter(params object[] args) 
    {
	    PuzzleModeController.AddNonIdleState(this);
        // Counted on every entry into this state.
        PuzzleModeController.CountLoop();

        // An actor away from home slides back first, and args[0] is stored for the step taken on
        // arrival. Only args[0] is read here.
        if(_actor.transform.position != _gridObject.homePosition)
        {
            direction = (Point)args[0];
            destination = _gridObject.homePosition;
            worldDirection = (destination - _actor.transform.position).normalized;
        }
        else
        {
            Move((Point)args[0]);
        }
    }
	
    public override void Update() 
    {
	    // Same frame distance as the thrown state: 1200 * 0.016 gives 19.2 units per frame.
	    float distanceToTravel = throwSpeed * Time.deltaTime;

        if (StatusEffectsManager.AnyCharacterHasEffect(StatusEffectType.SuperSpeed))
        {
            distanceToTravel = throwSpeed * Time.unscaledDeltaTime;
        }

	    if(distanceToTravel >= Vector3.Distance(_actor.transform.position, destination))
	    {
	        // Snapping prevents overshoot before Move picks the next cell.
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
	    PuzzleModeController.RemoveNonIdleState(this);
    }

    void Move(Point direction)
    {
        this.direction = direction;
        // A null result means the cell is off the normal grid, which starts the fallbacks below.
        GameGridTileData destinationData = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction);
		
        //out of bounds
        if(destinationData == null)
        {
	        // First fallback is the lookup with the extra true argument. A cell found this way is
	        // moved into directly by the else branch further down.
	        destinationData = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction, true);

	        if(destinationData == null)
            {
			    // A diagonal step drops one axis. If the current column is outside 0 to columns-1,
			    // y is zeroed; otherwise x is. For example, at x = -1 the step (1,1) becomes
			    // (1,0).
			    if(direction.IsDiagonal())
			    {
					if(_gridObject.gridPosition.x < 0 || _gridObject.gridPosition.x >= GameGrid.instance.columns)
                    {
                        direction.y = 0;
                    }
                    else
                    {
                        direction.x = 0;
                    }
                    
                    destinationData = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction, true);
                    if(destinationData != null)
				    {
                        // A straightened step that finds a cell moves there and returns before the
                        // loop lookup.
                        destination = GameGrid.instance.grid.GridToWorldPosition(destinationData.gridPosition) + new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
		                                      _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
                        worldDirection = (destination - _actor.transform.position).normalized;
                        GameGrid.instance.SwapObjects(_gridObject.gridPosition, destinationData.gridPosition);
				        return;
				    }
			    }
			    // Last fallback: GetLoopResult supplies the wrapped position and the direction to
			    // continue with. After the swap (with the extra true flag), Move runs again from
			    // the new position with that direction.
			    GameGridLoopResult loopData = GameGrid.instance.GetLoopResult(_gridObject.gridPosition, direction);
	            GameGrid.instance.SwapObjects(_gridObject.gridPosition, loopData.position, true);
                Move(loopData.direction);
            }
            else
            {
                destination = GameGrid.instance.grid.GridToWorldPosition(destinationData.gridPosition) + new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
		        _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
                worldDirection = (destination - _actor.transform.position).normalized;
                GameGrid.instance.SwapObjects(_gridObject.gridPosition, destinationData.gridPosition);
            }
            return;
        }

        //nothing is in the way
        if(destinationData.topObject == null)
        {
            // On reaching an empty in-grid cell, the actor is swapped in and the direction is
            // handed back to THROWN.
            GameGrid.instance.SwapObjects(_gridObject.gridPosition, destinationData.gridPosition);
            ChangeState(PPGirlAIStateNames.THROWN, direction);
        }
        else
        {
            // A live player catches the actor. Otherwise tags are checked in this order: Enemy,
            // Collectible, TileEffector, then the parent's tag.
            if (destinationData.topObject.tag.Equals("Player") && !destinationData.topObject.GetComponent<PPGirl>().isDead)
            {
				ChangeState(PPGirlAIStateNames.CAUGHT, destinationData.topObject);
            }
            else if (destinationData.topObject.tag.Equals("Enemy"))
            {
				// Only "Enemy" is handled in this branch, and the object must carry an EnemyActor.
				// Interactables fall to the later branches.
				EnemyActor actor = destinationData.topObject.GetComponent<EnemyActor>();

                //if object has just spawned, simply swap
                if(actor.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.SPAWN))
                {
                    destination = GameGrid.instance.grid.GridToWorldPosition(destinationData.gridPosition) + new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
                    _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
                    worldDirection = (destination - _actor.transform.position).normalized;
                    // A spawning enemy is overlapped: this object is removed from the grid and
                    // re-added at the target cell.
                    _gridObject.RemoveFromGrid();
                    GameGrid.instance.AddToGrid(_gridObject, destinationData.gridPosition);
                }
		        //check for the bump modifier via game settings 
		        else if(!GameSettings.instance.bumpBeforeMatch)
		        {
                    CameraShake.instance.SetPositionIntensity(7, 7, 0);
			        ChangeState(PPGirlAIStateNames.DETONATE);
		        }
                else
                {
                    BumpCheckResult bump = BumpChecker.GetBump(_gridObject, destinationData.topObject, direction);
                   
                    //if bump count is greater than 0, at least 1 enemy will be bumped
                    if(bump.enemies.Count > 0) 
                    {
                        //we need to iterate the tilegoodies from back to front
                        int lastBumpedIndex = bump.enemies.Count - 1;
                        // Uses the same back-to-front order and bumpDelay * i staggering as the
                        // thrown state. The far enemy is caught instead when a live player lies
                        // past the chain.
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
                    //go through with detonation anyway
                    else
                    {
		                ChangeState(PPGirlAIStateNames.DETONATE);
                    }
                }
            }
            else if (destinationData.topObject.tag.Equals("Collectible"))
            {
                // PPGThrownBy is passed for a Bomb or MojoMissileActor; other actor types move
                // into the cell without collecting.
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
				// Destination comes from the cell before AffectActor runs. The actor is then
				// placed with RemoveFromGrid and AddToGrid instead of a swap.
				destination = GameGrid.instance.grid.GridToWorldPosition(destinationData.gridPosition) + new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
				_gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
                worldDirection = (destination - _actor.transform.position).normalized;
		        TileEffector effector = destinationData.topObject.GetComponent<TileEffector>();
		        effector.AffectActor(_actor);

                _gridObject.RemoveFromGrid();
                GameGrid.instance.AddToGrid(_gridObject, destinationData.gridPosition);
            }
            else if(destinationData.topObject.transform.parent != null && destinationData.topObject.transform.parent.tag.Equals("Enemy"))
            {
                if(destinationData.topObject.isStatic)
                {
	                ChangeState(PPGirlAIStateNames.DETONATE);
                }
            }
            else
            {
                // Any other occupant detonates.
                ChangeState(PPGirlAIStateNames.DETONATE);
            }
        }
    }
}
