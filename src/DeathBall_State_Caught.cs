/*
 * Holds the death ball beside a caught player while the player aims the next throw with a swipe.
 * Enter takes both ball and player off the grid, starts the approach and wind-up tweens, shows
 * arrows for allowed directions and subscribes HandleSwipeOccurred to swipes. Meanwhile Update
 * lowers Time.timeScale toward targetTimeScale. A valid swipe restores normal time through
 * PlaySuccess, puts ball and player back on the grid and then changes state, triggers bumps, or
 * restarts this state on another player. Exit undoes the subscription, tweens, arrows and non-idle
 * registration.
 */
using UnityEngine;
using DG.Tweening;


public class DeathBall_State_Caught : State
{
	Actor _actor;
	GameGridObject _gridObject;

	/// <summary>
	/// Looked up once at construction; bumps that reach her end the throw through her DeathBall
	/// ability state.
	/// </summary>
	PPGirl _thrownBy;

	PuzzleMode_GUI_Arrows arrows;
	GameGrid gameGrid;
	GameGridObject target;
	PPGirl targetGirl;
	Point targetGridPosition;
	bool targetTimeScaleReached;

	DG.Tweening.Tweener approachTween;
	DG.Tweening.Tweener windUpTween;

	public float targetTimeScale = 0.200f;
	/// <summary>
	/// Change of Time.timeScale per unscaled second: going from 1 to 0.2 at -1 per second takes
	/// about 0.8 seconds.
	/// </summary>
	public float reductionRate = -1.000f;
	public float targetZoomFactor = 1.200f;

	public float targetPositionPercent = 0.500f;
	public float approachDistancePercent = 0.750f;

	/// <summary>
	/// Speed-based tween factors: the ball approaches at 1200 * 0.03 = 36 units per second and the
	/// player winds up at 1200 * 0.02 = 24 units per second.
	/// </summary>
	public float approachSpeedFactor = 0.030f;
	public float windUpDistance = 20.000f;
	public float windUpSpeedFactor = 0.020f;

