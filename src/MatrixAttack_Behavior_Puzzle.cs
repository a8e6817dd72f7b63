using UnityEngine;
using DG.Tweening;

/// <summary>
/// A girl's matrix attack in Puzzle mode: she has dashed into an enemy, or caught one thrown at
/// her, and holds it. Time slows, arrows around her show where it can be thrown, and a swipe or an
/// arrow tap hurls it from her tile in that direction. Swipes that lead nowhere are ignored. While
/// held, the enemy and the girl are off the grid, as with a caught bomb or crate.
/// </summary>
public class MatrixAttack_Behavior_Puzzle : State
{
	private PPGirl _ppGirl;
	private GameGridObject _gridObject;

	private GameGridObject target;
	private EnemyActor targetEnemy;
	private Point gridPosition;
	private PuzzleMode_GUI_Arrows arrows;

	public float targetTimeScale = 0.2f;
	public float reductionRate = -1.0f;
	public float targetZoomFactor = 1.2f;
	public float approachDistancePercent = 0.75f;
	public float approachSpeedFactor = 0.03f;

	private bool holding;
	private bool slowingTime;
	private bool targetTimeScaleReached;
	private Tweener approachTween;

	public MatrixAttack_Behavior_Puzzle(PPGirl ppGirl)
	{
		_ppGirl = ppGirl;
		_gridObject = _ppGirl.GetComponent<GameGridObject>();
	}

	/// <summary>
	/// args[0] is the GameGridObject of the enemy, on the tile next to hers.
	/// </summary>
	public override void Enter(params object[] args)
	{
		PuzzleModeController.AddNonIdleState(this);
		PuzzleModeController.ResetLoopCount();

		GameGrid gameGrid = GameGrid.instance;
		target = args[0] as GameGridObject;
		targetEnemy = target.GetComponent<EnemyActor>();
		targetEnemy.PPGThrownBy = _ppGirl;
		targetEnemy.CancelChosenToAct();
		gridPosition = _gridObject.gridPosition;
		holding = true;

		// Her first matrix attack under super speed sets the effect off (its own slow time and
		// extra turns), so the attack adds no slow motion of its own then.
		bool superSpeed = false;
		if (_ppGirl.HasStatusEffect(StatusEffectType.SuperSpeed))
		{
			SuperSpeedEffect superSpeedEffect = _ppGirl.GetStatusEffect<SuperSpeedEffect>();
			if (!superSpeedEffect.effectOfficallyActive)
			{
				superSpeedEffect.EnteredMatrixAttack();
			}
			superSpeed = true;
		}

		slowingTime = !superSpeed;
		targetTimeScaleReached = false;
		if (slowingTime)
		{
			SpeedLines.instance.ActivateSpeedLines();
			GameCamera.instance.targetZoomFactor = targetZoomFactor;
		}

		// The enemy is drawn toward her while the player picks a direction. The tween is speed
		// based, so its second argument is a speed: 1200 * 0.03 = 36 units per second.
		Point approachDirection = gridPosition - target.gridPosition;
		float approachDistance = gameGrid.grid.tileWidth * approachDistancePercent;
		_ppGirl.FacePosition(target.transform.position);
		if (!targetEnemy.HasStatusEffect(StatusEffectType.TurtleFlip))
		{
			targetEnemy.animationController.Play("Hit_Puzzle", true);
		}
		GameGrid.instance.RemoveFromGrid(target);
		approachTween = target.transform.DOMove(target.transform.position + new Vector3(approachDirection.x, -approachDirection.y) * approachDistance, 1200 * approachSpeedFactor).SetSpeedBased();
		_ppGirl.animationController.Play("smashdown_anticipation", true);
		_ppGirl.animationController.AddToQueue("smashdown_loop");

		Vector3 worldPosition = gameGrid.grid.GridToWorldPosition(gridPosition);
		arrows = ObjectPool.GetObjectFromResource<PuzzleMode_GUI_Arrows>("Prefabs/GUI/PuzzleMode_GUI_Arrows", worldPosition, true);
		arrows.Init(_ppGirl.characterName, worldPosition, HandleSwipeOccurred);

		// When the device is upside down every offset is mirrored, so the arrow shown for a
		// direction checks the tile the player sees in that direction.
		int deviceMultiplier = (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown) ? -1 : 1;
		arrows.up.gameObject.SetActive(CanThrowTo(GridDirection.up * deviceMultiplier));
		arrows.upLeft.gameObject.SetActive(CanThrowTo(GridDirection.upLeft * deviceMultiplier));
		arrows.left.gameObject.SetActive(CanThrowTo(GridDirection.left * deviceMultiplier));
		arrows.downLeft.gameObject.SetActive(CanThrowTo(GridDirection.downLeft * deviceMultiplier));
		arrows.down.gameObject.SetActive(CanThrowTo(GridDirection.down * deviceMultiplier));
		arrows.downRight.gameObject.SetActive(CanThrowTo(GridDirection.downRight * deviceMultiplier));
		arrows.right.gameObject.SetActive(CanThrowTo(GridDirection.right * deviceMultiplier));
		arrows.upRight.gameObject.SetActive(CanThrowTo(GridDirection.upRight * deviceMultiplier));

		SwipeManager.instance.SwipeOccurred += HandleSwipeOccurred;

		// She leaves the grid last, so the arrow checks above still see the tiles around her as
		// they were; the throw puts her back.
		_gridObject.RemoveFromGrid();
	}

