/*
 * Plays out a player character catching a crate: time slows, the camera zooms in, the crate drifts
 * toward the catcher while the catcher winds up, and arrow buttons show the open neighbour cells.
 * Enter takes the catching GameGridObject as args[0], lifts both crate and catcher off the grid
 * and starts two speed-based tweens, and Update eases Time.timeScale down. A swipe, or the same
 * handler passed to the arrows, picks a grid direction and, depending on what sits in that
 * neighbour cell, re-adds both to the grid and throws the crate, loops it through a portal, bumps
 * enemies or hands it to another catcher. Exit unsubscribes, stops the tweens and pools the
 * arrows.
 */
using UnityEngine;
using DG.Tweening;

public class Crate_State_Caught : State {
	private Crate _actor;
	private GameGridObject _gridObject;
	private PuzzleMode_GUI_Arrows arrows;
	private GameGrid gameGrid;

	/// <summary>
	/// Tuning values: time slows by reductionRate per real second down to targetTimeScale, and each
	/// tween's speed is 1200 times its factor, so 36 and 24 units per second with these defaults.
	/// </summary>
	public float targetTimeScale = 0.2f;
	public float reductionRate = -1;
	public float targetZoomFactor = 1.2f;
	public float targetPositionPercent = 0.5f;
	public float approachDistancePercent = 0.75f;
	public float approachSpeedFactor = 0.03f;
	public float windUpDistance = 20;
	public float windUpSpeedFactor = 0.02f;

	private GameGridObject target;
	private PPGirl targetGirl;
	private Point targetGridPosition;
	/// <summary>
	/// Set once the slowdown clamps at targetTimeScale; Exit clears it so the next catch ramps down
	/// again.
	/// </summary>
	private bool targetTimeScaleReached;
	private Tweener approachTween;
	private Tweener windUpTween;

	public Crate_State_Caught(Crate actor) {
		_actor = actor;
		_gridObject = _actor.GetComponent<GameGridObject>();
	}

