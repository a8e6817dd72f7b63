/*
 * Moves a thrown death ball one grid tile at a time. Enter reads the direction and calls Move.
 * Move looks at the next tile and does one of these: claims the tile by setting _destination and
 * worldDirection, bounces, switches to the loop or caught state, triggers the object there, or
 * calls ReturnToThrower. Update moves the actor toward _destination each frame and calls Move
 * again when it arrives. Once forceMove is set, Update instead flies to the thrower's cell, calls
 * Exit, and tells the thrower's DeathBallAbility that the throw has finished.
 */
using System;
using UnityEngine;

public class DeathBall_State_Thrown : State
{
	private Actor _actor;
	private PPGirl _thrownBy;
	private GameGridObject _gridObject;

	/// <summary>
	/// Target cell for the return flight. ReturnToThrower sets it from the thrower's grid position
	/// when it is called.
	/// </summary>
	public Point forceGridPos = Point.zero;

	private Point _direction;
	private Vector3 _destination;
	public Vector3 worldDirection;

	/// <summary>
	/// When true, Move returns at once and Update uses the homing branch. Enter and Exit clear it.
	/// </summary>
	public bool forceMove;

	/// <summary>
	/// World units per second; Update multiplies it by Time.deltaTime.
	/// </summary>
	private float _throwSpeed = 1000f;

	public int maxMoveSpaces = -1;
	private int _spacesMoved;
	private int _bounceCount;

	private bool _fromCaughtState;

	private bool _playSuccessOnArrival;

