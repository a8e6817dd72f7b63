/*
 * Moves the death ball while it travels through a grid edge that loops. Enter counts the loop with
 * PuzzleModeController and calls Move with the direction in args[0]. Move looks past the edge,
 * wraps with GameGrid.GetLoopResult, and hands control back to THROWN once it reaches an empty
 * tile inside the grid. Update flies the ball to _destination and calls Move on arrival. After
 * ReturnToThrower it homes on the thrower, then exits and notifies her DeathBallAbility. There is
 * no space limit here, and under SuperSpeed the timing uses unscaled time.
 */
using System;
using UnityEngine;

public class DeathBall_State_ThrownLoop : State
{
	private Actor _actor;
	private GameGridObject _gridObject;
	private PPGirl _thrownBy;

	public Point forceGridPos = Point.zero;

	private Point _direction;
	private Vector3 _destination;
	public Vector3 worldDirection;

	public bool forceMove;

	public float throwSpeed = 1000f;

	private int _bounceCount;

	public DeathBall_State_ThrownLoop(Actor actor)
	{
		_actor = actor;
		_gridObject = _actor.GetComponent<GameGridObject>();
		_gridObject.gameGrid = GameGrid.instance;
		_thrownBy = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup);
	}

	public override void Enter (params object[] args)
	{
		PuzzleModeController.AddNonIdleState(this);

		forceMove = false;

		// Called on every entry, including re-entry from THROWN.
		PuzzleModeController.CountLoop();
		Point pos = GameGrid.instance.grid.WorldToGridPosition(_actor.transform.position);

		Move((Point)args[0]);
	}

	public override void Update ()
	{
		if(forceMove)
		{
			_destination = GameGrid.instance.grid.GridToWorldPosition(forceGridPos);
			worldDirection = (_destination - _actor.transform.position).normalized;
			float speed = throwSpeed * Time.deltaTime;
			if(speed >= Vector3.Distance(_actor.transform.position, _destination))
			{
				_actor.transform.position = _destination;
				_actor.transform.position += new Vector3
					(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
					 _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
				
				Exit();
				
				DeathBallAbility deathBallState = _thrownBy.puzzleStateMachine.GetState(SpecialAbilityType.DeathBall.ToString()) as DeathBallAbility;
				deathBallState.FinishedThrow();
			}
			else
			{
				Vector3 newDirection = (_destination - _actor.transform.position).normalized;
				_direction = new Point((int)newDirection.x, (int)newDirection.y);
				_actor.transform.position += worldDirection * speed;
				Move(_direction);
			}
		}
		else
		{
			float speed = throwSpeed  * Time.deltaTime;
			// Under SuperSpeed the step uses unscaledDeltaTime, so the distance per frame does not
			// depend on Time.timeScale.
			if(StatusEffectsManager.AnyCharacterHasEffect(StatusEffectType.SuperSpeed))
			{
				speed = throwSpeed  * Time.unscaledDeltaTime;
			}

			if(speed >= Vector3.Distance(_actor.transform.position, _destination))
			{
				_actor.transform.position = _destination;
				Move(_direction);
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

	public override void Exit()
	{
		forceMove = false;
		PuzzleModeController.RemoveNonIdleState(this);
	}

	private void Move(Point direction)
	{
		if(forceMove)
			return;
		
		_direction = direction;
		GameGridTileData data = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction);
		if(data == null)
		{
			// The second lookup returns null when even the extended search finds no tile, which is
			// the static-tile case.
			data = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction, true);
			// Find next tile, scenario for static tile
			if(data == null)
			{
				// A diagonal move keeps only one axis. If the ball's x is outside the columns, y
				// is dropped; otherwise x is dropped. For example, at (-1,3) heading (1,1) the
				// ball tries (0,3).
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

					data = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction, true);

					if(data != null)
					{
						_destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition) + new Vector3
					    (_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
					     _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);

						worldDirection = (_destination - _actor.transform.position).normalized;

						GameGrid.instance.SwapObjects(_gridObject.gridPosition, data.gridPosition, false);
						return;
					}
				}

				// The loop result supplies the wrapped cell and direction. The ball is swapped
				// there with the flag set to true, and Move recurses from the new cell.
				GameGridLoopResult result = GameGrid.instance.GetLoopResult(_gridObject.gridPosition, direction);

				GameGrid.instance.SwapObjects(_gridObject.gridPosition, result.position, true);

				Move(result.direction);
			}
			else
			{
				_destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition) + new Vector3
				(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
				 _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
				
				worldDirection = (_destination - _actor.transform.position).normalized;
				GameGrid.instance.SwapObjects(_gridObject.gridPosition, data.gridPosition, false);
			}
		}
		else if(data.topObject == null)
		{
			// Reaching an empty tile inside the grid ends the loop. The ball swaps into the tile
			// and THROWN continues with the same direction.
			if(!forceMove)
			{
				GameGrid.instance.SwapObjects(_gridObject.gridPosition, data.gridPosition, false);
				
				ChangeState(PPGirlAIStateNames.THROWN, new object[] {
					direction
				});
			}
		}
		else if(data.topObject.tag.Equals("Player") && !data.topObject.GetComponent<PPGirl>().isDead)
		{
			// Same catch rule as in the thrown state: another living girl catches the ball, and
			// reaching the thrower sends it back.
			if(data.topObject.GetComponent<PPGirl>() != _thrownBy)
				ChangeState(PPGirlAIStateNames.CAUGHT, new object[] {
					data.topObject
				});
			else
				ReturnToThrower();
		}
		else if(data.topObject.tag.Equals("Enemy"))
		{
			// Only the Enemy tag is handled here. Interactable objects reach the final else branch
			// and send the ball back.
			EnemyActor eActor = data.topObject.GetComponent<EnemyActor>();
			if(eActor.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.SPAWN))
			{
				_destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition) + new Vector3
					(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
					 _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
				worldDirection = (_destination - _actor.transform.position).normalized;
				
				// Unlike the thrown state, a spawning enemy is not entered. The ball aims at it
				// but returns, and Update's homing overwrites _destination on the next frame.
				ReturnToThrower();
			}
			else if(!GameSettings.instance.bumpBeforeMatch)
			{
				CameraShake.instance.SetPositionIntensity(7f, 7f, 0);
				ReturnToThrower();
			}
			else
			{
				// Destructible tile logic
				Actor actor = data.topObject.GetComponent<Actor>();
				// These Bomb and Crate checks apply only to objects tagged Enemy, because of the
				// branch they sit in.
				if(actor as Bomb != null)
				{
					if(actor.puzzleStateMachine.activeStateName != "detonate")
					{
						actor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.DETONATE);
						ReturnToThrower();
						return;
					}
				}
				else if(actor as Crate != null)
				{
					actor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.BREAKOPEN, true);
					ReturnToThrower();
					return;
				}

				BumpCheckResult bump = BumpChecker.GetBump(_gridObject, data.topObject,direction);
				if(bump.enemies.Count > 0)
				{
					int lastIndex = bump.enemies.Count - 1;
					// Same chain handling as the thrown state: the last actor may be caught by a
					// player past the chain, the others get BUMP delayed by bumpDelay times their
					// index, and the ball itself is skipped.
					for(int index = lastIndex; index >= 0; index--)
					{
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
					ReturnToThrower();
				}
			}
		}
		else if(data.topObject.tag.Equals("Collectible"))
		{
			data.topObject.GetComponent<Collectible>().Collect(_thrownBy);

			_destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition) + new Vector3
				(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
				 _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);

			worldDirection = (_destination - _actor.transform.position).normalized;

			GameGrid.instance.SwapObjects(_gridObject.gridPosition, data.gridPosition, false);
		}
		else if(data.topObject.tag.Equals("TileEffector"))
		{
			// Every tile effector is entered and affects the ball. Jello direction and spikes get
			// no special case here.
			_destination = GameGrid.instance.grid.GridToWorldPosition(data.gridPosition) + new Vector3
			(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
			 _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);

			worldDirection = (_destination - _actor.transform.position).normalized;
			TileEffector effector = data.topObject.GetComponent<TileEffector>();
			effector.AffectActor(_actor);

			_gridObject.RemoveFromGrid();
			GameGrid.instance.AddToGrid(_gridObject, data.gridPosition, false, false);
		}
		else
		{
			ReturnToThrower();
		}
	}

	/// <summary>
	/// Only switches Update to homing. Unlike the thrown state, it plays no sound.
	/// </summary>
	private void ReturnToThrower()
	{
		forceMove = true;
		
		forceGridPos = _thrownBy.GetComponent<GameGridObject>().gridPosition;
	}
}