	public DeathBall_State_Caught(Actor actor)
	{
		_actor = actor;
		_gridObject = _actor.GetComponent<GameGridObject>();
		_thrownBy = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup);
	}

	public override void Enter(params object[] args)
	{
		PuzzleModeController.AddNonIdleState(this);

		var actorGridPosition = GameGrid.instance.grid.WorldToGridPosition(_actor.transform.position);

		PuzzleModeController.ResetLoopCount();

		SpeedLines.instance.ActivateSpeedLines(true);

		gameGrid = GameGrid.instance;

		// args[0] must be the catching player's GameGridObject; her grid position is stored
		// because she leaves the grid at the end of Enter.
		target = args[0] as GameGridObject;
		targetGridPosition = target.gridPosition;
		targetGirl = target.GetComponent<PPGirl>();

		if (targetGirl.HasStatusEffect(StatusEffectType.Frozen))
		{
			targetGirl.RemoveStatusEffect(StatusEffectType.Frozen, 0f);
		}

		SwipeManager.instance.SwipeOccurred += HandleSwipeOccurred;

		GameCamera.instance.targetZoomFactor = targetZoomFactor;

		// The ball covers 0.75 of a tile width toward the player, stopping short of her tile.
		var unitsPerTile = gameGrid.grid.tileWidth * approachDistancePercent;

		var cachedParentPosition = (_gridObject.gridPosition.Equals(Point.zero)) ? GameGrid.instance.grid.WorldToGridPosition(_actor.transform.position) : _gridObject.gridPosition;

		var gridDirection = target.gridPosition - cachedParentPosition;

		targetGirl.FacePosition(_actor.transform.position);

		_gridObject.RemoveFromGrid();

		// Grid y is negated for world space; both tweens follow the ball-to-player direction, so
		// the ball closes in while the player backs 20 units away.
		approachTween = _actor.transform.DOMove(_actor.transform.position + new Vector3(gridDirection.x, -gridDirection.y) * unitsPerTile, 1200f * approachSpeedFactor).SetSpeedBased();
		windUpTween = targetGirl.transform.DOMove(targetGirl.transform.position + new Vector3(gridDirection.x, -gridDirection.y) * windUpDistance, 1200f * windUpSpeedFactor).SetSpeedBased();

		targetGirl.animationController.Play("smashdown_anticipation", true);
		targetGirl.animationController.AddToQueue("smashdown_loop");

		arrows = ObjectPool.GetObjectFromResource<PuzzleMode_GUI_Arrows>("Prefabs/GUI/PuzzleMode_GUI_Arrows", gameGrid.grid.GridToWorldPosition(target.gridPosition), true);
		arrows.Init(targetGirl.characterName, gameGrid.grid.GridToWorldPosition(target.gridPosition), HandleSwipeOccurred);

		// In upside-down portrait every arrow offset is negated before its tile is checked.
		var mod = (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown) ? -1 : 1;

		arrows.up.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.up * mod));
		arrows.upLeft.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.upLeft * mod));

		arrows.left.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.left * mod));
		arrows.downLeft.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.downLeft * mod));

		arrows.down.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.down * mod));
		arrows.downRight.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.downRight * mod));

		arrows.right.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.right * mod));
		arrows.upRight.gameObject.SetActive(PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + GridDirection.upRight * mod));

		// Each swipe branch that acts re-adds the player at targetGridPosition.
		target.RemoveFromGrid();
	}

	public override void Update()
	{
		if (Pause.instance.isPaused) return;

		if (targetTimeScaleReached == false)
		{
			// The frame whose step would reach or cross targetTimeScale clamps to it instead;
			// pausing halts the ramp.
			if (Time.timeScale + reductionRate * Time.unscaledDeltaTime <= targetTimeScale)
			{
				Time.timeScale = targetTimeScale;
				targetTimeScaleReached = true;
			} else
			{
				Time.timeScale += reductionRate * Time.unscaledDeltaTime;
			}
		}
	}

	public override void LateUpdate()
	{

	}

	public override void Exit()
	{
		SwipeManager.instance.SwipeOccurred -= HandleSwipeOccurred;

		targetTimeScaleReached = false;
		KillTweens();

		ObjectPool.PoolObject(arrows.gameObject);

		PuzzleModeController.RemoveNonIdleState(this);
	}

	/// <summary>
	/// Swipes that match no branch below leave the state unchanged, so the player can swipe again.
	/// </summary>
	void HandleSwipeOccurred(SwipeResult result)
	{
		// Rotating by the camera's z angle maps a screen swipe onto the grid however the camera is
		// turned.
		var gridDirection = (Vector2)(Quaternion.Euler(0f, 0f, Camera.main.transform.localRotation.eulerAngles.z) * result.direction);
		var direction = gameGrid.grid.WorldToGridDirection(gridDirection);

		//! No diagonal.
		if (PuzzleModeController.instance.diagonalThrowingEnabled == false && direction.IsDiagonal()) return;
        if(gameGrid.IsGridPositionInBounds(targetGridPosition + direction))
		{
			var data = gameGrid.GetDataAtGridPosition(targetGridPosition + direction);
            var interactable = gameGrid.GetObjectAtGridPosition(targetGridPosition + direction);
            
			// The step leaves the normal tiles, yet the alternate lookup finds a non-static tile
			// whose portal allows looping, so the ball enters the loop state.
			if (data == null && gameGrid.GetDataAtGridPosition(targetGridPosition + direction, true) != null && !GameGrid.instance.isDataStatic(gameGrid.GetDataAtGridPosition(targetGridPosition + direction, true)) && PuzzleModeController.CanLoop(GameGrid.instance.GetPortalIDByPosition(targetGridPosition + direction)))
			{
				KillTweens();

				PlaySuccess(gridDirection, direction);

				gameGrid.AddToGrid(_gridObject, targetGridPosition + direction);
				gameGrid.AddToGrid(target, targetGridPosition);

				ChangeState(PPGirlAIStateNames.THROWN_LOOP, direction);
			} else if (gameGrid.IsGridPositionInBounds(targetGridPosition + direction, false)) // Only allow tile travel.
			{
				// Empty tile or collectible: any collectible is taken first, then the ball is
				// thrown normally.
				if (interactable == null || interactable.tag.Equals("Collectible"))
				{
					KillTweens();

					if (interactable != null && interactable.tag.Equals("Collectible"))
					{
						var collectible = interactable.GetComponent<Collectible>();
						collectible.Collect(_actor);
					}

					PlaySuccess(gridDirection, direction);

					gameGrid.AddToGrid(_gridObject, targetGridPosition + direction);
					gameGrid.AddToGrid(target, targetGridPosition);

					ChangeState(PPGirlAIStateNames.THROWN, direction);
				}
				else if(interactable.tag.Equals("Interactable"))
				{
					// Against an interactable the throw happens only when the bump check finds
					// enemies.
					var bumpCheckResult = BumpChecker.GetBump(_gridObject, interactable, direction);

					if (bumpCheckResult.enemies.Count > 0)
					{
						KillTweens();
						PlaySuccess(gridDirection, direction);

						gameGrid.AddToGrid(_gridObject, targetGridPosition);
                        var cachedIndex = bumpCheckResult.enemies.Count - 1;
                        for (var i = cachedIndex; i >= 0; i--)
                        {
                            // The last entry may be caught by a living player on lastTileObject;
                            // if that entry is the thrower, her ability finishes the throw and
                            // this state exits instead. Others are bumped with delay bumpDelay *
                            // i.
                            if (i == cachedIndex && bumpCheckResult.lastTileObject != null && bumpCheckResult.lastTileObject.tag.Equals("Player") && !bumpCheckResult.lastTileObject.GetComponent<PPGirl>().isDead)
                            {
                                if (bumpCheckResult.enemies[i] == _thrownBy) // Being thrown by buttercup.
                                {
                                    var state = ((DeathBallAbility)_thrownBy.puzzleStateMachine.GetState(SpecialAbilityType.DeathBall.ToString()));
                                    state.FinishedThrow();

                                    Exit();
                                } else
                                {
                                    bumpCheckResult.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, bumpCheckResult.lastTileObject);
                                }
                            } else
                            {
                                bumpCheckResult.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP,
                                                                                          _gridObject,
                                                                                          bumpCheckResult.directions[0],
                                                                                          bumpCheckResult.directions[i], GameSettings.instance.bumpDelay * i);
                            }
                        }
                        
                        gameGrid.AddToGrid(target, targetGridPosition);
					}
				}
				else if(interactable.tag.Equals("Enemy"))
				{
					KillTweens();

					var enemy = interactable.GetComponent<EnemyActor>();
					// A spawning enemy is passed by: THROWN gets an extra true argument.
					if (enemy.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.SPAWN))
					{
						PlaySuccess(gridDirection, direction);
						gameGrid.AddToGrid(_gridObject, targetGridPosition);
						ChangeState(PPGirlAIStateNames.THROWN, direction, true);
						gameGrid.AddToGrid(target, targetGridPosition);
					} else
					{
						var bumpCheckResult = BumpChecker.GetBump(_gridObject, interactable, direction);

						if (bumpCheckResult.enemies.Count > 0)
						{
							PlaySuccess(gridDirection, direction);

							gameGrid.AddToGrid(_gridObject, targetGridPosition);

							var cachedThrownByState = (DeathBallAbility)_thrownBy.puzzleStateMachine.GetState(SpecialAbilityType.DeathBall.ToString());

							var cachedIndex = bumpCheckResult.enemies.Count - 1;
							// Same last-to-first walk, but the ball itself is skipped and delays
							// use otherBumpDelay.
							for (var i = cachedIndex; i >= 0; i--)
							{
								if (i == cachedIndex && bumpCheckResult.lastTileObject != null && bumpCheckResult.lastTileObject.tag.Equals("Player") && !bumpCheckResult.lastTileObject.GetComponent<PPGirl>().isDead)
								{
									if (bumpCheckResult.enemies[i] == _thrownBy) // Being thrown by buttercup.
									{
										cachedThrownByState.FinishedThrow();
										Exit();
									} else if (bumpCheckResult.enemies[i] != _actor)
									{
										bumpCheckResult.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, bumpCheckResult.lastTileObject);
									}
								} else if (bumpCheckResult.enemies[i] != _actor)
								{
									bumpCheckResult.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP,
			                                                                                  _gridObject,
			                                                                                  bumpCheckResult.directions[0],
			                                                                                  bumpCheckResult.directions[i], GameSettings.instance.otherBumpDelay * i);
								}
							}

							// The thrower's FinishedThrow and Exit run here whether or not the
							// loop already called them.
							cachedThrownByState.FinishedThrow();
							Exit();
							gameGrid.AddToGrid(target, targetGridPosition);
						}
					}
				}
				else if(interactable.tag.Equals("Player")) // Bouncing against a player.
				{
					KillTweens();
					
					PlaySuccess(gridDirection, direction);

					gameGrid.AddToGrid(_gridObject, targetGridPosition);

					// Cached because Exit and Enter(interactable) overwrite target and
					// targetGridPosition; the ball is re-added first so Enter measures direction
					// from the old player's tile.
					var cachedActor = target;
					var cachedPosition = targetGridPosition;
					// Exit clears targetTimeScaleReached, so after PlaySuccess set time to 1 the
					// next Enter ramps it down again.
					Exit();

					Enter(interactable);
					gameGrid.AddToGrid(cachedActor, cachedPosition);
				}
			}
		}
	}

	/// <summary>
	/// Zoom and time scale return to 1, the player faces the throw direction with grid y negated,
	/// and her smash animation plays from frame 0 before idling; the first parameter is not read.
	/// </summary>
	void PlaySuccess(Vector3 worldDirection, Vector2 gridDirection)
	{
		GameCamera.instance.targetZoomFactor = 1f;
		Time.timeScale = 1f;
		SpeedLines.instance.DeactivateSpeedLines(true);

		targetGirl.FacePosition(targetGirl.transform.position + new Vector3(gridDirection.x, -gridDirection.y));

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_char_autoattack1", GFAudioManager.SFX_GROUP);

		targetGirl.animationController.PlayFromFrame("smashdown", 0, true);
		targetGirl.animationController.AddToQueue("idle_puzzle");
	}

	/// <summary>
	/// Each tween is nulled after killing, so a later call such as the one in Exit does nothing.
	/// </summary>
	private void KillTweens()
	{
		if (approachTween != null)
		{
			approachTween.Kill();
			approachTween = null;
		}

		if (windUpTween != null)
		{
			windUpTween.Kill();
			windUpTween = null;
		}
	}
}
