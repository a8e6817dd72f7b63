	/*
	 * Runs parts of a tutorial as Unity coroutines on the partial Tutorial component. One
	 * coroutine loops a pointing hand with a trail from a sticker to the phone group, and rebuilds
	 * its path when the device orientation changes. The level 4 sequence locks orientation and
	 * freezes player input and enemy AI. It then plays dialogue, waits for the player to select a
	 * character and fire a special power, and asks the player to flip the device to switch game
	 * mode. After the flip it runs the same steps for the new mode, restores the flags it changed
	 * and saves completion. PPGirlsFaceTarget runs alongside through the faceTargetRoutine field,
	 * which StartLevel4 starts and stops.
	 */
	using DG.Tweening;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public partial class Tutorial : MonoBehaviour
	{
		/// <summary>
		/// Never ends by itself, so the caller must stop it to end the animation. Each cycle tweens
		/// trans from the sticker at stickerIndex to the phone group in 0.9 s. The return tween
		/// takes 0.3 s with the trail hidden, and its completion callback clears startedMovement so
		/// the next frame starts a new cycle. stickerIndex must be a valid index into
		/// stickerObjects.
		/// </summary>
		private IEnumerator StartProfHandMovement(Transform trans, TrailRenderer trail, int stickerIndex)
		{
			// Keeps a second tween from starting while one runs. It is cleared only by the return
			// tween's OnComplete or by the orientation-change branch.
			bool startedMovement = false;
			// The orientation is captured here so the loop can tell when the device has rotated.
			DeviceOrientation curOrientation = ScreenOrientationManager.instance.curOrientation;
			Vector3 startPosition = StickerScroller.instance.stickerObjects[stickerIndex].gameObject.transform.position;
			Vector3 endPosition = StickerScreenManager.instance.phoneGroup.transform.position;
			// Landscape tilts the hand 30 degrees and moves both ends 45 units down. Portrait
			// turns it to 270 degrees and moves both ends by (-40, -20). Any other orientation
			// gets no offset and keeps the current rotation. Both ends get the same offset, so the
			// direction of the path does not change.
			if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight)
			{
				trans.localEulerAngles = new Vector3(0f, 0f, 30f);
				startPosition += new Vector3(0f, -45f, 0f);
				endPosition += new Vector3(0f, -45f, 0f);
			}
			if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait)
			{
				trans.localEulerAngles = new Vector3(0f, 0f, 270f);
				startPosition += new Vector3(-40f, -20f, 0f);
				endPosition += new Vector3(-40f, -20f, 0f);
			}
			// The hand is placed before z is overridden, so on the first pass its z comes from the
			// sticker and is tweened to -600. Later passes start from -600, because the return
			// tween ends at the start position with z set.
			trans.position = startPosition;
			startPosition.z = -600f;
			endPosition.z = -600f;
			trail.gameObject.SetActive(true);
			trail.enabled = true;
			// A 0.4 s trail is shown while moving toward the phone; the code swaps in -1 to hide
			// it during the return and while relocating.
			trail.time = 0.4f;
			while (true)
			{
				// DOKill with false does not run OnComplete, so the callback that clears
				// startedMovement never fires. The flag is reset by hand below, or the hand would
				// stop for good after a rotation.
				if (!curOrientation.Equals(ScreenOrientationManager.instance.curOrientation))
				{
					trail.time = -1f;
					DG.Tweening.ShortcutExtensions.DOKill(trans, false);
					yield return new WaitForEndOfFrame();
					trail.gameObject.SetActive(false);
					// Both ends are read again because the sticker and phone positions change with
					// the new layout. Then z is forced and the same orientation offsets are
					// applied as on entry.
					startPosition = StickerScroller.instance.stickerObjects[stickerIndex].gameObject.transform.position;
					endPosition = StickerScreenManager.instance.phoneGroup.transform.position;
					startPosition.z = -600f;
					endPosition.z = -600f;
					startedMovement = false;
					curOrientation = ScreenOrientationManager.instance.curOrientation;
					if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight)
					{
						trans.localEulerAngles = new Vector3(0f, 0f, 30f);
						startPosition += new Vector3(0f, -45f, 0f);
						endPosition += new Vector3(0f, -45f, 0f);
					}
					if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait)
					{
						trans.localEulerAngles = new Vector3(0f, 0f, 270f);
						startPosition += new Vector3(-40f, -20f, 0f);
						endPosition += new Vector3(-40f, -20f, 0f);
					}
					trans.position = startPosition;
				}
				if (!startedMovement)
				{
					startedMovement = true;
					// Any leftover tween on trans is killed first so it cannot fight the new one.
					DG.Tweening.ShortcutExtensions.DOKill(trans, false);
					// The out tween's OnComplete hides the trail and starts the return tween. The
					// return tween's OnComplete restores the 0.4 s trail and allows the next
					// cycle. The callbacks capture the local startPosition, so the return uses its
					// value at the time the out tween finishes.
					DG.Tweening.ShortcutExtensions.DOMove(trans, endPosition, 0.9f, false).SetEase(DG.Tweening.Ease.OutSine).OnComplete(delegate
					{
						trail.time = -1f;
						DG.Tweening.ShortcutExtensions.DOMove(trans, startPosition, 0.3f, false).SetEase(DG.Tweening.Ease.OutSine).OnComplete(delegate
						{
							trail.time = 0.4f;
							startedMovement = false;
						});
					});
					// One frame after starting, the trail is turned back on. This also reactivates
					// it after the orientation branch deactivated it.
					yield return new WaitForEndOfFrame();
					trail.time = 0.4f;
					trail.gameObject.SetActive(true);
				}
				yield return new WaitForEndOfFrame();
			}
		}



		/// <summary>
		/// Only waits one frame and does nothing else.
		/// </summary>
		private IEnumerator StartLevel4PuzzleTutorial()
		{
			yield return new WaitForEndOfFrame();
		}

		/// <summary>
		/// Every frame turns each girl in GameController.ppGirls toward the target. It ends once
		/// the target is destroyed, since Unity's null check treats a destroyed Transform as null.
		/// StartLevel4 can also stop it through faceTargetRoutine.
		/// </summary>
		private IEnumerator PPGirlsFaceTarget(Transform target)
		{
			while (target != null)
			{


				foreach (PPGirl ppgirl in GameController.instance.ppGirls)
				{
					ppgirl.FacePosition(target.position);
				}
				yield return new WaitForEndOfFrame();
			}
		}

		/// <summary>
		/// Runs the first pass in the current mode, then the mode flip, then the second pass. Each
		/// pass is chosen by checking gameMode again. Everything disabled at the start is turned
		/// back on at the end.
		/// </summary>
		private IEnumerator StartLevel4()
		{
			// Keeps the player from flipping the device, and so from changing mode, until the flip
			// step unlocks it.
			ScreenOrientationManager.instance.lockOrientation = true;

			yield return StartCoroutine(SpawnerManager.instance.StartGirlArrival());
			yield return new WaitForEndOfFrame();
			// Static and per-girl switches freeze swiping, the selector, charge attacks, girl
			// input, auto attacks and enemy AI. All are restored in the final block.
			PPGirlController.allowSwipeMovement = false;
			PuzzleModeController.instance.allowSwipe = false;
			PPGirlSelector.SetSelectorLocked(true);
			PPGirlSelector.SetSelectorVisible(false);
			// The lookups come after the arrival coroutine has finished, so the three girls exist.
			PPGirl blossom = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom);
			PPGirl bubbles = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles);
			PPGirl buttercup = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup);
			PPGirlController.allowChargeAttack = false;
			blossom.ppGirlController.allowInput = false;
			bubbles.ppGirlController.allowInput = false;
			buttercup.ppGirlController.allowInput = false;
			blossom.ignoreAutoAttack = true;
			bubbles.ignoreAutoAttack = true;
			buttercup.ignoreAutoAttack = true;
            EnemyAIManager.instance.allowActionModeUpdate = false;

			yield return new WaitForSeconds(0.1f);


			GameUI.instance.ShowCinemaBars(1);
			if (GameModeManager.instance.gameMode.Equals(GameMode.Action))
			{
				// Spawning is on just long enough for at least one enemy to appear, then turned
				// off again below.
				SpawnerManager.instance.finishedLoading = true;
				SpawnerManager.instance.allowSpawning = true;
				blossom.ppGirlController.allowInput = false;
				blossom.ignoreAutoAttack = true;
				// Blossom's state machine is frozen so she cannot act until the power step unlocks
				// it.
				blossom.stateMachine.SetAbleToChangeState(false);
				yield return new WaitForSeconds(1);
				// enemies[0] is used below, so this waits until the list is non-empty.
				while (SpawnerManager.instance.enemies.Count <= 0)
					yield return new WaitForEndOfFrame();

				foreach ( GameObject enemyObject in SpawnerManager.instance.enemies )
				{
					enemyObject.GetComponent<EnemyActor>().FacingDirection = -1;
				}

				SpawnerManager.instance.finishedLoading = false;
				SpawnerManager.instance.allowSpawning = false;
				
				
				// The handle is kept so the facing coroutine can be stopped before the enemies are
				// killed.
				faceTargetRoutine = StartCoroutine(PPGirlsFaceTarget(SpawnerManager.instance.enemies[0].transform));

				// The zoom is saved so it can be restored after the dialogue. Meanwhile the camera
				// follows the first enemy at zoom 1.5.
				float originalZoomFactor = GameCamera.instance.targetZoomFactor;
				GameCamera.instance.ForceFollow(SpawnerManager.instance.enemies[0].transform, 2,new Vector3(0,0,0));
				GameCamera.instance.targetZoomFactor = 1.5f;

				// Polls each frame until no enemy is in the Spawn behaviour. With an empty list it
				// exits after one frame.
				bool stayInLoop = true;
				while (stayInLoop)
				{
					stayInLoop = false;
					foreach (GameObject enemyObject in SpawnerManager.instance.enemies)
					{
						if (enemyObject.GetComponent<EnemyActor>().stateMachine.CurrentBehaviorType.Equals(AIBehaviorType.Spawn))
							stayInLoop = true;
					}
					yield return new WaitForEndOfFrame();
				}
				// This static flag keeps enemies idle through the dialogue and the power step. It
				// is cleared after the mode flip and again at the end.
				IdleBehavior.ignoreUpdate = true;
				foreach (GameObject enemyObject in SpawnerManager.instance.enemies)
				{
					enemyObject.GetComponent<EnemyActor>().stateMachine.DisableAllBehavior();
					enemyObject.GetComponent<EnemyActor>().stateMachine.SwitchToBehavior(AIBehaviorType.Idle);
					enemyObject.GetComponent<EnemyActor>().FacingDirection = -1; 
				}

				// Waits until the dialogue coroutine has finished before going on.
				yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_STAGE4_PUZZLE", GameUI.instance, GameUI.instance.gameObject.transform, 0));
				
				
				while (SpawnerManager.instance.enemies.Count <= 0)
					yield return new WaitForEndOfFrame();
				SpawnerManager.instance.allowSpawning = false;
				GameCamera.instance.FinishForceFollow();
				GameUI.instance.HideCinemaBars(0.5f, 0);
				GameCamera.instance.targetZoomFactor = originalZoomFactor;
				// The arrow prefab is drawn on the Character sorting layer at order 2 and parented
				// to Blossom. It sits at local offset (5, 50), rotated -90 degrees, so it moves
				// with her.
				GameUI.instance.ShowTutorialBannerWithText("TAP_VIEW_HEALTHPOWERS_BLOSSOM", false, new Vector3(0, 10, 0));
				PPGirlSelector.SetSelectorLocked(false);
				PPGirlSelector.SetSelectorVisible(true);
				GameObject blossomPointer = (GameObject)Instantiate(Resources.Load("Prefabs/GUI/ArrowPointer"));
				blossomPointer.GetComponent<ArrowPointer>().PointToPositionWithText(Vector3.zero, string.Empty, false, false, false);
				blossomPointer.GetComponent<ArrowPointer>().sprite.gameObject.transform.parent.localEulerAngles = new Vector3(0, 0, 0);
                blossomPointer.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "Character";
                blossomPointer.GetComponent<ArrowPointer>().sprite.SortingOrder = 2;
				blossomPointer.transform.parent = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).gameObject.transform;
				blossomPointer.transform.localEulerAngles = new Vector3(0, 0, -90);

				blossomPointer.transform.localPosition = new Vector3(5, 50, 0);

				// Waits for the player to select Blossom. Once 20 s of frame time has added up
				// (about 1200 frames at 60 fps), it unlocks the selector and calls
				// SetActiveGirl(blossom) on each further frame until the selection matches.
				float totalWaitTime = 0;
				while (PPGirlSelector.CurrentlySelectedGirl != blossom)
				{
					totalWaitTime += Time.deltaTime;
					if (totalWaitTime > 20.0f)
					{
						PPGirlSelector.SetSelectorLocked(false);
						PPGirlSelector.SetActiveGirl(blossom);
					}
					yield return new WaitForEndOfFrame();
				}
				// The selection is forced to Blossom and locked so the player cannot switch during
				// the power step.
				PlayCompleteTaskSound();
				Destroy(blossomPointer);
				PPGirlSelector.SetActiveGirl(blossom);
				PPGirlSelector.SetSelectorLocked(true);

			}

			// Mirrors the action branch for Buttercup. It has no camera follow, no enemy idling
			// and no facing coroutine, and the pointer variable is attached to Buttercup.
			if (GameModeManager.instance.gameMode.Equals(GameMode.Puzzle))
			{
				SpawnerManager.instance.finishedLoading = true;
				SpawnerManager.instance.allowSpawning = true;
				yield return new WaitForSeconds(1);
				yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_STAGE4_ACTION", GameUI.instance, GameUI.instance.gameObject.transform, 0));
				GameUI.instance.HideCinemaBars(0.5f, 0);
				GameUI.instance.ShowTutorialBannerWithText("TAP_VIEW_HEALTHPOWERS_BUTTERCUP", false, new Vector3(0, 10, 0));
				PPGirlSelector.SetSelectorLocked(false);
				PPGirlSelector.SetSelectorVisible(true);
				GameObject blossomPointer = (GameObject)Instantiate(Resources.Load("Prefabs/GUI/ArrowPointer"));
				blossomPointer.GetComponent<ArrowPointer>().PointToPositionWithText(Vector3.zero, string.Empty, false, false, false);
				blossomPointer.GetComponent<ArrowPointer>().sprite.gameObject.transform.parent.localEulerAngles = new Vector3(0, 0, 0);
                blossomPointer.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "Character";
                blossomPointer.GetComponent<ArrowPointer>().sprite.SortingOrder = 2;
				blossomPointer.transform.parent = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup).gameObject.transform;
				blossomPointer.transform.localEulerAngles = new Vector3(0, 0, -90);

				blossomPointer.transform.localPosition = new Vector3(5, 50, 0);

				float totalWaitTime = 0;
				while (PPGirlSelector.CurrentlySelectedGirl != buttercup)
				{
					totalWaitTime += Time.deltaTime;
					if (totalWaitTime > 20.0f)
					{
						PPGirlSelector.SetSelectorLocked(false);
						PPGirlSelector.SetActiveGirl(buttercup);
					}
					yield return new WaitForEndOfFrame();
				}
				PlayCompleteTaskSound();
				Destroy(blossomPointer);
				PPGirlSelector.SetActiveGirl(buttercup);
				PPGirlSelector.SetSelectorLocked(true);
			}
			// The hand points to the ability bar for the current mode. The wait ends when the
			// character's current clip is named "lasereyes" (Blossom) or "thunderclap"
			// (Buttercup), which marks the power as started.
			GameUI.instance.ShowTutorialBannerWithText("SPECIAL_POWER_TOP_CORNER", false, new Vector3(0, 10, 0));
			yield return new WaitForSeconds(1);

			if (GameModeManager.instance.gameMode.Equals(GameMode.Action))
			{
				GameUI.instance.profHand.PointToAbilityBarAction();
				// Blossom's state machine is unlocked only here so the power animation can play.
				blossom.stateMachine.SetAbleToChangeState(true);
				while (!blossom.animationController.currentClip.name.Equals("lasereyes"))
					yield return new WaitForEndOfFrame();
				PlayCompleteTaskSound();
			}
			else
			{
				GameUI.instance.profHand.PointToAbilityBarPuzzle();
				while (!buttercup.animationController.currentClip.name.Equals("thunderclap"))
					yield return new WaitForEndOfFrame();
				PlayCompleteTaskSound();
			}
			GameUI.instance.HideTutorialBanner();
			GameUI.instance.profHand.PlayOutro();
			yield return new WaitForEndOfFrame();
			if (GameModeManager.instance.gameMode.Equals(GameMode.Action))
			{
				// Waits for the power clip to finish before the enemies are removed.
				while (blossom.animationController.currentClip.name.Equals("lasereyes"))
				{

					yield return new WaitForEndOfFrame();
				}

				// The facing coroutine is stopped before the enemies it tracks are killed.
				if(faceTargetRoutine != null)
				StopCoroutine(faceTargetRoutine);
				SpawnerManager.instance.KillAllEnemies();
				blossom.ppGirlController.allowInput = true;
				blossom.ignoreAutoAttack = false;
				EnemyAIManager.instance.allowActionModeUpdate = true;
				yield return new WaitForSeconds(1);

			}
			else
			{
				while (buttercup.animationController.currentClip.name.Equals("thunderclap"))
					yield return new WaitForEndOfFrame();
				SpawnerManager.instance.KillAllEnemies();
				yield return new WaitForSeconds(1);
			}
			// The banner is shown with input enabled. The string form of StartCoroutine needs a
			// method named WaitForBannerInputAfterDelay on this component.
			GameUI.instance.ShowTutorialBannerWithText("POWERS_SPECIFIC_MODE_FLIP", true, new Vector3(0, 140, 0));
			yield return StartCoroutine("WaitForBannerInputAfterDelay");
			
			// The mode is captured before orientation is unlocked. The loop below ends only when
			// GameModeManager reports a different mode, which happens when the player flips the
			// device.
			GameMode currentMode = GameModeManager.instance.gameMode;

			PPGirlController.allowSwipeMovement = false;

			GameUI.instance.ShowTutorialBannerWithText("FLIP_DEVICE_MODE_CHANGE", false, new Vector3());

			ScreenOrientationManager.instance.lockOrientation = false;
			// The rotate hint for the mode being left is shown and hidden again after the flip.
			if (currentMode == GameMode.Action)
				GameUI.instance.rotateDeviceAction.SetActive(true);
			else
				GameUI.instance.rotateDevicePuzzle.SetActive(true);

		

			while (currentMode == GameModeManager.instance.gameMode)
			{
				yield return new WaitForEndOfFrame();
			}

			// After the flip, orientation is locked again and the hints and banner are cleared for
			// the second pass.
			IdleBehavior.ignoreUpdate = false;
			ScreenOrientationManager.instance.lockOrientation = true;
			GameUI.instance.rotateDeviceAction.SetActive(false);
			GameUI.instance.rotateDevicePuzzle.SetActive(false);
			GameUI.instance.HideTutorialBanner();
			GameUI.instance.ShowCinemaBars(1);
			if (GameModeManager.instance.gameMode.Equals(GameMode.Action))
			{
				// Turn 0 with lastTurnNumber -1 lets CheckSpawns treat this as a fresh turn and
				// spawn the first enemies for the second pass.
				SpawnerManager.instance.turnNumber = 0;
				SpawnerManager.instance.lastTurnNumber = -1;
                SpawnerManager.instance.CheckSpawns();
                SpawnerManager.instance.finishedLoading = true;
				SpawnerManager.instance.allowSpawning = true;
				blossom.ppGirlController.allowInput = false;
				blossom.ignoreAutoAttack = true;
				blossom.stateMachine.SetAbleToChangeState(false);
				faceTargetRoutine = StartCoroutine(PPGirlsFaceTarget(SpawnerManager.instance.enemies[0].transform)); 
				yield return new WaitForSeconds(1);
				while (SpawnerManager.instance.enemies.Count <= 0)
					yield return new WaitForEndOfFrame();


				foreach (GameObject enemyObject in SpawnerManager.instance.enemies)
				{
					enemyObject.GetComponent<EnemyActor>().FacingDirection = -1;
				}

				SpawnerManager.instance.finishedLoading = false;
				SpawnerManager.instance.allowSpawning = false;
				
				
				// The camera follow, waiting out the spawn, idling and dialogue repeat the first
				// action pass.
				float originalZoomFactor = GameCamera.instance.targetZoomFactor;
				GameCamera.instance.ForceFollow(SpawnerManager.instance.enemies[0].transform, 2, new Vector3(0, 0, 0));
				GameCamera.instance.targetZoomFactor = 1.5f;

				bool stayInLoop = true;
				while (stayInLoop)
				{
					stayInLoop = false;
					foreach (GameObject enemyObject in SpawnerManager.instance.enemies)
					{
						if (enemyObject.GetComponent<EnemyActor>().stateMachine.CurrentBehaviorType.Equals(AIBehaviorType.Spawn))
							stayInLoop = true;
					}
					yield return new WaitForEndOfFrame();
				}
				IdleBehavior.ignoreUpdate = true;
				foreach (GameObject enemyObject in SpawnerManager.instance.enemies)
				{
					enemyObject.GetComponent<EnemyActor>().stateMachine.DisableAllBehavior();
					enemyObject.GetComponent<EnemyActor>().stateMachine.SwitchToBehavior(AIBehaviorType.Idle);
					enemyObject.GetComponent<EnemyActor>().FacingDirection = -1;
				}


				yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_STAGE4_PUZZLE", GameUI.instance, GameUI.instance.gameObject.transform, 0));
				
				
				while (SpawnerManager.instance.enemies.Count <= 0)
					yield return new WaitForEndOfFrame();
				SpawnerManager.instance.allowSpawning = false;
				GameCamera.instance.FinishForceFollow();
				GameUI.instance.HideCinemaBars(0.5f, 0);
				GameCamera.instance.targetZoomFactor = originalZoomFactor;
				// Unlike the first pass, finishedLoading is also cleared here after the dialogue.
				SpawnerManager.instance.finishedLoading = false;
				GameUI.instance.ShowTutorialBannerWithText("TAP_VIEW_HEALTHPOWERS_BLOSSOM", false, new Vector3(0, 10, 0));
				PPGirlSelector.SetSelectorLocked(false);
				PPGirlSelector.SetSelectorVisible(true);
				GameObject blossomPointer = (GameObject)Instantiate(Resources.Load("Prefabs/GUI/ArrowPointer"));
				blossomPointer.GetComponent<ArrowPointer>().PointToPositionWithText(Vector3.zero, string.Empty, false, false, false);
				blossomPointer.GetComponent<ArrowPointer>().sprite.gameObject.transform.parent.localEulerAngles = new Vector3(0, 0, 0);
                blossomPointer.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "Character";
                blossomPointer.GetComponent<ArrowPointer>().sprite.SortingOrder = 2;
				blossomPointer.transform.parent = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).gameObject.transform;
				blossomPointer.transform.localEulerAngles = new Vector3(0, 0, -90);

				blossomPointer.transform.localPosition = new Vector3(5, 50, 0);

				float totalWaitTime = 0;
				while (PPGirlSelector.CurrentlySelectedGirl != blossom)
				{
					totalWaitTime += Time.deltaTime;
					if (totalWaitTime > 20.0f)
					{
						PPGirlSelector.SetSelectorLocked(false);
						PPGirlSelector.SetActiveGirl(blossom);
					}
					yield return new WaitForEndOfFrame();
				}
				PlayCompleteTaskSound();
				Destroy(blossomPointer);
				PPGirlSelector.SetActiveGirl(blossom);
				PPGirlSelector.SetSelectorLocked(true);
			}

			// The puzzle pass resets the turn counters to 0 and -1 after a 1 s delay, before its
			// dialogue.
			if (GameModeManager.instance.gameMode.Equals(GameMode.Puzzle))
			{
				yield return new WaitForSeconds(1);
				SpawnerManager.instance.finishedLoading = true;
				SpawnerManager.instance.allowSpawning = true;
				SpawnerManager.instance.turnNumber = 0;
				SpawnerManager.instance.lastTurnNumber = -1;
				yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_STAGE4_ACTION", GameUI.instance, GameUI.instance.gameObject.transform, 0));
				GameUI.instance.HideCinemaBars(0.5f, 0);
				GameUI.instance.ShowTutorialBannerWithText("TAP_VIEW_HEALTHPOWERS_BUTTERCUP", false, new Vector3(0, 10, 0));
				PPGirlSelector.SetSelectorLocked(false);
				PPGirlSelector.SetSelectorVisible(true);
				GameObject blossomPointer = (GameObject)Instantiate(Resources.Load("Prefabs/GUI/ArrowPointer"));
				blossomPointer.GetComponent<ArrowPointer>().PointToPositionWithText(Vector3.zero, string.Empty, false, false, false);
				blossomPointer.GetComponent<ArrowPointer>().sprite.gameObject.transform.parent.localEulerAngles = new Vector3(0, 0, 0);
                blossomPointer.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "Character";
                blossomPointer.GetComponent<ArrowPointer>().sprite.SortingOrder = 2;
				blossomPointer.transform.parent = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup).gameObject.transform;
				blossomPointer.transform.localEulerAngles = new Vector3(0, 0, -90);

				blossomPointer.transform.localPosition = new Vector3(5, 50, 0);

				float totalWaitTime = 0;
				while (PPGirlSelector.CurrentlySelectedGirl != buttercup)
				{
					totalWaitTime += Time.deltaTime;
					if (totalWaitTime > 20.0f)
					{
						PPGirlSelector.SetSelectorLocked(false);
						PPGirlSelector.SetActiveGirl(buttercup);
					}
					yield return new WaitForEndOfFrame();
				}
				PlayCompleteTaskSound();
				Destroy(blossomPointer);
				PPGirlSelector.SetActiveGirl(buttercup);
				PPGirlSelector.SetSelectorLocked(true);
			}

			// The power step is the same as in the first pass, run for the new mode.
			GameUI.instance.ShowTutorialBannerWithText("SPECIAL_POWER_TOP_CORNER", false, new Vector3(0, 10, 0));
			yield return new WaitForSeconds(1);

			if (GameModeManager.instance.gameMode.Equals(GameMode.Action))
			{
				GameUI.instance.profHand.PointToAbilityBarAction();
				blossom.stateMachine.SetAbleToChangeState(true);
				while (!blossom.animationController.currentClip.name.Equals("lasereyes"))
					yield return new WaitForEndOfFrame();
				PlayCompleteTaskSound();
			}
			else
			{
				GameUI.instance.profHand.PointToAbilityBarPuzzle();
				while (!buttercup.animationController.currentClip.name.Equals("thunderclap"))
					yield return new WaitForEndOfFrame();
				PlayCompleteTaskSound();
			}
			GameUI.instance.HideTutorialBanner();
			GameUI.instance.profHand.PlayOutro();
			yield return new WaitForEndOfFrame();
			if (GameModeManager.instance.gameMode.Equals(GameMode.Action))
			{
				while (blossom.animationController.currentClip.name.Equals("lasereyes"))
				{

					yield return new WaitForEndOfFrame();
				}
				
				if (faceTargetRoutine != null)
					StopCoroutine(faceTargetRoutine);
				SpawnerManager.instance.KillAllEnemies();
				// After the enemies are killed, the counters move to turn 1 with lastTurnNumber 0.
				SpawnerManager.instance.turnNumber = 1;
				SpawnerManager.instance.lastTurnNumber = 0;
				
				blossom.ppGirlController.allowInput = true;
				blossom.ignoreAutoAttack = false;
				EnemyAIManager.instance.allowActionModeUpdate = true;
				yield return new WaitForSeconds(1);
				
			}
			else
			{
				while (buttercup.animationController.currentClip.name.Equals("thunderclap"))
					yield return new WaitForEndOfFrame();
				SpawnerManager.instance.KillAllEnemies();
				yield return new WaitForSeconds(1);
				// In puzzle mode the counters are advanced after the 1 s wait, and CheckSpawns is
				// called so the next turn's spawns are checked.
				SpawnerManager.instance.turnNumber = 1;
				SpawnerManager.instance.lastTurnNumber = 0;
				SpawnerManager.instance.CheckSpawns();
			}


			// Undoes every freeze from the start of the method and unlocks orientation so normal
			// play can use mode flips.
			PPGirlController.allowSwipeMovement = true;
			PuzzleModeController.instance.allowSwipe = true;
			PPGirlSelector.SetSelectorLocked(false);
			PPGirlSelector.SetSelectorVisible(true);
			blossom.ignoreAutoAttack = false;
			bubbles.ignoreAutoAttack = false;
			buttercup.ignoreAutoAttack = false;
			blossom.ppGirlController.allowInput = true;
			bubbles.ppGirlController.allowInput = true;
			buttercup.ppGirlController.allowInput = true;
			blossom.ppGirlController.allowInput = true;
			bubbles.ppGirlController.allowInput = true;
			buttercup.ppGirlController.allowInput = true;
			PPGirlController.allowChargeAttack = true;
			SpawnerManager.instance.finishedLoading = true;
			SpawnerManager.instance.allowSpawning = true;
			ScreenOrientationManager.instance.lockOrientation = false;
            IdleBehavior.ignoreUpdate = false;
			// Stores 1 under the completion key so the tutorial is recorded as finished.
			SaveUtility.SetInt("GAME_TUTORIAL_4_COMPLETE", 1);
			
		}
	}
