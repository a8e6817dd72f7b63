/*
 * Moves an enemy across the grid one tile at a time in a fixed direction, repeating until
 * something stops it. Enter turns the actor toward the world position of targetGridPosition and
 * calls Move with the Point in args[0]. Move looks at the neighbouring tile and decides whether to
 * walk, displace, collect, hit, bounce or stop. When it continues, it moves the actor's grid
 * occupancy to the new cell and sets destination and worldDirection. Update slides the transform
 * toward destination and, on arrival, calls Move again with the saved direction. StopMove ends the
 * run by dealing the actor its full health as damage.
 */
using UnityEngine;
using DG.Tweening;

public class MoveToGridPos2Behavior : State
{
	//what position are we moving to
	private Vector2 targetGridPosition;

	private EnemyActor actor;
	private GameGridObject gridObject;
	/// <summary>
	/// Tilt in degrees put on the DashForward clip for diagonal moves. Its sign depends on screen
	/// orientation and on the vertical part of the direction.
	/// </summary>
	public float rotateAngle = 45f;

	//direction we are moving
	private Point direction;

	//where we are actually moving to, in world position
	private Vector3 destination,
					worldDirection;

	//our move speed
	private float moveSpeed = 500f;

	//damage info to apply on hit - this is us attacking ze pepe
	private DamageInfo damageInfo;

	/// <summary>
	/// Set when a jello tile changes our direction, so the dash clip plays on arrival and faces the
	/// new direction rather than the old one.
	/// </summary>
	private bool playSuccessOnArrival;


	public MoveToGridPos2Behavior(EnemyActor actor)
	{
		this.actor = actor;
		gridObject = actor.GetComponent<GameGridObject>();
	}

	/// <summary>
	/// args[0] must be a Point. The state is added to the puzzle controller's non-idle set here and
	/// removed again in Exit.
	/// </summary>
	public override void Enter(params object[] args)
	{
		PuzzleModeController.AddNonIdleState(this);
		//rotate us to face the target position
		Vector3 worldTarget =  GameGrid.instance.grid.GridToWorldPosition(targetGridPosition) + new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
		actor.FacePosition(worldTarget);

		//start our move, will contribute to our grid position when we arrive
		Move((Point)args[0]);
	}

