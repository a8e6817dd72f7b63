/*
 * Runs while a bomb or Mojo missile is held by a caught girl who is waiting for a swipe. Enter
 * registers the state as non-idle, zooms the camera and takes both the actor and the girl off the
 * grid. It also starts approach and wind-up tweens and shows only the direction arrows that
 * PuzzleModeController allows. Update eases Time.timeScale down toward targetTimeScale. Swipes
 * from SwipeManager or from the arrows reach HandleSwipeOccurred. It turns the swipe into a grid
 * direction and, from what lies one tile away, re-adds the pieces to the grid and picks a thrown,
 * loop, detonate or bump outcome, or hands the actor to another girl.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class Bomb_State_Caught: State {
	private Actor			_actor;
	private GameGridObject	_gridObject;

	private PuzzleMode_GUI_Arrows		arrows;

	private GameGrid		gameGrid;
	private GameGridObject	target;
	private PPGirl			targetGirl;
	private Point			targetGridPosition;

	/// <summary>
	/// Lowest time scale the slow-motion reaches and then holds.
	/// </summary>
	public float			targetTimeScale = 0.2f;
	/// <summary>
	/// Added to Time.timeScale per unscaled second, so it must be negative to slow down; at -1 a
	/// scale of 1 reaches 0.2 after 0.8 real seconds.
	/// </summary>
	public float			reductionRate = -1.0f;
	public float			targetZoomFactor = 1.2f;
	public float			targetPositionPercent = 0.5f;
	/// <summary>
	/// Fraction of one tile width the actor slides toward the girl on entry; with a tile width of
	/// 100 that is 75 units.
	/// </summary>
	public float			approachDistancePercent = 0.75f;
	/// <summary>
	/// Multiplied by 1200 to give a speed-based tween speed, so 0.03 moves the actor 36 units per
	/// second.
	/// </summary>
	public float			approachSpeedFactor = 0.03f;
	/// <summary>
	/// World units the girl is pushed in the approach direction while winding up, at 0.02 * 1200 =
	/// 24 units per second.
	/// </summary>
	public float			windUpDistance = 20.0f;
	public float			windUpSpeedFactor = 0.02f;

	/// <summary>
	/// Stops Update from touching the time scale once the floor is hit; Exit clears it so a later
	/// entry slows down again.
	/// </summary>
	private bool			targetTimeScaleReached = false;

	/// <summary>
	/// Kept so KillTweens can stop the approach and wind-up motion as soon as a throw resolves.
	/// </summary>
	private Tweener			approachTween;
	private Tweener			windUpTween;

	public Bomb_State_Caught(Actor actor) {
		_actor      = actor;
		_gridObject = _actor.GetComponent<GameGridObject>();
	}

	/// <summary>
	/// args[0] must be a GameGridObject that carries a PPGirl; the girl becomes the thrower and the
	/// cell the throw starts from.
	/// </summary>
	public override void Enter(params object[] args) {
		PuzzleModeController.AddNonIdleState(this);
		PuzzleModeController.ResetLoopCount();

		SpeedLines.instance.ActivateSpeedLines();
		gameGrid = GameGrid.instance;
		target = args[0] as GameGridObject;
		targetGridPosition = target.gridPosition;
		targetGirl = target.GetComponent<PPGirl>();

		// A frozen catcher is unfrozen before the throw sequence begins.
		if ( targetGirl.HasStatusEffect( StatusEffectType.Frozen ) ) {
			targetGirl.RemoveStatusEffect( StatusEffectType.Frozen );
		}

		// Records the catching girl as thrower on either actor type; any other actor type records
		// nothing.
		if ( _actor is Bomb ) ( ( Bomb ) _actor ).PPGThrownBy = targetGirl;
		else if ( _actor is MojoMissileActor ) ( ( MojoMissileActor ) _actor ).PPGThrownBy = targetGirl;

		// Paired with the removal in Exit, so the Player branch's Exit-then-Enter keeps exactly
		// one subscription.
		SwipeManager.instance.SwipeOccurred += HandleSwipeOccurred;
		GameCamera.instance.targetZoomFactor = targetZoomFactor;

		var approachDistance = gameGrid.grid.tileWidth * approachDistancePercent;
		
		// Ensure we have the right values
		var fromPoint = _gridObject.gridPosition.Equals(Point.zero) ? GameGrid.instance.grid.WorldToGridPosition(_actor.transform.position) : _gridObject.gridPosition;
		// Points from the actor's cell to the girl's; an actor at (2,3) and a girl at (3,3) give
		// (1,0).
		var gridDirection = target.gridPosition - fromPoint;

		targetGirl.FacePosition( _actor.transform.position );

		// The actor leaves the grid before it tweens away from its cell.
		GameGrid.instance.RemoveFromGrid(_gridObject);

		// Grid y is negated to get world y, as in every direction vector in this class.
		approachTween = _actor.transform.DOMove( _actor.transform.position + new Vector3( gridDirection.x, -gridDirection.y ) * approachDistance, 1200 * approachSpeedFactor ).SetSpeedBased();
		windUpTween = targetGirl.transform.DOMove( targetGirl.transform.position + new Vector3( gridDirection.x, -gridDirection.y ) * windUpDistance, 1200 * windUpSpeedFactor ).SetSpeedBased();
		targetGirl.animationController.Play( "smashdown_anticipation", true );
		targetGirl.animationController.AddToQueue( "smashdown_loop" );

		// hide/show the directional arrows depending on if the target can go in that direction
		// (if the target is in a corner, some arrows will be hidden)

		arrows = ObjectPool.GetObjectFromResource<PuzzleMode_GUI_Arrows>( "Prefabs/GUI/PuzzleMode_GUI_Arrows", gameGrid.grid.GridToWorldPosition(target.gridPosition), true );
		arrows.Init(targetGirl.characterName, gameGrid.grid.GridToWorldPosition(target.gridPosition), HandleSwipeOccurred);

		// In upside-down portrait every neighbour offset is flipped, so up * -1 checks the cell
		// below and the arrow still matches the screen.
		int deviceMultiplier = ( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown )? -1: 1;

		// Each arrow is shown only if its neighbouring cell passes CanShowArrowAtPoint.
		arrows.up.gameObject.SetActive( PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + ( GridDirection.up      * deviceMultiplier ) ) );
		arrows.upLeft.gameObject.SetActive( PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + ( GridDirection.upLeft   * deviceMultiplier ) ) );
		arrows.left.gameObject.SetActive( PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + ( GridDirection.left    * deviceMultiplier ) ) );
		arrows.downLeft.gameObject.SetActive( PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + ( GridDirection.downLeft * deviceMultiplier ) ) );
		arrows.down.gameObject.SetActive( PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + ( GridDirection.down         * deviceMultiplier ) ) );
		arrows.downRight.gameObject.SetActive( PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + ( GridDirection.downRight * deviceMultiplier ) ) );
		arrows.right.gameObject.SetActive( PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + ( GridDirection.right     * deviceMultiplier ) ) );
		arrows.upRight.gameObject.SetActive( PuzzleModeController.CanShowArrowAtPoint(targetGridPosition + ( GridDirection.upRight   * deviceMultiplier ) ) );

		// The girl is removed last; targetGridPosition was cached on entry and stays valid for the
		// arrows and the swipe handler.
		target.RemoveFromGrid();
	}
	
	public override void Update() {
		// While paused, the slowdown halts at its current value.
		if (Pause.instance.isPaused) return;
		if ( !targetTimeScaleReached ) {
			// If the next step would go past the floor, the scale is clamped instead; 0.21 with a
			// 0.016 s frame gives 0.194, so 0.2 is set. Unscaled time keeps the rate independent
			// of the slowdown itself.
			if ( Time.timeScale + reductionRate * Time.unscaledDeltaTime <= targetTimeScale ) {
				Time.timeScale = targetTimeScale;
				targetTimeScaleReached = true;
			} else {
				Time.timeScale += reductionRate * Time.unscaledDeltaTime;
			}
		}
	}
	
	public override void LateUpdate() {
	}
	
	/// <summary>
	/// Time scale and zoom are restored by PlaySuccess, not here.
	/// </summary>
	public override void Exit() {
		SwipeManager.instance.SwipeOccurred -= HandleSwipeOccurred;
		targetTimeScaleReached = false;

		KillTweens();

		ObjectPool.PoolObject( arrows.gameObject );
		PuzzleModeController.RemoveNonIdleState(this);
	}

	void HandleSwipeOccurred (SwipeResult result)
	{
		// The swipe is rotated by the camera's z rotation so that a screen-space swipe maps to
		// world space.
		Vector2 worldDirection = ( Quaternion.Euler( 0, 0, Camera.main.transform.localRotation.eulerAngles.z ) * result.direction );
		Point gridDirection = gameGrid.grid.WorldToGridDirection( worldDirection );
		// Diagonal swipes are ignored unless the controller enables diagonal throwing.
		if ( !PuzzleModeController.instance.diagonalThrowingEnabled && gridDirection.IsDiagonal() ) return;
		
		GameGridTileData data;

		// An out-of-bounds neighbour ends the swipe, except for a Mojo missile, which still reads
		// the tile data there.
		if ( gameGrid.IsGridPositionInBounds(targetGridPosition + gridDirection, true) || _actor is MojoMissileActor) {
			data = gameGrid.GetDataAtGridPosition(targetGridPosition + gridDirection);
		} else {
			return;
		}

		var tileObject = gameGrid.GetObjectAtGridPosition(targetGridPosition + gridDirection); // get the object that is at the adjacent grid position

		// The neighbour has no data in the plain lookup but has data in the flagged lookup, and
		// its portal allows looping. The actor takes the neighbour cell, the girl returns to her
		// cell, and the throw loops.
		if (data == null && gameGrid.GetDataAtGridPosition(targetGridPosition + gridDirection, true) != null && PuzzleModeController.CanLoop(GameGrid.instance.GetPortalIDByPosition(targetGridPosition + gridDirection))) {
			KillTweens();
			PlaySuccess( worldDirection, gridDirection );

			gameGrid.AddToGrid(_gridObject, targetGridPosition + gridDirection);
			gameGrid.AddToGrid(target, targetGridPosition);

			ChangeState(PPGirlAIStateNames.THROWN_LOOP, gridDirection);

		}else if (data == null && _actor is MojoMissileActor ){
			// With no tile data, a Mojo missile fires only on a swipe with a vertical component;
			// it flies to that cell and detonates when the move completes.
			if (Mathf.Abs(gridDirection.y) > 0 ){
				KillTweens();
				PlaySuccess( worldDirection, gridDirection );
				gameGrid.AddToGrid(target, targetGridPosition);
				_gridObject.RemoveFromGrid();

				_actor.transform.DOMove( GameGrid.instance.grid.GridToWorldPosition(targetGridPosition + gridDirection), 1200 ).SetSpeedBased().OnComplete( ()=>{
					ChangeState(PPGirlAIStateNames.DETONATE);
				} );
			}else{
				return;// nothing happens until a row is selected
			}

		} else {		// otherwise, there is a tile data or actor
			// Every remaining outcome needs the neighbour to be in bounds under the unflagged
			// check.
			if (gameGrid.IsGridPositionInBounds(targetGridPosition + gridDirection, false) == false) {
				return;
			}

			// An empty neighbour, or one holding a collectible that the actor collects first, lets
			// the actor fly through as a plain throw.
			if (tileObject == null || tileObject.tag.Equals("Collectible")) { // nothing is at the adjacent grid position
				KillTweens();

				if ( tileObject != null && tileObject.tag.Equals( "Collectible" ) ) {
					tileObject.GetComponent<Collectible>().Collect( _actor );
				}

				PlaySuccess( worldDirection, gridDirection );
				// add this bomb back to the grid and set it to go to the next position in the direction that the target got thrown
				gameGrid.AddToGrid(_gridObject, targetGridPosition + gridDirection);
				// add the target to where the bomb was
				gameGrid.AddToGrid(target, targetGridPosition);

				ChangeState(PPGirlAIStateNames.THROWN, gridDirection);
			} else if (tileObject.tag.Equals("Interactable")) {
				// If the bump finds no enemies, nothing happens: the tweens keep running and the
				// state stays active.
				BumpCheckResult bump = BumpChecker.GetBump(_gridObject, tileObject, gridDirection);
				if ((bump.enemies.Count > 0)) {
					KillTweens();
					PlaySuccess( worldDirection, gridDirection );
					// set the bomb at where the target was
					gameGrid.AddToGrid(_gridObject, targetGridPosition);

					// iterate in reverse because as each state changes when an object is bumped, its index in GameGrid.bumpEnemies will be removed
					int i = bump.enemies.Count - 1;

					for (int j = i; j >= 0; j--) { // iterate the enemies in the direction of the bump
						// Only the farthest enemy may catch the player, and only if the bump ends
						// on a living girl.
						if (j == i && bump.lastTileObject != null && bump.lastTileObject.tag.Equals("Player") && !bump.lastTileObject.GetComponent<PPGirl>().isDead) {
							// the last tile object was the target, choke the target!
							bump.enemies[j].puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, bump.lastTileObject);
						} else {
							// Delays grow with index, so enemy 2 waits 2 * bumpDelay.
							bump.enemies[j].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP, _gridObject, bump.directions[0], bump.directions[j], GameSettings.instance.bumpDelay * j);
						}
					}

					// add the target to where the bomb was

					gameGrid.AddToGrid(target, targetGridPosition);
				}
			} else if (tileObject.tag.Equals("Enemy")) {
				// Tweens are killed here even if the bump below finds no enemies.
				KillTweens();

				// A still-spawning enemy is not bumped; the actor is thrown with an extra true
				// argument instead.
				if ( tileObject.GetComponent<EnemyActor>().puzzleStateMachine.activeStateName.Equals( PPGirlAIStateNames.SPAWN ) ) {
					PlaySuccess( worldDirection, gridDirection );
					gameGrid.AddToGrid(_gridObject, targetGridPosition);

					ChangeState( PPGirlAIStateNames.THROWN, gridDirection, true );

					gameGrid.AddToGrid(target, targetGridPosition);
				} else {
					BumpCheckResult bump = BumpChecker.GetBump(_gridObject, tileObject, gridDirection);
					if ((bump.enemies.Count > 0)) {
						PlaySuccess( worldDirection, gridDirection );
						gameGrid.AddToGrid(_gridObject, targetGridPosition);
						
						var lastIndex = bump.enemies.Count - 1;
						for (int i = lastIndex; i >= 0; i--) { // iterate the enemies in the direction of the bump
							if (i == lastIndex && bump.lastTileObject != null && bump.lastTileObject.tag.Equals("Player") && !bump.lastTileObject.GetComponent<PPGirl>().isDead) {
								// the last tile object was the target, choke the target!
								bump.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.CAUGHT, bump.lastTileObject);
							} else {
								// The same staggered bump as the interactable case, but spaced by
								// otherBumpDelay.
								bump.enemies[i].puzzleStateMachine.ChangeState(PPGirlAIStateNames.BUMP, _gridObject, bump.directions[0], bump.directions[i], GameSettings.instance.otherBumpDelay * i);
							}
						}
						gameGrid.AddToGrid(target, targetGridPosition);
					}
				}
			} else if (tileObject.tag.Equals("Player")) {
				// A neighbouring girl catches the actor in turn. Exit and Enter rerun the whole
				// setup with her as target; the actor's cell is now the old girl's, so the new
				// approach points toward the new girl.
				KillTweens();
				PlaySuccess( worldDirection, gridDirection );
				gameGrid.AddToGrid(_gridObject, targetGridPosition);

				// Saved because Enter overwrites target and targetGridPosition; the previous girl
				// is put back afterward.
				var lastOccupant = target;
				var lastPosition = targetGridPosition;

				Exit();

				Enter( tileObject );

				gameGrid.AddToGrid( lastOccupant, lastPosition );
			}
		}
	}

	/// <summary>
	/// Ends the slow-motion, turns the girl toward the throw, plays the throw sound, then plays
	/// smashdown followed by idle_puzzle.
	/// </summary>
	private void PlaySuccess( Vector3 worldDirection, Vector2 gridDirection ) {
		GameCamera.instance.targetZoomFactor = 1f;
		Time.timeScale = 1;
		SpeedLines.instance.DeactivateSpeedLines();

		targetGirl.FacePosition( targetGirl.transform.position + new Vector3( gridDirection.x, -gridDirection.y ) );
		
		var throwSFX = "Audio/Sound/sfx_char_autoattack1";
		// A Mojo missile uses its own throw sound.
		if (_actor is MojoMissileActor) throwSFX = "Audio/Sound/sfx_npc_mojo_throwingrobotpartsandrockets";
		GFAudioManager.instance.PlayClipFromResources( throwSFX, GFAudioManager.SFX_GROUP, string.Empty, 1f );

		targetGirl.animationController.PlayFromFrame( "smashdown", 0 , true);
		targetGirl.animationController.AddToQueue( "idle_puzzle" );
	}

	/// <summary>
	/// Each tween is nulled after it is killed, so repeated calls from the swipe branches and from
	/// Exit do nothing extra.
	/// </summary>
	private void KillTweens() {
		if ( approachTween != null ) {
			approachTween.Kill();
			approachTween = null;
		}

		if ( windUpTween != null ) {
			windUpTween.Kill();
			windUpTween = null;
		}
	}
}
