/*
 * Runs the green enemy's dash in puzzle mode as a chain of one-tile steps. Enter either sends the
 * actor back to its home position or starts the first step. Update moves the actor toward the
 * destination at a fixed speed, snaps it there on arrival and calls Move again with the stored
 * direction. Move reads the next tile's top object and either sets a new destination or calls
 * StopMove, which destroys the actor, so every dash ends with the green destroying itself.
 * PlaySuccess chooses the dash animation by mapping the grid direction to a screen direction for
 * the current orientation.
 */
using UnityEngine;

/// <summary>
/// Green enemy for puzzle mode that dashes across tiles
/// </summary>
public class DashAttack_Behavior_Puzzle : State
{
	private EnemyGreenActor greenActor;
	private GameGridObject gridObject;
	/// <summary>
	/// Grid step that is repeated on each arrival; a jello tile can replace it with the tile's own
	/// direction partway through a dash.
	/// </summary>
	private Point direction;
	private Vector3 destination;
	private Vector3 worldDirection;
	private DamageInfo damageInfo;
	public float rotateAngle = 45f;
	private float moveSpeed = 500f;
	/// <summary>
	/// Set when the dash passes a jello tile, so the animation for the new direction plays when the
	/// actor reaches that tile rather than when it sets off.
	/// </summary>
	private bool playSuccessOnArrival;

	/// <summary>
	/// Constructor for Enemy Dash State Puzzle
	/// </summary>
	/// <param name="actor"></param>
	public DashAttack_Behavior_Puzzle(Actor actor, DamageInfo dashDamageInfo)
	{
		greenActor = (EnemyGreenActor) actor;
		gridObject = greenActor.GetComponent<GameGridObject>();
		damageInfo = dashDamageInfo;
	}

	public override void Enter(params object[] args)
	{
		PuzzleModeController.AddNonIdleState(this);
		PuzzleModeController.ResetLoopCount();

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_green_dash", GFAudioManager.SFX_GROUP);

		// Restore green (to home position) in case pushback moved the actor at end of turn and
		// didn't change to move state fast enough
		if (greenActor.transform.position != gridObject.homePosition)
		{
			// The direction is stored but no step is taken yet; when Update reaches home it calls
			// Move with this direction, so the dash still starts from the home tile.
			direction = (Point)args[0];
			destination = gridObject.homePosition;
			worldDirection = (destination - greenActor.transform.position).normalized;
		}
		else
		{
			Move((Point)args[0]);
		}

	}