	/// <summary>
	/// Every branch that continues updates grid occupancy before the actor visibly arrives, so grid
	/// lookups already see the target cell as taken during the slide. A null cell means the
	/// position is off the grid, and the move stops.
	/// </summary>
	private void Move(Point direction)
	{
		//save our direction arg, cuz we need it later once we arrive at our adjacnet tile position
		this.direction = direction;

		//get the grid tile the specified direction from us
		GameGridTileData cellData = gridObject.gameGrid.GetDataAtGridPosition(gridObject.gridPosition + direction);

		if(cellData == null)
		{
			StopMove();
		}
		else if(cellData.topObject == null)
		{
			PlaySuccess(direction);
			//the grid is empty, so we can walk here n and shit
			destination = gridObject.gameGrid.grid.GridToWorldPosition(cellData.gridPosition) + new Vector3(gridObject.positionOffset.x * gridObject.gameGrid.offsetMultiplier.x, gridObject.positionOffset.y * gridObject.gameGrid.offsetMultiplier.y);
			worldDirection = (destination - actor.transform.position).normalized;
			// The target cell has no top object, so swapping simply exchanges our cell with the
			// empty one.
			gridObject.gameGrid.SwapObjects(gridObject.gridPosition, cellData.gridPosition);

		}
		else if((cellData.topObject.tag.Equals("Enemy") && !cellData.topObject.isStatic) || cellData.topObject.tag.Equals("Interactable"))
		{
			//displace the thing!
			PlaySuccess(direction);
			destination = gridObject.gameGrid.grid.GridToWorldPosition(cellData.gridPosition) + new Vector3(gridObject.positionOffset.x * gridObject.gameGrid.offsetMultiplier.x, gridObject.positionOffset.y * gridObject.gameGrid.offsetMultiplier.y);
			worldDirection = (destination - actor.transform.position).normalized;
			gridObject.RemoveFromGrid();
			GameGrid.instance.AddToGrid(gridObject, cellData.gridPosition);
		}


		else if(cellData.topObject.tag.Equals("Collectible"))
		{
			// The collectible is collected before the swap, so the swap works with the cell as
			// Collect leaves it.
			cellData.topObject.GetComponent<Collectible>().Collect(actor, null);
			PlaySuccess(direction);
			destination = gridObject.gameGrid.grid.GridToWorldPosition(cellData.gridPosition) + new Vector3(gridObject.positionOffset.x * gridObject.gameGrid.offsetMultiplier.x, gridObject.positionOffset.y * gridObject.gameGrid.offsetMultiplier.y);
			worldDirection = (destination - actor.transform.position).normalized;
			gridObject.gameGrid.SwapObjects(gridObject.gridPosition, cellData.gridPosition);
		}
		else if(cellData.topObject.tag.Equals("Player") && !cellData.topObject.GetComponent<PPGirl>().isDead)
		{
			//stop!
			PlaySuccess(direction);

			ReactToDamage reactToDamage = cellData.topObject.GetComponent<ReactToDamage>();

			if(reactToDamage != null)
			{
				reactToDamage.React (damageInfo);
			}

			StopMove();

		}
		else if(cellData.topObject.tag.Equals("TileEffector"))
		{
			// moveDis only becomes false for active spikes. For all other effectors the actor
			// moves onto the tile.
			bool moveDis = true;
			//displace the thing!
			TileEffector tileEffector = cellData.topObject.GetComponent<TileEffector>();
			Point originalDirection = Point.zero;
			if(tileEffector is JelloBounceTile)
			{
				originalDirection = direction;
				// Only the next leg uses the tile's direction. This move still enters the jello
				// cell. Example: moving right into a jello tile whose MoveDirection is up, the
				// actor slides onto that cell, and on arrival Update calls Move(up).
				this.direction = ((JelloBounceTile)tileEffector).MoveDirection;
			} 
			else if(tileEffector is SpikeTile)
			{
				if(((SpikeTile) tileEffector).SpikesActive)
				{
					moveDis = false;
					StopMove();
				}
			}
			// Runs for every tile effector, including active spikes right after StopMove.
			tileEffector.AffectActor(this.actor);

			if(moveDis)
			{
				if(!(tileEffector is JelloBounceTile))
				{
					PlaySuccess(direction);
				}
				else
				{
					playSuccessOnArrival = true;
				}
				destination = gridObject.gameGrid.grid.GridToWorldPosition(cellData.gridPosition) + new Vector3(gridObject.positionOffset.x * gridObject.gameGrid.offsetMultiplier.x, gridObject.positionOffset.y * gridObject.gameGrid.offsetMultiplier.y);
				worldDirection = (destination - actor.transform.position).normalized;
				gridObject.RemoveFromGrid();
				GameGrid.instance.AddToGrid(gridObject, cellData.gridPosition);
			}
		}
		else
		{
			// Any other occupant ends the run, for example a static enemy, an unhandled tag or a
			// dead player.
			StopMove();
		}

	}

	/// <summary>
	/// Stopping means dealing MaxHealth as damage, so the health component ends the actor.
	/// </summary>
	private void StopMove()
	{
		actor.ResetAnimationControllerRotation();
		actor.health.TakeDamage(actor.health.MaxHealth);
	}