	public override void Enter(params object[] args) {
		PuzzleModeController.AddNonIdleState(this);
		PuzzleModeController.ResetLoopCount();
		SpeedLines.instance.ActivateSpeedLines(true);

		gameGrid = GameGrid.instance;
		// args[0] is the object passed with a CAUGHT state change, as Crate_State_Thrown does with
		// a living player in the next cell.
		target = args[0] as GameGridObject;
		// Kept so the swipe handler still has the catcher's cell after the catcher is taken off
		// the grid at the end of Enter.
		targetGridPosition = target.gridPosition;
		targetGirl = target.GetComponent<PPGirl>();

		if(targetGirl.HasStatusEffect(StatusEffectType.Frozen)) {
			targetGirl.RemoveStatusEffect(StatusEffectType.Frozen);
		}

		_actor.GetComponent<Crate>().PPGThrownBy = targetGirl;

		// Subscribed here and removed in Exit; the Player branch of the handler runs Exit before
		// Enter so the subscription is never doubled.
		SwipeManager.instance.SwipeOccurred += HandleSwipeOccurred;

		GameCamera.instance.targetZoomFactor = targetZoomFactor;

		float offset = gameGrid.grid.tileWidth * approachDistancePercent;
		Point targetPathingDirection;
		// When gridPosition equals Point.zero, the start cell comes from the crate's world
		// position instead.
		Point fromPoint = _gridObject.gridPosition.Equals(Point.zero) ? GameGrid.instance.grid.WorldToGridPosition(_actor.transform.position) : _gridObject.gridPosition;
		Point toPoint = target.gridPosition;
		// Example: crate at (2,5) caught by a girl at (2,3) gives (0,-2); the step is not
		// normalised, so the tween distances below grow with it.
		targetPathingDirection = toPoint - fromPoint;
		targetGirl.FacePosition(_actor.transform.position);

		_gridObject.RemoveFromGrid();

		// Grid y is negated for world space. The crate moves offset (0.75 of a tile width) per
		// unit of the step, and SetSpeedBased turns the second argument into a speed.
		approachTween = _actor.transform.DOMove(_actor.transform.position + new Vector3(targetPathingDirection.x, -targetPathingDirection.y) * offset, 1200 * approachSpeedFactor).SetSpeedBased();
		// The catcher moves further along the crate's direction, away from the crate,
		// windUpDistance per unit of the step.
		windUpTween = targetGirl.transform.DOMove(targetGirl.transform.position + new Vector3(targetPathingDirection.x, -targetPathingDirection.y) * windUpDistance, 1200 * windUpSpeedFactor).SetSpeedBased();

		// The loop is queued after the anticipation and runs until PlaySuccess replaces both with
		// smashdown.
		targetGirl.animationController.Play("smashdown_anticipation", true);
		targetGirl.animationController.AddToQueue("smashdown_loop");

		Vector3 arrowPosition = gameGrid.grid.GridToWorldPosition(target.gridPosition);
		arrows = ObjectPool.GetObjectFromResource<PuzzleMode_GUI_Arrows>("Prefabs/GUI/PuzzleMode_GUI_Arrows", arrowPosition, true);
		arrows.Init(targetGirl.characterName, gameGrid.grid.GridToWorldPosition(target.gridPosition), HandleSwipeOccurred);

		// Upside-down portrait negates every neighbour offset, so each arrow is shown or hidden
		// based on the cell opposite the direction it names.
		int curOrientMulti = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ? -1 : 1;

		arrows.up.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.up * curOrientMulti));
		arrows.upLeft.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.upLeft * curOrientMulti));
		arrows.left.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.left * curOrientMulti));
		arrows.downLeft.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.downLeft * curOrientMulti));
		arrows.down.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.down * curOrientMulti));
		arrows.downRight.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.downRight * curOrientMulti));
		arrows.right.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.right * curOrientMulti));
		arrows.upRight.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.upRight * curOrientMulti));

		// The catcher leaves the grid last, after its neighbours were checked for arrows; every
		// branch of the handler that acts on a swipe adds it back at targetGridPosition.
		target.RemoveFromGrid();
	}

	public override void Update () {
		// While paused the slowdown holds at its current scale.
		if(Pause.instance.isPaused) {
			return;
		}

		// Unscaled time keeps the ramp steady as the scale shrinks: from 1 at rate -1 and 60
		// frames per second it drops about 0.0167 per frame and clamps at 0.2 after roughly 0.8
		// real seconds.
		if(!targetTimeScaleReached) {
			// Slow time down towards the target time scale.
			if(Time.timeScale + reductionRate * Time.unscaledDeltaTime <= targetTimeScale) {
				Time.timeScale = targetTimeScale;
				targetTimeScaleReached = true;
			} else {
				Time.timeScale += reductionRate * Time.unscaledDeltaTime;
			}
		}
	}

	public override void LateUpdate() {}

	/// <summary>
	/// Time scale and zoom are restored by PlaySuccess, not here.
	/// </summary>
	public override void Exit() {
		SwipeManager.instance.SwipeOccurred -= HandleSwipeOccurred;
		targetTimeScaleReached = false;

		KillTweens();

		ObjectPool.PoolObject(arrows.gameObject);

		PuzzleModeController.RemoveNonIdleState(this);
	}

	private void HandleSwipeOccurred(SwipeResult result) {
		// The swipe is rotated by the camera's z angle so a rotated view still maps to world
		// space, then converted to a grid step.
		Vector2 worldDirection = Quaternion.Euler(0, 0, Camera.main.transform.localRotation.eulerAngles.z) * result.direction;
		Point gridDirection = gameGrid.grid.WorldToGridDirection(worldDirection);

		// For not allowing diagonal
		if(PuzzleModeController.instance.diagonalThrowingEnabled == false && gridDirection.IsDiagonal()) {
			return;
		}

		// Every branch looks only at the one neighbour cell in the swipe direction; a swipe
		// matching no branch leaves the crate caught and time slowed.
		if(gameGrid.IsGridPositionInBounds(targetGridPosition + gridDirection)) {
			GameGridTileData tileData = gameGrid.GetDataAtGridPosition(targetGridPosition + gridDirection);
			GameGridObject targetObject = gameGrid.GetObjectAtGridPosition(targetGridPosition + gridDirection);

			// No data at the cell, but the lookup with true finds non-static data whose portal
			// allows a loop: the crate starts a portal loop.
			if(tileData == null && gameGrid.GetDataAtGridPosition(targetGridPosition + gridDirection, true) != null && !GameGrid.instance.isDataStatic(gameGrid.GetDataAtGridPosition(targetGridPosition + gridDirection, true)) && PuzzleModeController.CanLoop(GameGrid.instance.GetPortalIDByPosition(targetGridPosition + gridDirection))) {
				KillTweens();
				PlaySuccess(worldDirection, gridDirection);

				// Crate into the neighbour cell and catcher back into its own before the state
				// change, so the next state starts from grid positions.
				gameGrid.AddToGrid(_gridObject, targetGridPosition + gridDirection);
				gameGrid.AddToGrid(target, targetGridPosition);

				ChangeState(PPGirlAIStateNames.THROWN_LOOP, gridDirection);
			} else if(!gameGrid.IsGridPositionInBounds(targetGridPosition + gridDirection, false)) {
				return;
			} else if(targetObject == null || targetObject.tag.Equals("Collectible")) {
				KillTweens();
				if(targetObject != null && targetObject.tag.Equals("Collectible")) { targetObject.GetComponent<Collectible>().Collect(_actor, null); }
				PlaySuccess(worldDirection, gridDirection);

				gameGrid.AddToGrid(_gridObject, targetGridPosition + gridDirection);
				gameGrid.AddToGrid(target, targetGridPosition);

				ChangeState(PPGirlAIStateNames.THROWN, gridDirection);
			} else if(targetObject.tag.Equals("Interactable")) {
				// With no enemies in the chain nothing happens, and the tweens keep running.
				BumpCheckResult result2 = BumpChecker.GetBump(_gridObject, targetObject, gridDirection);
				if(result2.enemies.Count > 0) {
					KillTweens();
					PlaySuccess(worldDirection, gridDirection);

					// The crate shares the catcher's cell here; only the enemies move.
					gameGrid.AddToGrid(_gridObject, targetGridPosition);

					int lastIndex = result2.enemies.Count - 1;

					// Walks the chain from its last entry: with three enemies, enemy 2 is caught
					// by the living player behind it if there is one, enemies 1 and 0 bump after
					// delays of 1 and 0 times bumpDelay.
					for(int i = lastIndex; i >= 0; i--) {
						if(i == lastIndex && result2.lastTileObject != null && result2.lastTileObject.tag.Equals("Player") && result2.lastTileObject.GetComponent<PPGirl>().isDead == false) {
							result2.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, result2.lastTileObject);
						} else {
							result2.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP, _gridObject, result2.directions[0], result2.directions[i], GameSettings.instance.bumpDelay * i);
						}
					}

					gameGrid.AddToGrid(target, targetGridPosition);
				}
			} else if(targetObject.tag.Equals("Enemy")) {
				// Tweens stop even when the bump check below finds no enemies.
				KillTweens();

				// if enemy is a spawning one, then effectively just move next to it without questioning.
				if(targetObject.GetComponent<EnemyActor>().puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.SPAWN)) {
					PlaySuccess(worldDirection, gridDirection);

					gameGrid.AddToGrid(_gridObject, targetGridPosition);

					// true is the ignoreCornerRule flag that Crate_State_Thrown.Enter reads from
					// args[1].
					ChangeState(PPGirlAIStateNames.THROWN, gridDirection, true);

					gameGrid.AddToGrid(target, targetGridPosition);
				} else {
					BumpCheckResult result2 = BumpChecker.GetBump(_gridObject, targetObject, gridDirection);
					if(result2.enemies.Count > 0) {
						PlaySuccess(worldDirection, gridDirection);

						gameGrid.AddToGrid(_gridObject, targetGridPosition);

						int lastIndex = result2.enemies.Count - 1;

						for(int i = lastIndex; i >= 0; i--) {
							if(i == lastIndex && result2.lastTileObject != null && result2.lastTileObject.tag.Equals("Player") && result2.lastTileObject.GetComponent<PPGirl>().isDead == false) {
								result2.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, result2.lastTileObject);
							} else {
								// Same chain walk as for interactables, spaced by otherBumpDelay
								// instead.
								result2.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP, _gridObject, result2.directions[0], result2.directions[i], GameSettings.instance.otherBumpDelay * i);
							}
						}

						gameGrid.AddToGrid(target, targetGridPosition);
					}
				}
			} else if(targetObject.tag.Equals("Player")) {
				KillTweens();
				PlaySuccess(worldDirection, gridDirection);

				gameGrid.AddToGrid(_gridObject, targetGridPosition);

				// Saved because Enter overwrites target and targetGridPosition with the new
				// catcher's.
				GameGridObject myTarget = target;
				Point myPos = targetGridPosition;

				// The crate was just placed on the old catcher's cell, which Enter reads as its
				// start, so the new approach runs from the old catcher toward the new one.
				Exit ();
				Enter (targetObject);

				// The new Enter removed only the new catcher, so the old one is put back here.
				gameGrid.AddToGrid (myTarget, myPos);
			}
		}
	}

	/// <summary>
	/// Undoes the catch effects at once, resetting zoom and time scale to 1, then plays the throw.
	/// </summary>
	private void PlaySuccess(Vector3 worldDirection, Vector2 gridDirection) {
		GameCamera.instance.targetZoomFactor = 1;
		Time.timeScale = 1;
		
		SpeedLines.instance.DeactivateSpeedLines(true);

		// Set facing direction to grid direction, as they would never be aligned in world direction.
		targetGirl.FacePosition(targetGirl.transform.position + new Vector3(gridDirection.x, -gridDirection.y));

		// Play Throw SFX
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_char_autoattack1", GFAudioManager.SFX_GROUP);

		targetGirl.animationController.PlayFromFrame("smashdown", 0, true);
		targetGirl.animationController.AddToQueue("idle_puzzle");
	}

	/// <summary>
	/// Nulling after Kill lets this run again, as Exit does after a throw, without touching dead
	/// tweens.
	/// </summary>
	private void KillTweens() {
		if(approachTween != null) {
			approachTween.Kill();
			approachTween = null;
		}

		if(windUpTween != null) {
			windUpTween.Kill();
			windUpTween = null;
		}
	}
}
