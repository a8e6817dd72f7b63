/*
 * Moves a thrown enemy across the puzzle grid one cell at a time until it hits something, then
 * hands off to CHECK_MATCH, CAUGHT, THROWN_LOOP, bump states or death. Enter reads up to six
 * positional arguments. It then either flies back to the home position, calls Move, or leaves
 * Update to fly straight to forceGridPos and go IDLE. Move inspects the next cell and either sets
 * a destination, which Update reaches before calling Move again, or ends the throw; off-grid
 * diagonal throws bounce off edges up to maxBounces times. Most stopping branches apply a pending
 * resetLoopCount request once and clear it. PlayImpact picks the impact animation and camera shake
 * from the direction.
 */
using System;
using UnityEngine;

public class Thrown_Behavior_Puzzle : State
{
    private EnemyActor _actor;
    private GameGridObject _gridObject;

    private Point direction;
    private Vector3 destination;
    private Vector3 worldDirection;
    /// <summary>
    /// Edge bounces so far in this throw, starting from args[2] or 0 and compared with GameSettings
    /// maxBounces.
    /// </summary>
    private int bounceCount;
    /// <summary>
    /// Set from args[3]. When true, Enter skips Move and Update flies straight to forceGridPos.
    /// </summary>
    public bool forceMove;
    public float throwSpeed = 1200f;
    /// <summary>
    /// Target cell for forceMove, read from args[4].
    /// </summary>
    public Point forceGridPos = Point.zero;
    /// <summary>
    /// Request from args[5] to reset PuzzleModeController's loop count when this throw stops. Each
    /// use clears it, so the reset happens at most once per throw.
    /// </summary>
    private bool resetLoopCount = false;

    public event Action OnEnterThrown;

    public Thrown_Behavior_Puzzle(EnemyActor actor)
    {
        _actor = actor;
        _gridObject = _actor.GetComponent<GameGridObject>();
    }

    /// <summary>
    /// args[0] must be a Point giving the throw direction.
    /// </summary>
    public override void Enter(params object[] args)
    {
        PuzzleModeController.AddNonIdleState(this);
        if (OnEnterThrown != null)
        {
            OnEnterThrown();
        }
        // The hit animation is skipped while the actor has TurtleFlip, so it does not replace the
        // flip animations.
        if (!_actor.HasStatusEffect(StatusEffectType.TurtleFlip))
        {
            _actor.animationController.Play("Hit_Puzzle", true);
        }
        // Optional args by position: 1 ignoreCornerRule, 2 bounceCount, 3 forceMove, 4
        // forceGridPos, 5 resetLoopCount. Missing trailing ones keep the defaults set here.
        bounceCount = 0;
        forceMove = false;
        resetLoopCount = false;
        if (args.Length > 2)
		{
			bounceCount = (int)args[2];
		}
		if (args.Length > 3)
		{
			forceMove = (bool)args[3];
		}
		if (args.Length > 4)
		{
			forceGridPos = (Point)args[4];
		}
        if(args.Length > 5)
        {
            resetLoopCount = (bool)args[5];
        }
        // Away from home and not forced, the actor flies back first and Update then calls Move
        // with ignoreCornerRule false, so args[1] goes unused on that path.
        if (_actor.transform.position != _gridObject.homePosition && !forceMove)
        {
            direction = (Point)args[0];
            destination = _gridObject.homePosition;
            worldDirection = (destination - _actor.transform.position).normalized;
        }
        else if (!forceMove)
        {
            this.Move((Point)args[0], (args.Length > 1) ? ((bool)args[1]) : false);
        }
        _actor.CancelChosenToAct();
    }