	private void Move(Point direction)
	{
		this.direction = direction;
		// Without a grid the next tile can't be found, so the dash ends at once by destroying the
		// actor.
		if (gridObject == null || gridObject.gameGrid == null)
		{
			StopMove();
			return;
		}
		GameGridTileData moveData = gridObject.gameGrid.GetDataAtGridPosition(gridObject.gridPosition + direction);

		// A null tile means the step would leave the grid, which ends the dash.
		if (moveData == null)
		{
			StopMove();
		}
		else if (moveData.topObject == null)
		{
			PlaySuccess(direction);

			destination = gridObject.gameGrid.grid.GridToWorldPosition(moveData.gridPosition)
						+ new Vector3(gridObject.positionOffset.x * gridObject.gameGrid.offsetMultiplier.x,
									  gridObject.positionOffset.y * gridObject.gameGrid.offsetMultiplier.y);
			worldDirection = (destination - greenActor.transform.position).normalized;

			// The grid is updated before the actor starts moving, so the next Move call looks up
			// the tile beyond this one.
			gridObject.gameGrid.SwapObjects(gridObject.gridPosition, moveData.gridPosition);   // Temporarily update grid while moving
		}
		// Check if we can just swap with what's on our destination tile
		// dynamic enemies and interactables
		else if (((moveData.topObject.tag.Equals("Enemy") && !moveData.topObject.isStatic)
				  || moveData.topObject.tag.Equals("Interactable")))
		{
			PlaySuccess(direction);

			destination = gridObject.gameGrid.grid.GridToWorldPosition(moveData.gridPosition)
						+ new Vector3(gridObject.positionOffset.x * gridObject.gameGrid.offsetMultiplier.x,
									  gridObject.positionOffset.y * gridObject.gameGrid.offsetMultiplier.y);
			worldDirection = (destination - greenActor.transform.position).normalized;

			// Movable enemies and interactables stay on the target tile, so the green is removed
			// from its tile and added on top at the target instead of swapping with them.
			gridObject.RemoveFromGrid();
			GameGrid.instance.AddToGrid(gridObject, moveData.gridPosition, false);
		}
		// collectibles
		else if (moveData.topObject.tag.Equals("Collectible"))
		{
			moveData.topObject.GetComponent<Collectible>().Collect(greenActor);

			PlaySuccess(direction);

			destination = gridObject.gameGrid.grid.GridToWorldPosition(moveData.gridPosition)
						+ new Vector3(gridObject.positionOffset.x * gridObject.gameGrid.offsetMultiplier.x,
									  gridObject.positionOffset.y * gridObject.gameGrid.offsetMultiplier.y);
			worldDirection = (destination - greenActor.transform.position).normalized;

			gridObject.gameGrid.SwapObjects(gridObject.gridPosition, moveData.gridPosition);   // Temporarily update grid while moving
		}
		// player
		else if (moveData.topObject.tag.Equals("Player")
				  && !moveData.topObject.GetComponent<PPGirl>().isDead)
		{
			// Hitting a live player ends the dash on the spot: the player takes damage if it has a
			// ReactToDamage, gets GreenSlow, and the green destroys itself without moving.
			PlaySuccess(direction);

			ReactToDamage reactToDamage = moveData.topObject.GetComponent<ReactToDamage>();
			if (reactToDamage != null)
			{
				reactToDamage.React(damageInfo);
			}
			moveData.topObject.GetComponent<PPGirl>().AddStatusEffect(StatusEffectType.GreenSlow);
			StopMove();
		}
		// tile effects
		else if (moveData.topObject.tag.Equals("TileEffector"))
		{
			bool play = true;
			TileEffector tileEffector = moveData.topObject.GetComponent<TileEffector>();
			Point jelloNewDirection = Point.zero;

			// The stored direction takes the jello tile's MoveDirection, so the step after this
			// one follows the bounce, while this step still ends on the jello tile.
			if (tileEffector is JelloBounceTile)
			{
				jelloNewDirection = direction;
				this.direction = ((JelloBounceTile)tileEffector).MoveDirection;
			}
			else if (tileEffector is SpikeTile && ((SpikeTile)tileEffector).SpikesActive)
			{
				// dash into closed spikes, no movement
				play = false;
				StopMove();
			}
			tileEffector.AffectActor(greenActor);
			if (play)
			{
				if (!(tileEffector is JelloBounceTile))
				{
					// Any effector other than jello plays the animation at once; jello defers it
					// to arrival, when Update plays it with the bounce direction.
					PlaySuccess(direction);
				} else
				{
					playSuccessOnArrival = true;
				}

				destination = gridObject.gameGrid.grid.GridToWorldPosition(moveData.gridPosition)
							+ new Vector3(gridObject.positionOffset.x * gridObject.gameGrid.offsetMultiplier.x,
										  gridObject.positionOffset.y * gridObject.gameGrid.offsetMultiplier.y);
				worldDirection = (destination - greenActor.transform.position).normalized;


				gridObject.RemoveFromGrid();
				GameGrid.instance.AddToGrid(gridObject, moveData.gridPosition, false);
			}

		}
		else
		{
			// Every other occupant, including static enemies and a player that is already dead,
			// ends the dash by destroying the green.
			StopMove();
		}
	}

	/// <summary>
	/// Ends a dash: the actor is flagged as destroyed by suicide and takes damage equal to its full
	/// MaxHealth.
	/// </summary>
	private void StopMove()
	{
		greenActor.ResetAnimationControllerRotation();
		greenActor.destroyedBySuicide = true;
		greenActor.health.TakeDamage(greenActor.health.MaxHealth);
	}