	public override void Update()
	{
		//move object in world space, to destination grid position
		float addMoveSpeed = moveSpeed * 1f * Time.deltaTime;

		// Arrival is reached when this frame's step covers the remaining distance. Example: at 500
		// units/s and deltaTime 0.02 the step is 10, so at a distance of 8 the actor snaps onto
		// destination.
		if(addMoveSpeed >= Vector3.Distance(actor.transform.position, destination))
		{
			//we have arrived, after our added move speed is enough to get is to teh end
			actor.transform.position = destination;
			if(playSuccessOnArrival)
			{
				playSuccessOnArrival = false;
				PlaySuccess(direction);
			}
			// Starts the next leg with the saved direction, so the movement carries on tile by
			// tile until a branch in Move stops it.
			Move(direction);
		}
		else
		{
			// worldDirection is normalized, so the actor moves exactly addMoveSpeed units this
			// frame.
			actor.transform.position += worldDirection * addMoveSpeed;
		}
	}

	private void PlaySuccess(Vector2 direction)
	{
		// Faces a point one unit along the grid direction, then picks a clip from the direction as
		// seen on screen.
		actor.FacePosition(actor.transform.position + (Vector3)direction);
		switch(GetActualScreenDirection(direction))
		{
		case Direction.Up:
			actor.animationController.Play("DashUp", true);
			actor.ResetAnimationControllerRotation();
			break;
		case Direction.Down:
			actor.animationController.Play("DashDown", true);
			actor.ResetAnimationControllerRotation();
			break;
		default:
			actor.animationController.Play("DashForward", true);
			// The tilt is only set for diagonals. Straight horizontal moves keep the DashForward
			// rotation unchanged.
			if(direction.x != 0f && direction.y != 0f)
			{
				Vector3 animRot = actor.animationController.transform.localRotation.eulerAngles;
				if(ScreenOrientationManager.instance.curOrientation.Equals(DeviceOrientation.Portrait))
				{
					// Example: in portrait, direction (1,1) maps to UpRight, so DashForward plays
					// with z = -45. In the other orientation it gets +45.
					animRot.z = direction.y > 0? -rotateAngle: rotateAngle;
				}
				else
				{
					animRot.z = direction.y > 0? rotateAngle: -rotateAngle;
				}

				actor.animationController.transform.localRotation = Quaternion.Euler(animRot);
			}
			break;
		}
	}

	/// <summary>
	/// In portrait, grid axes match the screen. In any other orientation both axes are inverted, as
	/// if rotated 180 degrees: (-1,0) gives Right and (0,1) gives Down. A zero direction gives Down
	/// in portrait and Up otherwise.
	/// </summary>
	private Direction GetActualScreenDirection(Vector2 gridDirection)
	{
		if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait)
		{
			if(gridDirection.x < 0)
			{
				return gridDirection.y == 0f? Direction.Left: gridDirection.y > 0? Direction.UpLeft: Direction.DownLeft;
			}
			else if(gridDirection.x > 0)
			{
				return gridDirection.y == 0f? Direction.Right: gridDirection.y > 0? Direction.UpRight: Direction.DownRight;
			}
			else
			{
				return gridDirection.y > 0f? Direction.Up: Direction.Down;
			}
		}
		else
		{
			if(gridDirection.x < 0)
			{
				return gridDirection.y == 0f? Direction.Right: gridDirection.y > 0? Direction.DownRight: Direction.UpRight;
			}
			else if(gridDirection.x > 0)
			{
				return gridDirection.y == 0f? Direction.Left: gridDirection.y > 0? Direction.DownLeft: Direction.UpLeft;
			}
			else
			{
				return gridDirection.y > 0f? Direction.Down: Direction.Up;
			}
		}
	}

	private void MoveComplete()
	{
		//inform our actor we're done, and set us back to idle
		actor.FinishedAllActions();
		actor.animationController.Play("Idle");
		ChangeState(PPGirlAIStateNames.IDLE);
	}

	public override void Exit()
	{
		// Pairs with AddNonIdleState in Enter.
		PuzzleModeController.RemoveNonIdleState(this);
		actor.FinishedAllActions();
	}

	public override void LateUpdate()
	{

	}

}