	/// <summary>
	/// Examines the cell one step ahead. ignoreCornerRule skips the MatchChecker corner test for
	/// this step only, because Update and bounces always call Move with false.
	/// </summary>
	private void Move(Point direction, bool ignoreCornerRule = false)
	{
		this.direction = direction;
		GameGridTileData dataAtGridPosition = _gridObject.gameGrid.GetDataAtGridPosition(_gridObject.gridPosition + direction);
		// Off-grid step: try to enter a loop, else bounce a diagonal throw, else stop against the
		// edge.
		if (dataAtGridPosition == null)
		{
			dataAtGridPosition = _gridObject.gameGrid.GetDataAtGridPosition(_gridObject.gridPosition + direction, true);
			// Entering a loop needs a wrapped cell that is not static and whose portal still
			// allows looping. The grid swap happens here, before THROWN_LOOP takes over.
			if(dataAtGridPosition != null && !GameGrid.instance.isDataStatic(dataAtGridPosition) && 
                PuzzleModeController.CanLoop(GameGrid.instance.GetPortalIDByPosition(dataAtGridPosition.gridPosition)))
            {
                GameController.instance.gameGrid.SwapObjects(_gridObject.gridPosition, dataAtGridPosition.gridPosition, false);
				ChangeState(PPGirlAIStateNames.THROWN_LOOP, new object[] { direction });
                return;
            }
            else if(!MatchChecker.IsMatch(_gridObject) && direction.IsDiagonal() && bounceCount < GameSettings.instance.maxBounces)
            {
                GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_bump", GFAudioManager.SFX_GROUP, string.Empty, 1f);
                bounceCount++;
                // Reflect across the crossed edge: at column 0 a (-1,1) step whose next row is in
                // range becomes (1,1). If both axes leave the grid, the step hit a corner and the
                // throw stops.
                Point nextCell = _gridObject.gridPosition + direction;
                bool outsideColumns = false;
                bool outsideRows = false;
                if (nextCell.x < 0 || nextCell.x >= GameController.instance.gameGrid.columns)
                {
                    outsideColumns = true;
                }
                if (nextCell.y < 0 || nextCell.y >= GameController.instance.gameGrid.rows)
                {
                    outsideRows = true;
                }
                if (outsideColumns && outsideRows)
                {
                    CheckSurroundingTilesToMagnetize();
                    PlayImpact(direction, true);
                    ChangeState(PPGirlAIStateNames.CHECK_MATCH, new object[]
                    {
                        direction
                    });
                    // Applies the pending loop reset once and clears it; the same pattern follows
                    // the other stops below.
                    if(resetLoopCount)
                    {
                        PuzzleModeController.ResetLoopCount();
                        resetLoopCount = false;
                    }
                    return;
                }
                else if (outsideColumns)
                {
                    direction.x = -direction.x;
                }
                else
                {
                    direction.y = -direction.y;
                }
                // Retry with the reflected direction; each retry spends a bounce, which bounds the
                // recursion.
                this.Move(direction, false);
                return;
            }
            // A straight step into the edge, or bounces used up, stops the throw.
            CheckSurroundingTilesToMagnetize();
            PlayImpact(direction, true);
			ChangeState(PPGirlAIStateNames.CHECK_MATCH, new object[]
			{
				direction
			});
            if(resetLoopCount)
            {
                PuzzleModeController.ResetLoopCount();
                resetLoopCount = false;
            }
		}
		else if (dataAtGridPosition.topObject == null)
		{
			// The corner rule can stop the throw even before an empty cell.
			if (!ignoreCornerRule && MatchChecker.IsCornerRule(_gridObject.gridPosition, direction))
			{
                CheckSurroundingTilesToMagnetize();
                PlayImpact(direction, true);
                ChangeState(PPGirlAIStateNames.CHECK_MATCH, new object[]
				{
					direction
				});
                if (resetLoopCount)
                {
                    PuzzleModeController.ResetLoopCount();
                    resetLoopCount = false;
                }
                return;
			}
			// Free cell: take it in the grid now and let Update fly there.
			destination = _gridObject.gameGrid.grid.GridToWorldPosition(dataAtGridPosition.gridPosition) + new Vector3(_gridObject.positionOffset.x * _gridObject.gameGrid.offsetMultiplier.x, _gridObject.positionOffset.y * _gridObject.gameGrid.offsetMultiplier.y);
			worldDirection = (destination - _actor.transform.position).normalized;
			_gridObject.gameGrid.SwapObjects(_gridObject.gridPosition, dataAtGridPosition.gridPosition, false);
		}
		else if (!ignoreCornerRule && MatchChecker.IsCornerRule(_gridObject.gridPosition, direction))
		{
            CheckSurroundingTilesToMagnetize();
            PlayImpact(direction, true);
            ChangeState(PPGirlAIStateNames.CHECK_MATCH, new object[]
			{
				direction
			});

            if (resetLoopCount)
            {
                PuzzleModeController.ResetLoopCount();
                resetLoopCount = false;
            }
            return;
		}
		else if (dataAtGridPosition.topObject.tag.Equals("Player") &&
                !dataAtGridPosition.topObject.GetComponent<PPGirl>().isDead)
		{
			// A live player catches the thrown object; dead players fall through to the final
			// branch.
			ChangeState(PPGirlAIStateNames.CAUGHT, new object[]
			{
				dataAtGridPosition.topObject
            });
            if (resetLoopCount)
            {
                PuzzleModeController.ResetLoopCount();
                resetLoopCount = false;
            }
            return;
		}
		else if (dataAtGridPosition.topObject.tag.Equals("Interactable"))
		{
			// The bump chain is walked from its last entry to 0 with bumpDelay × index delays.
			// Here the index-1 Interactable case applies only when this object is tagged Enemy.
			BumpCheckResult bump = BumpChecker.GetBump(_gridObject, dataAtGridPosition.topObject, direction);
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
					else if (i == 1 && _gridObject.tag.Equals("Enemy") && bump.enemies[i].tag.Equals("Interactable"))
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
                if (resetLoopCount)
                {
                    PuzzleModeController.ResetLoopCount();
                    resetLoopCount = false;
                }
                return;
			}
			CheckSurroundingTilesToMagnetize();
            PlayImpact(direction, true);
            // Nothing to push, so the Interactable itself is switched to DETONATE.
            dataAtGridPosition.topObject.GetComponent<Actor>().puzzleStateMachine.ChangeState(PPGirlAIStateNames.DETONATE);
			ChangeState(PPGirlAIStateNames.CHECK_MATCH, new object[]
			{
				direction
			});
            if (resetLoopCount)
            {
                PuzzleModeController.ResetLoopCount();
                resetLoopCount = false;
            }
            return;
		}
		else if (dataAtGridPosition.topObject.tag.Equals("Enemy"))
		{
			EnemyActor enemy = dataAtGridPosition.topObject.GetComponent<EnemyActor>();
            // A spawning enemy is passed through: this object is added at its cell without a swap
            // and keeps flying.
            if (enemy.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.SPAWN))
			{
				destination = _gridObject.gameGrid.grid.GridToWorldPosition(dataAtGridPosition.gridPosition) + new Vector3(_gridObject.positionOffset.x * _gridObject.gameGrid.offsetMultiplier.x, _gridObject.positionOffset.y * _gridObject.gameGrid.offsetMultiplier.y);
				worldDirection = (destination - _actor.transform.position).normalized;
				_gridObject.RemoveFromGrid();
				GameGrid.instance.AddToGrid(_gridObject, dataAtGridPosition.gridPosition, false, false);
			}
			else if (!GameSettings.instance.bumpBeforeMatch && enemy.colorType.Equals(_actor.colorType)
                && MatchChecker.IsMatch(_gridObject))
            {
                // Same color, bumpBeforeMatch off and a match formed: stop for CHECK_MATCH instead
                // of pushing. The Idle pose is skipped while the actor has TurtleFlip.
                if (!_actor.HasStatusEffect(StatusEffectType.TurtleFlip))
                {
                    _actor.animationController.Play("Idle");
                }
                CameraShake.instance.SetPositionIntensity(7f, 7f, 0f);
                CheckSurroundingTilesToMagnetize();
				ChangeState(PPGirlAIStateNames.CHECK_MATCH, new object[]
				{
					direction
				});
                // cancel loops
                if(resetLoopCount)
                {
                    PuzzleModeController.ResetLoopCount();
                    resetLoopCount = false;
                }
            }
			else if (!dataAtGridPosition.topObject.isStatic)
			{
				// A pushable enemy starts a chain with the same ordering and delays. Magnetizing
				// is checked once for each entry that is bumped rather than catching.
				BumpCheckResult bump2 = BumpChecker.GetBump(_gridObject, dataAtGridPosition.topObject, direction);
				if (bump2.enemies.Count > 0)
				{
					int lastIndex = bump2.enemies.Count - 1;
					for (int j = lastIndex; j >= 0; j--)
					{
						if (j == lastIndex && bump2.lastTileObject != null && bump2.lastTileObject.tag.Equals("Player") &&
                            !bump2.lastTileObject.GetComponent<PPGirl>().isDead)
						{
							// attack the last puzzle girl as it is a danger tile
							bump2.enemies[j].puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, new object[]
							{
								bump2.lastTileObject
							});
						}
						else
						{
                            CheckSurroundingTilesToMagnetize();
                            bump2.enemies[j].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP, new object[]
							{
								_gridObject,
								bump2.directions[0],
								bump2.directions[j],
								(GameSettings.instance.bumpDelay * j)
							});
						}
					}
                    if (resetLoopCount)
                    {
                        PuzzleModeController.ResetLoopCount();
                        resetLoopCount = false;
                    }
                    return;
				}
				CheckSurroundingTilesToMagnetize();
                PlayImpact(direction, true);
                ChangeState(PPGirlAIStateNames.CHECK_MATCH, new object[]
				{
					direction
				});
                if (resetLoopCount)
                {
                    PuzzleModeController.ResetLoopCount();
                    resetLoopCount = false;
                }
            }
			else
			{
                // Against a static enemy, an EnemyBlackActor answers with ATTACKING toward this
                // object. impactDirection is this cell minus its cell, so a throw at (2,3) against
                // (3,3) gives (-1,0).
                if (enemy is EnemyBlackActor)
                {
                    Debug.Log("Static Object was a spikey");
                    Point impactDirection = _gridObject.gridPosition - dataAtGridPosition.topObject.gridPosition;
                    enemy.puzzleStateMachine.ChangeState(PPGirlAIStateNames.ATTACKING, new object[]
                    {
                        impactDirection
                    });
                }
                CheckSurroundingTilesToMagnetize();
                PlayImpact(direction, true);
                ChangeState(PPGirlAIStateNames.CHECK_MATCH, new object[]
				{
					direction
				});
                if (resetLoopCount)
                {
                    PuzzleModeController.ResetLoopCount();
                    resetLoopCount = false;
                }
                return;
			}
		}
		else if (dataAtGridPosition.topObject.tag.Equals("Collectible"))
		{
			// The collectible is taken and the object swaps into its cell without ending the
			// throw.
			dataAtGridPosition.topObject.GetComponent<Collectible>().Collect(_actor, null);
			destination = _gridObject.gameGrid.grid.GridToWorldPosition(dataAtGridPosition.gridPosition) + new Vector3(_gridObject.positionOffset.x * _gridObject.gameGrid.offsetMultiplier.x, _gridObject.positionOffset.y * _gridObject.gameGrid.offsetMultiplier.y);
			worldDirection = (destination - _actor.transform.position).normalized;
			_gridObject.gameGrid.SwapObjects(_gridObject.gridPosition, dataAtGridPosition.gridPosition, false);
        }
        else if (dataAtGridPosition.topObject.tag.Equals("TileEffector"))
		{
			// changeState only decides whether the object moves onto the effector's cell; it turns
			// false when the tile kills the actor.
			bool changeState = true;
			TileEffector tileEffector = dataAtGridPosition.topObject.GetComponent<TileEffector>();
            if (tileEffector is JelloBounceTile)
            {
                // A jello tile redirects the throw; the new direction is used by the next Move
                // after arrival.
                this.direction = ((JelloBounceTile)tileEffector).MoveDirection;
            }
            else if (tileEffector is SpikeTile)
			{
				if (((SpikeTile)tileEffector).SpikesActive)
				{
					changeState = false;
					_actor.Die(true);
				}
			}
            else if (tileEffector is ElectricTile)
            {
                if (((ElectricTile)tileEffector).boxParent.IsOnCooldown == false)
                {
                    changeState = false;
                    _actor.Die(true);
                }
            }
			// AffectActor runs for every effector, including ones that just killed the actor.
			tileEffector.AffectActor(_actor);
			if (changeState)
			{
				destination = _gridObject.gameGrid.grid.GridToWorldPosition(dataAtGridPosition.gridPosition) + new Vector3(_gridObject.positionOffset.x * _gridObject.gameGrid.offsetMultiplier.x, _gridObject.positionOffset.y * _gridObject.gameGrid.offsetMultiplier.y);
				worldDirection = (destination - _actor.transform.position).normalized;
				_gridObject.RemoveFromGrid();
				GameGrid.instance.AddToGrid(_gridObject, dataAtGridPosition.gridPosition, false, false);
			}
		}
		else
		{
            // Any other occupant, including a dead player, stops the throw.
            CheckSurroundingTilesToMagnetize();
            PlayImpact(direction, true);
            ChangeState(PPGirlAIStateNames.CHECK_MATCH, new object[]
			{
				direction
			});
            if (resetLoopCount)
            {
                PuzzleModeController.ResetLoopCount();
                resetLoopCount = false;
            }
        }
	}

    /// <summary>
    /// With forceMove, the actor flies directly to forceGridPos and settles in IDLE. Otherwise it
    /// travels cell by cell through Move.
    /// </summary>
    public override void Update()
    {
        if (forceMove)
        {
            // The target is recomputed every frame without the position offset, which is added
            // only after snapping.
            destination = _gridObject.gameGrid.grid.GridToWorldPosition(forceGridPos);
            worldDirection = (destination - _actor.transform.position).normalized;
            Point gridPosition = _gridObject.gameGrid.grid.WorldToGridPosition(_actor.transform.position);
            float distanceToTravel = throwSpeed * Time.deltaTime;
            // Arrival happens when this step reaches the target or when the actor is already
            // inside the target cell.
            if (distanceToTravel >= Vector3.Distance(_actor.transform.position, destination) || gridPosition.Equals(forceGridPos))
            {
                _actor.transform.position = destination;
                _actor.transform.position += new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
                GameGrid.instance.SwapObjects(_gridObject.gridPosition, forceGridPos, false);
                PlayImpact(direction, true);
                ChangeState(PPGirlAIStateNames.IDLE);
            }
            else
            {
                Vector3 v = (destination - _actor.transform.position).normalized;
                // The int cast truncates each component, so the direction is nonzero only on a
                // pure axis: (1,0) stays (1,0), but (0.6,0.8) becomes (0,0). PlayImpact uses it on
                // arrival.
                direction = new Point((int)v.x, (int)v.y);
                _actor.transform.position += worldDirection * distanceToTravel;
            }
        }
        else
        {
            // Step is throwSpeed times frame time (1200 × 1/60 s = 20 units), using unscaled time
            // under any SuperSpeed effect.
            float distanceToTravel = throwSpeed * Time.deltaTime;
            if(StatusEffectsManager.AnyCharacterHasEffect(StatusEffectType.SuperSpeed))
            {
                distanceToTravel = throwSpeed * Time.unscaledDeltaTime;
            }
            // Snap and call Move on arrival, so the object never overshoots a cell.
            if (distanceToTravel >= Vector3.Distance(_actor.transform.position, destination))
            {
                _actor.transform.position = destination;
                Move(direction, false);
            }
            else
            {
                _actor.transform.position += worldDirection * distanceToTravel;
            }
        }
    }

    private void CheckSurroundingTilesToMagnetize()
	{
        _actor.CheckSurroundingTilesToMagnetize();
	}

    /// <summary>
    /// Picks an impact animation and shake from the signs of direction. A horizontal throw plays
    /// ImpactFront or ImpactBack according to sign and isFlipped, with shake 14 on x. A vertical
    /// throw plays ImpactDown for y &gt; 0 and ImpactUp otherwise, with shake 14 on y.
    /// </summary>
    private void PlayImpact(Vector2 direction, bool canShake)
    {
        Vector3 shakeIntensity = new Vector3();
        string impactAnimationName = string.Empty;
        if (direction.y == 0f)
        {
            if (direction.x > 0f)
            {
                impactAnimationName = ((!_actor.animationController.isFlipped) ? "ImpactFront" : "ImpactBack");
            }
            else
            {
                impactAnimationName = ((!_actor.animationController.isFlipped) ? "ImpactBack" : "ImpactFront");
            }
            shakeIntensity.x = 14f;
        }
        else if (direction.x == 0f)
        {
            impactAnimationName = ((direction.y > 0f) ? "ImpactDown" : "ImpactUp");
            shakeIntensity.y = 14f;
        }
        else
        {
            // On a diagonal, the cell beside the actor in the x direction decides. If it is
            // off-grid or holds a non-Collectible, the side impact plays; otherwise the vertical
            // one plays. Shake is 14 on both axes off-grid and 7 when a cell exists.
            if (direction.x > 0f)
            {
                // check spot right
                GameGridTileData dataAtGridPosition = _gridObject.gameGrid.GetDataAtGridPosition(_gridObject.gridPosition + GridDirection.right);
                if (dataAtGridPosition == null || (dataAtGridPosition.topObject != null && !dataAtGridPosition.topObject.tag.Equals("Collectible")))
                {
                    impactAnimationName = ((!_actor.animationController.isFlipped) ? "ImpactFront" : "ImpactBack");
                }
                else
                {
                    impactAnimationName = ((direction.y > 0f) ? "ImpactDown" : "ImpactUp");
                }
                if (dataAtGridPosition == null)
                {
                    shakeIntensity.x = shakeIntensity.y = 14f;
                }
                else
                {
                    shakeIntensity.x = shakeIntensity.y = 7f;
                }
            }
            else
            {
                // check spot left
                GameGridTileData dataAtGridPosition = _gridObject.gameGrid.GetDataAtGridPosition(_gridObject.gridPosition + GridDirection.left);
                if (dataAtGridPosition == null || (dataAtGridPosition.topObject != null && !dataAtGridPosition.topObject.tag.Equals("Collectible")))
                {
                    impactAnimationName = ((!_actor.animationController.isFlipped) ? "ImpactBack" : "ImpactFront");
                }
                else
                {
                    impactAnimationName = ((direction.y > 0f) ? "ImpactDown" : "ImpactUp");
                }
                if (dataAtGridPosition == null)
                {
                    shakeIntensity.x = shakeIntensity.y = 14f;
                }
                else
                {
                    shakeIntensity.x = shakeIntensity.y = 7f;
                }
            }
        }
        if(canShake)
        {
            CameraShake.instance.SetPositionIntensity(shakeIntensity);
        }

        // don't update animations during turn flip
        if (!_actor.HasStatusEffect(StatusEffectType.TurtleFlip))
        {
            // The impact plays first, and Idle is queued to follow it.
            _actor.animationController.Play(impactAnimationName);
            _actor.animationController.AddToQueue("Idle");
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
