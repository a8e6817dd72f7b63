/*
 * Runs Buttercup's puzzle-mode Death Ball ability, which allows up to maxThrows throws per use.
 * Enter starts the cooldown unless it is already running, locks girl selection and state changes,
 * and shows direction arrows around the girl's grid cell. Each accepted swipe spawns a DeathBall
 * on that cell in its Thrown state. FinishedThrow, called from outside, pools the ball and counts
 * the throw. It either re-arms the arrows or, on the last throw, releases the locks and returns to
 * idle. The throwing flag blocks a second throw until the current one finishes.
 */
using UnityEngine;

public class DeathBallAbility : StateSpecialAbility 
{
	private PPGirl ppGirl = null;

	private int maxThrows = 3;
	private int throwCount = 0;

	private PuzzleMode_GUI_Arrows arrows = null;

	private Point targetGridPosition;

	private bool throwing = false;

	GameObject deathBallObj = null;

	#region Constructor

	public DeathBallAbility (PPGirl ppGirl)
	{
		this.ppGirl = ppGirl;
		// Starting value; Enter replaces it with the player-adjusted cooldown before starting it.
		this.cooldownTurns = 5;
	}

	#endregion

	#region Overrides

	public override void Enter (params object[] args)
	{
		base.Enter (args);

		// While cooling down, the ability switches straight back to IDLE and registers nothing.
		if (onCooldown)
		{
			ppGirl.puzzleStateMachine.ChangeState (PPGirlAIStateNames.IDLE);
			return;
		}

		PuzzleModeController.AddNonIdleState (this);

		//first object will always be the button
		button = (SpecialAbilityButton)args [0];
				
		// cooldownTurns is replaced with the player-adjusted value before StartCooldown, so the
		// adjusted value is the one used.
		cooldownTurns = Player.instance.GetAdjustedCooldownTurnsForPPGirlAbility (ppGirl.characterName, SpecialAbilityType.DeathBall);
		StartCooldown ();

		throwCount = 0;
		throwing = false;

		PPGirlSelector.SetSelectorLocked (true);

		ppGirl.puzzleStateMachine.AbleToChangeState = false;
		ppGirl.animationController.Play ("deathball_intro", true);
		ppGirl.animationController.AddToQueue ("deathball_throw_wait");

		Vector3 ppGirlWorldPosition = ppGirl.GetComponent<GameGridObject> ().worldGridPosition;

		targetGridPosition = ppGirl.GetComponent<GameGridObject> ().gridPosition;

		arrows = ObjectPool.GetObjectFromResource ("Prefabs/GUI/PuzzleMode_GUI_Arrows", ppGirlWorldPosition).GetComponent<PuzzleMode_GUI_Arrows> ();
		// The arrows get the same swipe handler that is subscribed to SwipeManager below.
		arrows.Init (ppGirl.characterName, ppGirlWorldPosition, HandleSwipeOccurred);

		//flip if upside down
		int directionModifier = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ? -1 : 1;

		// Each of the eight arrows is shown only if CanShowArrowAtPoint allows the neighbouring
		// cell in its direction.
		arrows.up.gameObject.SetActive (PuzzleModeController.CanShowArrowAtPoint (targetGridPosition + (GridDirection.up * directionModifier), true));
		arrows.upLeft.gameObject.SetActive (PuzzleModeController.CanShowArrowAtPoint (targetGridPosition + (GridDirection.upLeft * directionModifier), true));
		arrows.left.gameObject.SetActive (PuzzleModeController.CanShowArrowAtPoint (targetGridPosition + (GridDirection.left * directionModifier), true));
		arrows.downLeft.gameObject.SetActive (PuzzleModeController.CanShowArrowAtPoint (targetGridPosition + (GridDirection.downLeft * directionModifier), true));
		arrows.down.gameObject.SetActive (PuzzleModeController.CanShowArrowAtPoint (targetGridPosition + (GridDirection.down * directionModifier), true));
		arrows.downRight.gameObject.SetActive (PuzzleModeController.CanShowArrowAtPoint (targetGridPosition + (GridDirection.downRight * directionModifier), true));
		arrows.right.gameObject.SetActive (PuzzleModeController.CanShowArrowAtPoint (targetGridPosition + (GridDirection.right * directionModifier), true));
		arrows.upRight.gameObject.SetActive (PuzzleModeController.CanShowArrowAtPoint (targetGridPosition + (GridDirection.upRight * directionModifier), true));

		SwipeManager.instance.SwipeOccurred += HandleSwipeOccurred;
	
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_buttercup_deathball",
			GFAudioManager.SFX_GROUP, "", 1f);

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_buttercup_deathball_pullout",
			GFAudioManager.SFX_GROUP, "", 1f);

		ppGirl.extraMovesObj.SetActive (false);

		// Shows the remaining throws, 3 at the start.
		arrows.UpdateTextMesh (maxThrows.ToString ());
	}
	
	public void FinishedThrow()
	{
		PuzzleModeController.ResetLoopCount();

		if (deathBallObj != null)
		{
			DeathBall deathBall = deathBallObj.GetComponent<DeathBall>();
			int facingDirection = 1;
			// The girl turns against the ball's horizontal travel. A ball moving right (x > 0)
			// gives Sign(-x) = -1. Any other ball state leaves facing at 1.
			if (deathBall.puzzleStateMachine.activeStateName == PPGirlAIStateNames.THROWN)
			{
				DeathBall_State_Thrown deathBallState = (DeathBall_State_Thrown)deathBall.puzzleStateMachine.activeState;
				facingDirection = (int)Mathf.Sign (deathBallState.worldDirection.x * -1.0f);
			}
			else if (deathBall.puzzleStateMachine.activeStateName == PPGirlAIStateNames.THROWN_LOOP)
			{
				DeathBall_State_ThrownLoop deathBallState = (DeathBall_State_ThrownLoop)deathBall.puzzleStateMachine.activeState;
				facingDirection = (int)Mathf.Sign (deathBallState.worldDirection.x * -1.0f);
			}

			ppGirl.FacingDirection = facingDirection;
			
			deathBall.puzzleStateMachine.ChangeState (PPGirlAIStateNames.NULL);
			GameGrid.instance.RemoveFromGrid (deathBallObj.GetComponent<GameGridObject> ());
			ObjectPool.PoolObject (deathBallObj);
		}

		ppGirl.animationController.Play ("deathball_catch", true);
		
		// A throw is counted even when no ball object exists.
		throwCount++;
		throwing = false;

		// After the first throw the arrows read "2", after the second "1".
		arrows.UpdateTextMesh ((maxThrows - throwCount).ToString ());

		// The third finished throw pools the arrows, unsubscribes the swipe handler and unlocks
		// state changes and selection before returning to IDLE.
		if (throwCount >= maxThrows)
		{
			arrows.UpdateTextMesh (string.Empty);

			ObjectPool.PoolObject (arrows.gameObject, false);
			ppGirl.puzzleStateMachine.AbleToChangeState = true;
			SwipeManager.instance.SwipeOccurred -= HandleSwipeOccurred;

			PPGirlSelector.SetSelectorLocked (false);

			ppGirl.animationController.AddToQueue ("idle_puzzle");
			
			ppGirl.puzzleStateMachine.ChangeState (PPGirlAIStateNames.IDLE);

            // The extra-moves marker, hidden on Enter, returns only for a DoubleTrouble girl who
            // is currently selected.
            if (ppGirl.HasPerk(PerkType.DoubleTrouble) && (ppGirl == PPGirlSelector.CurrentlySelectedGirl))
            {
                ppGirl.extraMovesObj.SetActive(true);
            }
		}
		else
		{
			// On a non-final throw the arrows are re-enabled and re-initialised at the girl's
			// current cell.
			arrows.gameObject.SetActive (true);

			Vector3 ppGirlWorldPosition = ppGirl.GetComponent<GameGridObject> ().worldGridPosition;
			arrows.transform.position = ppGirlWorldPosition;
			arrows.Init (ppGirl.characterName, ppGirlWorldPosition, HandleSwipeOccurred);

			ppGirl.animationController.AddToQueue ("deathball_throw_wait");

			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_buttercup_deathball_pullout",
				GFAudioManager.SFX_GROUP, "", 1f);
		}
	}
	
	private void HandleSwipeOccurred (SwipeResult result)
	{
		if (throwing)
			return;

		// The swipe is rotated by the camera's roll, then snapped to a grid step such as (1, 0) or
		// (1, 1).
		Vector2 swipeDirection = (Vector2)(Quaternion.Euler(0, 0, Camera.main.transform.localRotation.eulerAngles.z) * result.direction);

		Point direction = GameController.instance.gameGrid.grid.WorldToGridDirection (swipeDirection);

		//diagonal throwing is not enabled, ignore this throw
		if (!PuzzleModeController.instance.diagonalThrowingEnabled && direction.x != 0 && direction.y != 0)
			return ;

		//throw will be out of bounds, ignore this throw
		if (!GameController.instance.gameGrid.IsGridPositionInBounds (targetGridPosition + direction, true))
			return ;
		
		throwing = true;

		arrows.gameObject.SetActive(false);
		
		deathBallObj = ObjectPool.GetObjectFromResource ("Prefabs/DeathBall", ppGirl.transform.position);
		DeathBall deathBall = deathBallObj.GetComponent<DeathBall>();

		GameGrid.instance.AddToGrid (deathBallObj.GetComponent<GameGridObject>(), targetGridPosition, true);
		deathBall.puzzleStateMachine.ChangeState (PPGirlAIStateNames.THROWN, new Point (direction.x, direction.y));

		// Facing follows the throw's x direction, inverted unless the device orientation is
		// Portrait. A purely vertical throw keeps the current facing.
		if (direction.x > 0)
		{
			ppGirl.FacingDirection = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait ? 1 : -1;
		}
		else if (direction.x < 0)
		{
			ppGirl.FacingDirection = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait ? -1 : 1;
		}

		ppGirl.animationController.Play ("deathball_throw");
		ppGirl.animationController.AddToQueue ("deathball_catch_wait");

		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_buttercup_deathball_throw",
			GFAudioManager.SFX_GROUP, "", 1f);
	}

	public override void Exit ()
	{
		// Exit only unregisters the non-idle state; the selector and state-change locks are
		// released by FinishedThrow.
		PuzzleModeController.RemoveNonIdleState (this);
	}

	public override void Update ()
	{
	}

	public override void LateUpdate ()
	{
	}

	#endregion
}
