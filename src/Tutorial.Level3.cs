/*
 * Runs the third tutorial stage as a chain of coroutines. StartLevel3 lets enemies spawn until a
 * set turn and then clears the board. It plays professor dialogues that ask the player to turn the
 * device, which changes the game mode, and then stages a scripted fight in which a helmeted orange
 * turtle shells up against Buttercup. After that it restores normal play and ends the stage as
 * won. CheckForFlip runs beside two of those dialogues and shares rotatedDuringDialogue with
 * StartLevel3, so a rotation made mid-dialogue skips the later rotate prompt. BeginStickerTutorial
 * jumps straight to a later step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class Tutorial : MonoBehaviour
{
	/// <summary>
	/// Watches the running dialogue frame by frame. If the device moves between the portrait and
	/// landscape families while one of two specific items is next, it sets rotatedDuringDialogue
	/// and skips the dialogue.
	/// </summary>
	private IEnumerator CheckForFlip()
	{
		// The short delay comes before the orientation is sampled, so the starting orientation is
		// read only after the dialogue has begun.
		yield return new WaitForSeconds(0.3f);
		var startingOrientation = ScreenOrientationManager.instance.curOrientation;
		// The loop ends when the dialogue instance is gone, when a qualifying rotation breaks out,
		// or when StopCoroutine("CheckForFlip") is called from StartLevel3.
		while (DialogueSystem.Instance != null)
		{
			if (DialogueSystem.Instance.nextItem != null && DialogueSystem.Instance.gameObject.activeInHierarchy)
			{
				if ((DialogueSystem.currentConversationName.Equals("TUTORIAL_PROFESSOR_INTRO_1") &&	DialogueSystem.Instance.nextItem.id.Equals("item_22")) || (DialogueSystem.currentConversationName.Equals("TUTORIAL_PROFESSOR_ORANGESHELL") && DialogueSystem.Instance.nextItem.id.Equals("item_5")))
				{
					var currentOrientation = ScreenOrientationManager.instance.curOrientation;
					// Orientation is unlocked only once one of these items is reached, so a
					// rotation earlier in the dialogue cannot trigger the skip.
					ScreenOrientationManager.instance.lockOrientation = false;
					// Only a family change counts. Portrait to PortraitUpsideDown does nothing,
					// while Portrait to LandscapeLeft sets the flag and skips.
					if ((startingOrientation == DeviceOrientation.Portrait || startingOrientation == DeviceOrientation.PortraitUpsideDown)
					    && (currentOrientation == DeviceOrientation.LandscapeLeft || currentOrientation == DeviceOrientation.LandscapeRight))
					{
						rotatedDuringDialogue = true;
						DialogueSystem.Instance.SkipPressed();
						break;
					}
					else if ((startingOrientation == DeviceOrientation.LandscapeLeft || startingOrientation == DeviceOrientation.LandscapeRight)
					         && (currentOrientation == DeviceOrientation.Portrait || currentOrientation == DeviceOrientation.PortraitUpsideDown))
					{
						rotatedDuringDialogue = true;
						DialogueSystem.Instance.SkipPressed();
						break;
					}
				}
			}
			yield return new WaitForEndOfFrame();
		}
	}


	private IEnumerator StartLevel3()
	{
		// Waits one frame before reaching SpawnerManager.instance.
		yield return new WaitForEndOfFrame();
		var smgr = SpawnerManager.instance;
		smgr.StartArrival();

		smgr.allowSpawning = true;
		smgr.finishedLoading = true;

		var lastTurnChecked = smgr.turnNumber;

		// Polls the turn number once per frame and exits only on a frame where it equals
		// stage3Prof1Turn.
		while (lastTurnChecked != stage3Prof1Turn)
		{
			lastTurnChecked = smgr.turnNumber;
			yield return new WaitForEndOfFrame();
		}

		smgr.allowSpawning = false;

		// Waits for the board to empty. For example, with 5 enemies the player must defeat 3, and
		// once 2 remain KillAllEnemies clears them.
		while (smgr.enemies.Count > 0)
		{
			if (smgr.enemies.Count < 3)
			{
				smgr.KillAllEnemies();
			}
			yield return new WaitForEndOfFrame();
		}


		smgr.finishedLoading = false;


		// Swipes and girl selection stay locked through the first dialogue and the rotate prompt.
		PPGirlController.allowSwipeMovement = false;
		PuzzleModeController.instance.allowSwipe = false;
		PPGirlSelector.SetSelectorLocked(true);

		yield return new WaitForSeconds(1.0f);

		// Started by name so the matching StopCoroutine("CheckForFlip") can end it.
		StartCoroutine("CheckForFlip");

		yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_PROFESSOR_INTRO_1", GameUI.instance, GameUI.instance.gameObject.transform));

		StopCoroutine("CheckForFlip");

		// If the player already turned the device during the dialogue, the rotate prompt and the
		// wait for a mode change are skipped.
		if (!rotatedDuringDialogue)
		{
			ScreenOrientationManager.instance.lockOrientation = false;

			var currentMode = GameModeManager.instance.gameMode;
			if (currentMode == GameMode.Action)
			{
				GameUI.instance.rotateDeviceAction.SetActive(true);
			}
			else
			{
				GameUI.instance.rotateDevicePuzzle.SetActive(true);
			}

			PPGirlController.allowSwipeMovement = false;
			GameUI.instance.ShowTutorialBannerWithText("FLIP_DEVICE_MODE_CHANGE", false);

			// Blocks until the game mode differs from the one captured before the prompt.
			while (currentMode == GameModeManager.instance.gameMode)
			{
				yield return new WaitForEndOfFrame();
			}
			GameUI.instance.rotateDeviceAction.SetActive(false);
			GameUI.instance.rotateDevicePuzzle.SetActive(false);
		}

		// Cleared so the check around the second flip dialogue starts fresh.
		rotatedDuringDialogue = false;

		GameUI.instance.HideTutorialBanner();
		ScreenOrientationManager.instance.lockOrientation = true;

		yield return new WaitForSeconds(1.2f);

		// The dialogue variant follows whichever mode the player ended up in after the flip.
		if (GameModeManager.instance.gameMode == GameMode.Action)
		{
			yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_PROFESSOR_INTRO_2", GameUI.instance, GameUI.instance.gameObject.transform));
		}
		else
		{
			yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_PROFESSOR_INTRO_2alt", GameUI.instance, GameUI.instance.gameObject.transform));
		}

		ScreenOrientationManager.instance.lockOrientation = false;

		var blossom = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom);
		var bubbles = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles);
		var buttercup = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup);
		// The casts require each girl's MOVING puzzle state to be a Move_Behavior_Puzzle. Their
		// forceMove fields are used later for scripted moves.
		var blossomMoveBehavior = ((Move_Behavior_Puzzle)blossom.puzzleStateMachine.GetState(PPGirlAIStateNames.MOVING));
		var bubblesMoveBehavior = ((Move_Behavior_Puzzle)bubbles.puzzleStateMachine.GetState(PPGirlAIStateNames.MOVING));
		var buttercupMoveBehavior = ((Move_Behavior_Puzzle)buttercup.puzzleStateMachine.GetState(PPGirlAIStateNames.MOVING));

		SpawnerManager.instance.allowSpawning = true;
		SpawnerManager.instance.finishedLoading = true;
		PPGirlController.allowSwipeMovement = true;
		PuzzleModeController.instance.allowSwipe = true;
		PPGirlSelector.SetSelectorLocked(false);

		// TurnController.PlayerTurnTaken(false) is called only when the current mode is Puzzle.
		if (GameModeManager.instance.gameMode == GameMode.Puzzle)
		{
			TurnController.PlayerTurnTaken(false);
		}

		lastTurnChecked = smgr.turnNumber;

		// As above, this exits only on a frame where turnNumber equals spawner.targetDensityTurns.
		while (lastTurnChecked != smgr.spawner.targetDensityTurns)
		{
			lastTurnChecked = smgr.turnNumber;
			yield return new WaitForEndOfFrame();
		}

		smgr.finishedLoading = false;

		PPGirlController.allowSwipeMovement = false;
		PuzzleModeController.instance.allowSwipe = false;
		ScreenOrientationManager.instance.lockOrientation = true;
		// The mode is captured after orientation is locked, and this value picks the scripted
		// branch for the rest of the fight.
		var startingGameMode = GameModeManager.instance.gameMode;

		SpawnerManager.instance.KillAllEnemies();
		
		yield return new WaitForSeconds(1.0f);
		
		buttercup.Revive(1f);
		PPGirlSelector.SetActiveGirl(buttercup);
		PPGirlSelector.SetSelectorLocked(true);
		PPGirlSelector.SetSelectorVisible(false);

		// Set on all three girls until the turtle is finished off, and cleared again near the end.
		blossom.ignoreAutoAttack = true;
		bubbles.ignoreAutoAttack = true;
		buttercup.ignoreAutoAttack = true;

		// (3,3) is both the turtle's spawn location and, in puzzle mode, the grid cell that must
		// be cleared first.
		var enemySpawnSpot = new Vector2(3, 3);
		if (startingGameMode == GameMode.Puzzle)
		{
			var blossomPoint = blossom.GetComponent<GameGridObject>().gridPosition;
			var bubblesPoint = bubbles.GetComponent<GameGridObject>().gridPosition;
			var buttercupPoint = buttercup.GetComponent<GameGridObject>().gridPosition;
			var enemySpot = new Point((int) enemySpawnSpot.x, (int) enemySpawnSpot.y);
			var moveSpot1 = new Point(2,2);
			var moveSpot2 = new Point(2,3);
			var moveSpot3 = new Point(2,5);
			Move_Behavior_Puzzle ppGirlToMove = null;
			PPGirl movePPGirl = null;

			Point moveToPoint = new Point(2,2);

			// Any girl standing on the spawn cell is moved to the first of (2,2), (2,3) and (2,5)
			// that neither other girl occupies. For example, with Bubbles on (3,3) and Blossom on
			// (2,2), Bubbles goes to (2,3).
			if (blossomPoint.Equals(enemySpot))
			{
				ppGirlToMove = blossomMoveBehavior;
				movePPGirl = blossom;
				if (!bubblesPoint.Equals(moveSpot1) && !buttercupPoint.Equals(moveSpot1))
				{
					moveToPoint = moveSpot1;
				}
				else if (!bubblesPoint.Equals(moveSpot2) && !buttercupPoint.Equals(moveSpot2))
				{
					moveToPoint = moveSpot2;
				}
				else
				{
					moveToPoint = moveSpot3;
				}
			}
			if (bubblesPoint.Equals(enemySpot))
			{
				ppGirlToMove = bubblesMoveBehavior;
				movePPGirl = bubbles;
				if (!blossomPoint.Equals(moveSpot1) && !buttercupPoint.Equals(moveSpot1))
				{
					moveToPoint = moveSpot1;
				}
				else if (!blossomPoint.Equals(moveSpot2) && !buttercupPoint.Equals(moveSpot2))
				{
					moveToPoint = moveSpot2;
				}
				else
				{
					moveToPoint = moveSpot3;
				}
			}
			if (buttercupPoint.Equals(enemySpot))
			{
				ppGirlToMove = buttercupMoveBehavior;
				movePPGirl = buttercup;
				if (!blossomPoint.Equals(moveSpot1) && !bubblesPoint.Equals(moveSpot1))
				{
					moveToPoint = moveSpot1;
				}
				else if (!blossomPoint.Equals(moveSpot2) && !bubblesPoint.Equals(moveSpot2))
				{
					moveToPoint = moveSpot2;
				}
				else
				{
					moveToPoint = moveSpot3;
				}
			}

			if (ppGirlToMove != null)
			{
				// With forceMove set, the move goes to forceGridPos. The first frame yield lets
				// MOVING become active before the loop waits for it to end, and forceMove is then
				// cleared.
				ppGirlToMove.forceMove = true;
				ppGirlToMove.forceGridPos = moveToPoint;
				movePPGirl.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new Point(-1,0));
				yield return new WaitForEndOfFrame();
				while (movePPGirl.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
				{
					yield return new WaitForEndOfFrame();
				}
				ppGirlToMove.forceMove = false;
			}

		}

		//spawn main enemy, turtle orange with helmet
		var enemySpawn = new SpawnObject();
		enemySpawn.spawnType = SpawnType.Enemy;
		enemySpawn.location = enemySpawnSpot;
		enemySpawn.type = EnemyType.OrangeTurtleHelmet;
		
		// The spawned turtle is marked IsLockedOut, spawning is stopped, and action-mode AI
		// updates are halted while the script drives it.
		var enemyObject = SpawnerManager.Create(enemySpawn, true, true);
		var enemyActor = enemyObject.GetComponent<EnemyActor>();
		enemyActor.IsLockedOut = true;

		SpawnerManager.instance.allowSpawning = false;
		EnemyAIManager.instance.allowActionModeUpdate = false;

		
		yield return new WaitForSeconds(1.0f);


		//start forced camera
		GameUI.instance.ShowCinemaBars(1f);
		GameCamera.instance.ForceFollow(enemyActor.transform, 1f, Vector3.zero);
		// The current zoom is saved so it can be restored when the forced follow ends after the
		// second dialogue.
		var originalZoomFactor = GameCamera.instance.targetZoomFactor;
		GameCamera.instance.targetZoomFactor = 1.2f;

		yield return new WaitForSeconds(1.0f);

		if (startingGameMode == GameMode.Puzzle)
		{
			TurnController.PlayerTurnTaken(false);
		}

		// Waits until the turtle's puzzle state has left "spawnIn".
		while (enemyActor.puzzleStateMachine.activeStateName.Equals("spawnIn"))
		{
			yield return new WaitForEndOfFrame();
		}

		yield return new WaitForSeconds(1.0f);

		PuzzleModeController.instance.HideDottedLines();


		var defendBehavior = (TurtleDefendBehavior)enemyActor.stateMachine.GetBehavior(AIBehaviorType.Defend);
		var oldDefendTime = defendBehavior.duration;
		// A very long defend duration keeps the turtle in its shell through the scripted hits. The
		// old value is restored just before the turtle is killed.
		defendBehavior.duration = 999999f;

		yield return new WaitForSeconds(0.5f);
		
		// All behaviours are disabled first, so Defend, aimed at Buttercup, is the only one
		// running.
		enemyActor.stateMachine.DisableAllBehavior();
		
		enemyActor.stateMachine.SwitchToBehavior(AIBehaviorType.Defend, true, buttercup.transform);
		
		// The handle is kept so the facing routine can be stopped once the turtle is killed.
		faceTargetRoutine = StartCoroutine(PPGirlsFaceTarget(enemyActor.transform));

		yield return new WaitForSeconds(1.0f);


		// In action mode Buttercup physically charges the turtle. In puzzle mode she is moved to
		// (2,3), beside the turtle at (3,3), and two punches are played through animations and
		// sounds.
		if (startingGameMode == GameMode.Action)
		{
			//charge at turtle
			var movePPGirlPos = GameGrid.instance.grid.GridToWorldPosition(new Point(3, 2));
			var gridObject = buttercup.gameObject.GetComponent<GameGridObject>();
            movePPGirlPos += new Vector3((gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x), (gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y));

			// Arguments passed to the Charge behaviour: the turtle's transform as target, an empty
			// string and true.
			var parms = new object[] { enemyActor.transform, string.Empty, true };
			buttercup.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			buttercup.stateMachine.SwitchToBehavior(AIBehaviorType.Charge, true, parms);
			
			yield return new WaitForSeconds(3f);

			buttercup.animationController.Play("idle_action");
		}
		else
		{
			buttercupMoveBehavior.forceMove = true;
			buttercupMoveBehavior.forceGridPos = new Point(2, 3);
			
			buttercup.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new Point(-1,0));
			yield return new WaitForEndOfFrame();
			while (buttercup.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
			{
				yield return new WaitForEndOfFrame();
			}
			buttercupMoveBehavior.forceMove = false;

			yield return new WaitForSeconds(0.3f);
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_buttercup_punch1", GFAudioManager.SFX_GROUP, string.Empty, 1f);
			// FacingDirection 1 turns her toward the turtle. The punch animations are queued so
			// she returns to idle_puzzle afterwards.
			buttercup.FacingDirection = 1;
			buttercup.animationController.Play("punch1", true);
			buttercup.animationController.AddToQueue("punch2");
			buttercup.animationController.AddToQueue("idle_puzzle");
			
			// Each shell hit lands 0.8 s after the previous cue, so the two deflects play 0.8 s
			// and 1.6 s after the punch starts.
			yield return new WaitForSeconds(0.8f);
			enemyActor.animationController.PlayFromFrame("HideHit", 0, true);
			enemyActor.animationController.AddToQueue("HideIdle");

			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_orangeshell_shelldeflect", GFAudioManager.SFX_GROUP, string.Empty, 1f);

			yield return new WaitForSeconds(0.8f);
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_buttercup_punch2", GFAudioManager.SFX_GROUP, string.Empty, 1f);
			enemyActor.animationController.PlayFromFrame("HideHit", 0, true);
			enemyActor.animationController.AddToQueue("HideIdle");

			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_orangeshell_shelldeflect", GFAudioManager.SFX_GROUP, string.Empty, 1f);
		}
		
		// Both branches finish with Buttercup back in Idle before the second flip dialogue.
		buttercup.stateMachine.SwitchToBehavior(AIBehaviorType.Idle);

		yield return new WaitForSeconds(0.2f);

		// This watcher reacts at item_5 of TUTORIAL_PROFESSOR_ORANGESHELL.
		StartCoroutine("CheckForFlip");

		yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_PROFESSOR_ORANGESHELL", GameUI.instance, GameUI.instance.gameObject.transform));

		StopCoroutine("CheckForFlip");

		var flipBehavior = (TurtleFlipBehavior)enemyActor.stateMachine.GetBehavior(AIBehaviorType.Faint);
		var oldFlipTime = flipBehavior.flipDuration;
		// The behaviour fetched as Faint is a TurtleFlipBehavior. Its flip time is stretched so
		// the turtle stays flipped until the banner is dismissed.
		flipBehavior.flipDuration = 999999f;

		GameUI.instance.HideCinemaBars(0.5f);
		GameCamera.instance.FinishForceFollow();
		GameCamera.instance.targetZoomFactor = originalZoomFactor;

		if (!rotatedDuringDialogue)
		{
			ScreenOrientationManager.instance.lockOrientation = false;
			// The second argument is true when the stage started in puzzle mode.
			GameUI.instance.ShowRotateDevice(true, (startingGameMode == GameMode.Puzzle));
			GameUI.instance.ShowTutorialBannerWithText("FLIP_DEVICE_MODE_CHANGE", false);

			while (startingGameMode == GameModeManager.instance.gameMode)
			{
				yield return new WaitForEndOfFrame();
			}
			GameUI.instance.HideTutorialBanner();
			GameUI.instance.ShowRotateDevice(false, false);
		}
		
		yield return new WaitForSeconds(1.1f);

		yield return
			StartCoroutine(DialogueSystem.Play("TUTORIAL_PROFESSOR_ORANGESHELL_2", GameUI.instance, GameUI.instance.gameObject.transform));

		// With timeScale at 0 the game is paused while the banner waits for input. Scaled waits
		// like WaitForSeconds would not advance, so the scale is restored before the following 0.5
		// s wait.
		Time.timeScale = 0f;
		GameUI.instance.ShowTutorialBannerWithText("ENEMIES_FLIP_VULNERABLE_BONUS", true, new Vector3(0f, 140f, 0f));
		yield return StartCoroutine(WaitForBannerInputAfterDelay());
		Time.timeScale = 1f;

		GameUI.instance.HideTutorialBanner();
		yield return new WaitForSeconds(0.5f);

		flipBehavior.flipDuration = oldFlipTime;
		defendBehavior.duration = oldDefendTime;
		// The original durations are restored first, then 9999 damage finishes the turtle.
		enemyActor.health.TakeDamage(9999f);

		if (faceTargetRoutine != null)
			StopCoroutine(faceTargetRoutine);

		// Auto-attack, swipes and spawning readiness are turned back on, puzzle-mode AI updates
		// are re-enabled, and the stage is declared won.
		blossom.ignoreAutoAttack = false;
		bubbles.ignoreAutoAttack = false;
		buttercup.ignoreAutoAttack = false;

		SpawnerManager.instance.finishedLoading = true;
		PPGirlController.allowSwipeMovement = true;
		PuzzleModeController.instance.allowSwipe = true;
		EnemyAIManager.instance.allowPuzzleModeUpdate = true;

		SpawnerManager.instance.StartStageWon();
	}

	/// <summary>
	/// Goes straight to step part_3_2 without running any of the stage coroutines.
	/// </summary>
	public void BeginStickerTutorial()
	{
		//instant set tutorial
		SetTutorial(Tutorial.Step.part_3_2);
	}
	
}