	public override void Update()
	{
		// At 500 units per second and a 0.02 second frame the step is 10 units, so any remaining
		// distance of 10 or less snaps to the destination.
		float moveDistanceThisFrame = moveSpeed * 1f * Time.deltaTime;
		if (moveDistanceThisFrame >= Vector3.Distance(greenActor.transform.position, destination))
		{
			// Close enough to snap into place (within speed multiplied by delta time)
			greenActor.transform.position = destination;
			if (playSuccessOnArrival)
			{
				playSuccessOnArrival = false;
				PlaySuccess(direction);
			}
			// Arrival starts the next step right away, so the dash keeps going until Move reaches
			// a case that calls StopMove.
			Move(direction);
		}
		else
		{
			greenActor.transform.position += worldDirection * moveDistanceThisFrame;
		}
	}

	private void PlaySuccess(Vector2 direction)
	{
		greenActor.FacePosition(greenActor.transform.position + (Vector3)direction);

		switch (GetActualScreenDirection(direction))
		{
			case Direction.Up:
				greenActor.animationController.Play("DashUp", true);
				greenActor.ResetAnimationControllerRotation();
				break;
			case Direction.Down:
				greenActor.animationController.Play("DashDown", true);
				greenActor.ResetAnimationControllerRotation();
				break;
			default:
				greenActor.animationController.Play("DashForward", true);
				// Only diagonal directions tilt the forward animation: in portrait a positive y
				// gives a tilt of minus rotateAngle, and in landscape the sign is flipped.
				if (direction.x != 0 && direction.y != 0)
				{
					Vector3 rot = greenActor.animationController.transform.localRotation.eulerAngles;

					// Rotate in correct direction based on orientation
					if (ScreenOrientationManager.instance.curOrientation.Equals(DeviceOrientation.Portrait))
					{
						rot.z = direction.y > 0 ? -rotateAngle : rotateAngle;
					}
					else
					{
						rot.z = direction.y > 0 ? rotateAngle : -rotateAngle;
					}

					greenActor.animationController.transform.localRotation = Quaternion.Euler(rot);
				}
				break;
		}
	}

	/// <summary>
	/// Portrait maps grid x below zero to Up and x above zero to Down, with y above zero as Right;
	/// landscape reverses all three. For example, (-1,0) gives Up in portrait and Down in
	/// landscape.
	/// </summary>
	private Direction GetActualScreenDirection(Vector2 gridDirection)
	{
		if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait)
		{
			if (gridDirection.x < 0)
			{
				return gridDirection.y == 0 ? Direction.Up : gridDirection.y > 0 ? Direction.UpRight : Direction.UpLeft;
			}
			else if (gridDirection.x > 0)
			{
				return gridDirection.y == 0 ? Direction.Down : gridDirection.y > 0 ? Direction.DownRight : Direction.DownLeft;
			}
			else
			{
				return gridDirection.y > 0 ? Direction.Right : Direction.Left;
			}
		}
		else
		{
			if (gridDirection.x < 0)
			{
				return gridDirection.y == 0 ? Direction.Down : gridDirection.y > 0 ? Direction.DownLeft : Direction.DownRight;
			}
			else if (gridDirection.x > 0)
			{
				return gridDirection.y == 0 ? Direction.Up : gridDirection.y > 0 ? Direction.UpLeft : Direction.UpRight;
			}
			else
			{
				return gridDirection.y > 0 ? Direction.Left : Direction.Right;
			}
		}
	}

	/// <summary>
	/// Removes the state from the non-idle set that Enter added it to and reports that the actor
	/// has finished its actions.
	/// </summary>
	public override void Exit()
	{
		PuzzleModeController.RemoveNonIdleState(this);
		greenActor.FinishedAllActions();
	}
	public override void LateUpdate()
	{
	}
}