	/// <summary>
	/// Whether a throw in the direction leads anywhere: onto a free tile, a pickup, a line the throw
	/// can push, a spawning enemy or another girl, or off the field where it may loop. Diagonals only when diagonal throwing is on, and only along the allowed swipe
	/// directions when those are limited.
	/// </summary>
	private bool CanThrowTo(Point direction)
	{
		PuzzleModeController controller = PuzzleModeController.instance;
		if (!controller.diagonalThrowingEnabled && direction.IsDiagonal())
		{
			return false;
		}
		if (controller.limitSwipeDirection.Count > 0 && !controller.limitSwipeDirection.Contains(direction))
		{
			return false;
		}

		GameGrid gameGrid = GameGrid.instance;
		Point point = gridPosition + direction;
		if (!gameGrid.IsGridPositionInBounds(point))
		{
			GameGridTileData loopData = gameGrid.GetDataAtGridPosition(point, true);
			return loopData != null && !gameGrid.isDataStatic(loopData) && PuzzleModeController.CanLoop(gameGrid.GetPortalIDByPosition(point));
		}

		GameGridObject tileObject = gameGrid.GetObjectAtGridPosition(point);
		if (tileObject == null || tileObject.tag.Equals("Collectible") || IsLeftToThrownState(tileObject))
		{
			return true;
		}
		if (tileObject.tag.Equals("Enemy") || tileObject.tag.Equals("Interactable") || tileObject.tag.Equals("Player"))
		{
			return BumpChecker.GetBump(target, tileObject, direction).enemies.Count > 0;
		}
		return false;
	}

