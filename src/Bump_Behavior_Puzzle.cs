using UnityEngine;

/// <summary>
/// An enemy pushed one tile by a bump. Its grid tile changes at once, so the pushes of a line,
/// started from the far end, each find the tile ahead already free; the slide itself waits for
/// the delay, so the line moves one after another. On arrival the enemy checks for a match.
/// </summary>
public class Bump_Behavior_Puzzle : State
{
	private EnemyActor _actor;
	private GameGridObject _gridObject;

	private GameGridObject bumpSource;
	private Point bumpSourceDirection;
	private Point direction;

	private Vector3 destination;
	private Vector3 worldDirection;
	private float delay;
	private TileEffector tileEffector;

	public float bumpSpeed = 750f;
	public string bumpSfxName = "Audio/Sound/sfx_npc_bump";

	public event System.Action OnEnteredBump;

	public Bump_Behavior_Puzzle(EnemyActor actor)
	{
		_actor = actor;
		_gridObject = _actor.GetComponent<GameGridObject>();
	}

	/// <summary>
	/// Expects args as (bump source, source direction, one-tile direction, delay in seconds).
	/// </summary>
	public override void Enter(params object[] args)
	{
		PuzzleModeController.AddNonIdleState(this);
		if (OnEnteredBump != null)
		{
			OnEnteredBump();
		}

		bumpSource = args[0] as GameGridObject;
		bumpSourceDirection = (Point)args[1];
		direction = (Point)args[2];
		delay = (args.Length > 3) ? (float)args[3] : 0f;
		tileEffector = null;

		_actor.CancelChosenToAct();

		GameGridTileData tileToMoveTo = GameGrid.instance.GetDataAtGridPosition(_gridObject.gridPosition + direction);
		destination = GameGrid.instance.grid.GridToWorldPosition(tileToMoveTo.gridPosition) + new Vector3(_gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, _gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);

		GameGridObject topObject = tileToMoveTo.topObject;
		if (topObject != null && topObject.tag.Equals("Collectible"))
		{
			topObject.GetComponent<Collectible>().Collect(_actor, null);
			topObject = tileToMoveTo.topObject;
		}

		if (topObject == null)
		{
			GameGrid.instance.SwapObjects(_gridObject.gridPosition, tileToMoveTo.gridPosition, false);
		}
		else
		{
			// A tile effector stays where it is, so the enemy is stacked on its tile rather than
			// swapped with it, and is affected once it arrives.
			tileEffector = topObject.GetComponent<TileEffector>();
			_gridObject.RemoveFromGrid();
			GameGrid.instance.AddToGrid(_gridObject, tileToMoveTo.gridPosition, false, false);
		}

		if (delay <= 0f)
		{
			StartSlide();
		}
	}

	private void StartSlide()
	{
		worldDirection = (destination - _actor.transform.position).normalized;
		CameraShake.instance.SetPositionIntensity((Vector3)direction * 6f);
		GFAudioManager.instance.PlayClipFromResources(bumpSfxName, GFAudioManager.SFX_GROUP, string.Empty, 1f);
		// The hit animation is skipped while flipped, so the flip animation is not overwritten.
		if (!_actor.HasStatusEffect(StatusEffectType.TurtleFlip))
		{
			_actor.animationController.Play("Hit_Puzzle", true);
		}
	}

	public override void Update()
	{
		if (delay > 0f)
		{
			delay -= Time.deltaTime;
			if (delay > 0f)
			{
				return;
			}
			StartSlide();
		}

		float moveU = bumpSpeed * Time.deltaTime;
		if (StatusEffectsManager.AnyCharacterHasEffect(StatusEffectType.SuperSpeed))
		{
			moveU = bumpSpeed * Time.unscaledDeltaTime;
		}
		// Snapping once a step would reach or pass the target prevents overshoot.
		if (moveU >= Vector3.Distance(_actor.transform.position, destination))
		{
			_actor.transform.position = destination;
			if (!_actor.HasStatusEffect(StatusEffectType.TurtleFlip))
			{
				_actor.animationController.Play("Idle");
			}
			if (tileEffector != null)
			{
				tileEffector.AffectActor(_actor);
			}
			if (!_actor.isDead)
			{
				ChangeState(PPGirlAIStateNames.CHECK_MATCH, new object[]
				{
					direction
				});
			}
		}
		else
		{
			_actor.transform.position += worldDirection * moveU;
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