	public DeathBall_State_Thrown(Actor actor)
	{
		_actor = actor;
		_gridObject = _actor.GetComponent<GameGridObject>();
		_gridObject.gameGrid = GameGrid.instance;
		// The thrower is fixed at construction as the PPGirl named Buttercup. Catch checks,
		// collecting and the return target all refer to her.
		_thrownBy = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup);
	}

	public override void Enter (params object[] args)
	{
		// Paired with RemoveNonIdleState in Exit.
		PuzzleModeController.AddNonIdleState(this);

		_spacesMoved = 0;
		_bounceCount = 0;
		forceMove = false;
		if(args.Length > 0)
			worldDirection = (Vector3)(Point)args[0];

		if(args.Length > 1)
			_fromCaughtState = (bool)args[1];

		// The first step skips the corner rule. Recursive bounces and later steps check it.
		Move((Point)args[0], true);
	}

	private void Move(Point direction, bool ignoreCornerRule = false)
	{
		if(forceMove)
			return;

		_direction = direction;
		GameGridTileData data = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction);
		if(_actor is MojoMissileActor)
		{
			// Points the missile along its travel; worldDirection (0,1) gives an angle of 90
			// degrees.
			float angle = Mathf.Atan2(worldDirection.y, worldDirection.x) * Mathf.Rad2Deg;
			_actor.transform.localRotation = Quaternion.Euler (0, 0,angle);
		}
		if(data == null)
		{
			data = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction, true);
			// Looping happens only when the second lookup finds a tile, that tile is not static,
			// and its portal allows a loop. The ball swaps into that tile and THROWN_LOOP takes
			// over.
			if(data != null && !GameGrid.instance.isDataStatic(data)
				&& PuzzleModeController.CanLoop(GameGrid.instance.GetPortalIDByPosition(data.gridPosition)))
			{
				GameGrid.instance.SwapObjects(_gridObject.gridPosition, data.gridPosition, false);

				ChangeState(PPGirlAIStateNames.THROWN_LOOP, new object[] {
					direction
				});
			}
			else if(direction.IsDiagonal() && _bounceCount < GameSettings.instance.maxBounces)
			{
				_bounceCount++;
				// bounce off the wall
				Point newPos = _gridObject.gridPosition + direction;
				// Each axis is tested on its own. At x = columns-1 moving (1,1), only x is out of
				// range, so x flips and the new direction is (-1,1). If both axes are out of
				// range, the ball is in a corner and returns.
				bool bounceX = false;
				bool bounceY = false;

				if(newPos.x < 0 || newPos.x >= GameGrid.instance.columns)
				{
					bounceX = true;
				}

				if(newPos.y < 0 || newPos.y >= GameGrid.instance.rows)
				{
					bounceY = true;
				}

				if(bounceX && bounceY)
				{
					CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
					ReturnToThrower();
				}
				else
				{
					if(bounceX)
					{
						direction.x = -direction.x;
					}
					else
					{
						direction.y = -direction.y;
					}

					GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_buttercup_deathball_bounce", GFAudioManager.SFX_GROUP, string.Empty, 1f);

					// The new direction is tried at once. _bounceCount, capped at maxBounces,
					// limits this recursion.
					Move(direction);
				}
			}
			else
			{
				// Straight moves off the grid, and diagonal moves after the bounce limit, end the
				// throw.
				CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
				ReturnToThrower();
			}
		}
		else if(data.topObject == null)
		{
			if(!ignoreCornerRule && MatchChecker.IsCornerRule(_gridObject.gridPosition,direction) )
			{
				CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
				ReturnToThrower();
			}
			else
			{
				// The destination is the tile's world position plus the object's offset scaled by
				// the grid multiplier. Every branch that enters a tile uses this same formula.
				_destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition) + new Vector3
					(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
					 _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);

				worldDirection = (_destination - _actor.transform.position).normalized;

				// The grid slot changes now, before the visible flight, so the grid already holds
				// the ball at its destination while Update moves it there.
				GameGrid.instance.SwapObjects(_gridObject.gridPosition, data.gridPosition, false);
			}
		}
		else
		{
			// The ball's own tile is ignored and nothing changes.
			if(data.topObject == _gridObject)
				return;

			if(!ignoreCornerRule && MatchChecker.IsCornerRule(_gridObject.gridPosition,direction))
			{
				CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
				ReturnToThrower();
			}
			else if(data.topObject.tag.Equals("Player") && !data.topObject.GetComponent<PPGirl>().isDead)
			{

				// Any other living girl catches the ball, which passes her object to CAUGHT.
				// Reaching the thrower sends the ball back.
				if(data.topObject.gameObject.GetComponent<PPGirl>() != _thrownBy)
					ChangeState(PPGirlAIStateNames.CAUGHT, new object[] {
						data.topObject
					});
				else
					ReturnToThrower();
			}
			else if(data.topObject.tag.Equals("Enemy") || data.topObject.tag.Equals("Interactable"))
			{
				Actor actor = data.topObject.GetComponent<Actor>();
				// Against an enemy that is still spawning, the ball moves into that tile with
				// RemoveFromGrid and AddToGrid instead of SwapObjects.
				if(actor is EnemyActor && actor.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.SPAWN))
				{
					_destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition) + new Vector3
					(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
					 _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
					worldDirection = (_destination - _actor.transform.position).normalized;

					_gridObject.RemoveFromGrid();
					GameGrid.instance.AddToGrid(_gridObject, data.gridPosition, false, false);
				}
				else if(!GameSettings.instance.bumpBeforeMatch)
				{
					// With bumpBeforeMatch off, an enemy or interactable is only an obstacle.
					CameraShake.instance.SetPositionIntensity(7f, 7f, 0);
					ReturnToThrower();
				}
				else if(!data.topObject.isStatic)
				{
					// Destructible tile logic
					Actor actor1 = data.topObject.GetComponent<Actor>();
					if(actor1 as Bomb != null)
					{
						// A bomb that is already detonating gets no second trigger and falls
						// through to the bump check below.
						if(actor1.puzzleStateMachine.activeStateName != "detonate")
						{
							actor1.puzzleStateMachine.ChangeState(PPGirlAIStateNames.DETONATE);
							ReturnToThrower();
							return;
						}
					}
					else if(actor1 as Crate != null)
					{
						actor1.puzzleStateMachine.ChangeState(PPGirlAIStateNames.BREAKOPEN,true);
						ReturnToThrower();
						return;
					}

					// BumpChecker finds the chain of actors pushed along the direction. The loop
					// walks that chain from the last actor to the first.
					BumpCheckResult bump = BumpChecker.GetBump(_gridObject, data.topObject,direction);
					if(bump.enemies.Count > 0)
					{
						int lastIndex = bump.enemies.Count - 1;
						for(int index = lastIndex; index >= 0; index--)
						{
							// If a living player sits past the end of the chain, the last actor is
							// caught by that player. The other actors get BUMP with a delay of
							// bumpDelay times their index, so index 2 waits twice bumpDelay. The
							// ball itself is skipped.
							if(index == lastIndex && bump.lastTileObject != null && bump.lastTileObject.tag.Equals("Player") &&
								!bump.lastTileObject.GetComponent<PPGirl>().isDead)
								bump.enemies[index].puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, new object[] {
									bump.lastTileObject
								});
							else if(bump.enemies[index] != _actor)
								bump.enemies[index].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP, new object[] {
									_gridObject, 
									bump.directions[0],
									bump.directions[index],
									GameSettings.instance.bumpDelay * index
								});
						}
						ReturnToThrower();

					}
					else
					{
						CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
						ReturnToThrower();
					}
				}
				else
				{
					CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
					ReturnToThrower();
				}
			}
			else if(data.topObject.tag.Equals("Collectible"))
			{
				// The collectible is credited to the thrower, and the ball continues into its
				// tile.
				data.topObject.GetComponent<Collectible>().Collect(_thrownBy);

				_destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition) + new Vector3
					(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
					 _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);

				worldDirection = (_destination - _actor.transform.position).normalized;

				GameGrid.instance.SwapObjects(_gridObject.gridPosition, data.gridPosition, false);
			}
			else if(data.topObject.tag.Equals("TileEffector"))
			{
				bool move = true;
				TileEffector effector = data.topObject.GetComponent<TileEffector>();
				// A jello tile replaces _direction, so the next Move after arrival follows the
				// tile. Active spikes stop the ball. AffectActor runs in both cases.
				if(effector is JelloBounceTile)
				{
					_direction = (effector as JelloBounceTile).MoveDirection;
				}
				else if(effector is SpikeTile && (effector as SpikeTile).SpikesActive)
				{
					move = false;
				}
				effector.AffectActor(_actor);

				if(move)
				{
					_destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition) + new Vector3
					(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
					 _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
					worldDirection = (_destination - _actor.transform.position).normalized;
					_gridObject.RemoveFromGrid();
					GameGrid.instance.AddToGrid(_gridObject, data.gridPosition, false, false);
				}
				else
				{
					CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
					ReturnToThrower();
				}
			}
			else
			{
				CameraShake.instance.SetPositionIntensity((Vector3)direction * 6);
				ReturnToThrower();
			}
		}
	}

	public override void Update ()
	{
		if(forceMove)
		{
			_destination = GameGrid.instance.grid.GridToWorldPosition(forceGridPos);
			worldDirection = (_destination - _actor.transform.position).normalized;
			float speed = _throwSpeed * Time.deltaTime;
			if(speed >= Vector3.Distance(_actor.transform.position, _destination))
			{
				_actor.transform.position = _destination;
				_actor.transform.position += new Vector3
					(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
					 _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
				
				Exit();
				
				// The thrower's ability is looked up by the DeathBall type name, after Exit has
				// already deregistered this state.
				DeathBallAbility deathBallState = _thrownBy.puzzleStateMachine.GetState(SpecialAbilityType.DeathBall.ToString()) as DeathBallAbility;
				deathBallState.FinishedThrow();
			}
			else
			{
				Vector3 newDirection = (_destination - _actor.transform.position).normalized;
				// Casting to int drops every component below 1. (1,0) stays (1,0), but (0.7,0.7)
				// becomes (0,0).
				_direction = new Point((int)newDirection.x, (int)newDirection.y);
				_actor.transform.position += worldDirection * speed;
				Move(_direction);
			}
		}
		else
		{
			float speed = _throwSpeed * Time.deltaTime;
			speed = _throwSpeed * Time.deltaTime;
			// On arrival the ball snaps to _destination, counts one space, and then either returns
			// or tries the next tile in the current direction.
			if(speed >= Vector3.Distance(_actor.transform.position, _destination))
			{
				_actor.transform.position = _destination;

				_spacesMoved++;
				if(_spacesMoved >= maxMoveSpaces && maxMoveSpaces > 0)
				{
					ReturnToThrower();
				}
				else
				{
					Move(_direction);
				}
			}
			else
			{
				_actor.transform.position += worldDirection * speed;			
			}
		}
	}

	public override void LateUpdate ()
	{

	}

	/// <summary>
	/// Does not change state. It switches Update into homing, aimed at the thrower's cell at the
	/// moment of the call.
	/// </summary>
	private void ReturnToThrower()
	{
		forceMove = true;

		forceGridPos = _thrownBy.GetComponent<GameGridObject>().gridPosition;
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_buttercup_deathball_bounce", GFAudioManager.SFX_GROUP, string.Empty, 1f);
	}

	public override void Exit()
	{
		forceMove = false;
		PuzzleModeController.RemoveNonIdleState(this);
	}
}