	/// <summary>
	/// Another girl catches the enemy, and a spawning enemy is flown over; the thrown state sees to
	/// both.
	/// </summary>
	private static bool IsLeftToThrownState(GameGridObject tileObject)
	{
		return (tileObject.tag.Equals("Player") && !tileObject.GetComponent<PPGirl>().isDead)
			|| (tileObject.tag.Equals("Enemy") && tileObject.GetComponent<EnemyActor>().puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.SPAWN));
	}

	public override void Update()
	{
		// Unscaled time keeps running while paused, so the slowdown must not advance then.
		if (!slowingTime || Pause.instance.isPaused)
		{
			return;
		}
		if (!targetTimeScaleReached)
		{
			// Time scale falls by reductionRate per real second and snaps to the target on the
			// step that would pass it.
			if (Time.timeScale + reductionRate * Time.unscaledDeltaTime <= targetTimeScale)
			{
				Time.timeScale = targetTimeScale;
				targetTimeScaleReached = true;
			}
			else
			{
				Time.timeScale += reductionRate * Time.unscaledDeltaTime;
			}
		}
	}

	public override void LateUpdate()
	{
	}

	private void HandleSwipeOccurred(SwipeResult result)
	{
		if (!holding || !PuzzleModeController.instance.allowSwipe)
		{
			return;
		}

		// The swipe is rotated by the camera's roll so a swipe toward the top of the screen still
		// maps to grid-up when the view is rotated.
		Vector2 worldDirection = Quaternion.Euler(0, 0, Camera.main.transform.localRotation.eulerAngles.z) * result.direction;
		Point direction = GameGrid.instance.grid.WorldToGridDirection(worldDirection);
		if (direction == Point.zero || !CanThrowTo(direction))
		{
			return;
		}
		Throw(direction);
	}

	/// <summary>
	/// Hurls the enemy from her tile. A free tile, a pickup or the loop area takes it at once and
	/// it flies on from there; a spawning enemy or another girl is left to the thrown state; an
	/// enemy, interactable or fainted girl in the way is bumped, the held enemy heading the line.
	/// </summary>
	private void Throw(Point direction)
	{
		GameGrid gameGrid = GameGrid.instance;
		Point point = gridPosition + direction;
		GameGridObject tileObject = gameGrid.GetObjectAtGridPosition(point);

		holding = false;
		KillTweens();
		RestoreTime();
		_ppGirl.FacePosition(_ppGirl.transform.position + new Vector3(direction.x, -direction.y));
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_char_autoattack1", GFAudioManager.SFX_GROUP, string.Empty, 1f);
		_ppGirl.animationController.PlayFromFrame("smashdown", 0, true);
		_ppGirl.animationController.AddToQueue("idle_puzzle");

		// The enemy's throw starts before she goes idle, so the board never reads as idle in
		// between.
		if (!gameGrid.IsGridPositionInBounds(point))
		{
			gameGrid.AddToGrid(target, point);
			gameGrid.AddToGrid(_gridObject, gridPosition);
			targetEnemy.puzzleStateMachine.ChangeState(PPGirlAIStateNames.THROWN_LOOP, direction);
		}
		else if (tileObject == null || tileObject.tag.Equals("Collectible"))
		{
			if (tileObject != null)
			{
				tileObject.GetComponent<Collectible>().Collect(targetEnemy, null);
			}
			gameGrid.AddToGrid(target, point);
			gameGrid.AddToGrid(_gridObject, gridPosition);
			targetEnemy.puzzleStateMachine.ChangeState(PPGirlAIStateNames.THROWN, direction);
		}
		else if (IsLeftToThrownState(tileObject))
		{
			gameGrid.AddToGrid(target, gridPosition);
			targetEnemy.puzzleStateMachine.ChangeState(PPGirlAIStateNames.THROWN, direction, true);
			gameGrid.AddToGrid(_gridObject, gridPosition);
		}
		else
		{
			BumpCheckResult bump = BumpChecker.GetBump(target, tileObject, direction);
			gameGrid.AddToGrid(target, gridPosition);
			// From the far end back, so each push finds the tile ahead already free; only the last
			// one can land in a living girl's hands.
			int lastIndex = bump.enemies.Count - 1;
			for (int i = lastIndex; i >= 0; i--)
			{
				if (i == lastIndex && bump.lastTileObject != null && bump.lastTileObject.tag.Equals("Player") && !bump.lastTileObject.GetComponent<PPGirl>().isDead)
				{
					bump.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, bump.lastTileObject);
				}
				else
				{
					bump.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP, target, bump.directions[0], bump.directions[i], GameSettings.instance.bumpDelay * i);
				}
			}
			gameGrid.AddToGrid(_gridObject, gridPosition);
		}
		ChangeState(PPGirlAIStateNames.IDLE);
	}

	/// <summary>
	/// Ends the slow motion, the zoom and the speed lines, if this attack started them.
	/// </summary>
	private void RestoreTime()
	{
		if (!slowingTime)
		{
			return;
		}
		slowingTime = false;
		Time.timeScale = 1;
		GameCamera.instance.targetZoomFactor = 1f;
		SpeedLines.instance.DeactivateSpeedLines();
	}

	private void KillTweens()
	{
		if (approachTween != null)
		{
			approachTween.Kill();
			approachTween = null;
		}
	}

	public override void Exit()
	{
		SwipeManager.instance.SwipeOccurred -= HandleSwipeOccurred;
		KillTweens();
		RestoreTime();
		// Left without a throw (the mode changed): both go back on the grid, the enemy on the
		// nearest free tile to where it stood.
		if (holding)
		{
			holding = false;
			GameGrid.instance.AddToGrid(_gridObject, gridPosition);
			Point enemyPosition = PuzzleModeController.instance.SpiralSearch(target.prevGridPosition.x, target.prevGridPosition.y, GameGrid.instance.columns * 2 - 1, GameGrid.instance.rows * 2 - 1);
			GameGrid.instance.AddToGrid(target, enemyPosition, true, false);
		}
		ObjectPool.PoolObject(arrows.gameObject);
		PuzzleModeController.RemoveNonIdleState(this);
	}
}
