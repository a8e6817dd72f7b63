/*
 * Runs the puzzle-mode tutorial as one long coroutine on the Tutorial MonoBehaviour. It positions
 * the three characters on the game grid and spawns scripted enemies and pickle collectibles, then
 * alternates banners, dialogue and pointer hints with waits on what the player does. Each step
 * advances by polling shared state every frame: puzzle state-machine state names,
 * Collectible.collected, the current animation clip name, SpawnerManager.turnNumber and
 * playedStageClear. Player input is opened and closed around each step through
 * PPGirlController.allowSwipeMovement, SpawnerManager.finishedLoading and PuzzleModeController's
 * allowSwipe and limitSwipeDirection. Scripted moves share one pattern: set forceMove and
 * forceGridPos on a Move_Behavior_Puzzle, enter MOVING, wait until the state leaves MOVING, then
 * clear forceMove.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class Tutorial : MonoBehaviour
{
	/// <summary>
	/// Has to run as a Unity coroutine, because it yields Unity wait instructions and nests
	/// DialogueSystem.Play and WaitForBannerInputAfterDelay through StartCoroutine. The three
	/// character lookups and every GetComponent result are used without null checks, so the stage
	/// must already contain all three characters with their grid and state-machine components.
	/// </summary>
	IEnumerator StartPuzzleMode()
	{
        // Orientation stays locked for the rest of this method. The pointer placement further down
        // handles only Portrait and PortraitUpsideDown, and any other orientation keeps the
        // pointer's transform from after parenting.
        ScreenOrientationManager.instance.lockOrientation = true;

        // Opening input state: dotted lines are hidden and disabled and both swipe flags are off,
        // but the selector is unlocked and visible, so the player can pick a character and cannot
        // move it yet.
        PuzzleModeController.instance.HideDottedLines();
        PuzzleModeController.instance.allowDottedLines = false;
        PPGirlController.allowSwipeMovement = false;
        PuzzleModeController.instance.allowSwipe = false;
        PPGirlSelector.SetSelectorLocked(false);
        PPGirlSelector.SetSelectorVisible(true);

        // ShowCinemaBars is passed 1, and the scaled one-second wait after it makes the grid setup
        // start once that span has passed.
        yield return new WaitForEndOfFrame();
		GameUI.instance.ShowCinemaBars(1);
		yield return new WaitForSeconds(1);

		// Looked up by name once and kept for the whole lesson. Later steps refer to these exact
		// objects, including the enemy relocation checks and the final lineup.
		PPGirl blossom = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom);
		PPGirl bubbles = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles);
		PPGirl buttercup = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup);

		// A direct cast, so it throws InvalidCastException if the MOVING state is some other
		// class. This reference is reused for every forced move of this character further down.
		Move_Behavior_Puzzle blossomMoveBehavior = (Move_Behavior_Puzzle)blossom.puzzleStateMachine.GetState (PPGirlAIStateNames.MOVING);

        // Re-snaps the character to the grid. She is removed, her world position is converted to a
        // cell, and she is re-added only if that cell is empty; if it is occupied she stays off
        // the grid. AddToGrid takes the row (y) before the column (x).
        PuzzleModeController.instance.HideDottedLines();
        blossom.gameObject.GetComponent<GameGridObject>().RemoveFromGrid();
        Point gridPos = GameGrid.instance.grid.WorldToGridPosition(blossom.transform.position);
        if(GameGrid.instance.GetObjectAtGridPosition(gridPos) == null) {
            GameGrid.instance.AddToGrid(blossom.gameObject.GetComponent<GameGridObject>(), gridPos.y, gridPos.x, false, false);
        }
        // Enemy puzzle updates stay off from here until the turn lessons near the end turn them
        // back on. Until then the spawned enemies only react through matches the player makes.
        EnemyAIManager.instance.allowPuzzleModeUpdate = false;
        // The forced move runs only when she is not already at (2,5). forceMove and forceGridPos
        // are set before MOVING is entered and are cleared only after the state machine leaves
        // MOVING, so they hold for the whole move.
        if (!blossom.GetComponent<GameGridObject>().gridPosition.Equals (new Point(2,5))) {
			blossomMoveBehavior.forceMove = true;
			blossomMoveBehavior.forceGridPos = new Point(2,5);
			blossom.puzzleStateMachine.ChangeState (PPGirlAIStateNames.MOVING, new object[]{new Point(-1,0)});

            // The poll starts only after one frame end, so the state change has been applied
            // before the loop checks for MOVING.
            yield return new WaitForEndOfFrame();

			while (blossom.puzzleStateMachine.activeStateName.Equals (PPGirlAIStateNames.MOVING)) {
				yield return new WaitForEndOfFrame ();
			}
			blossomMoveBehavior.forceMove = false;
		}
			
		// Three purple enemies at (2,1), (5,1) and (5,2), each set to forceIdle. These SpawnObject
		// instances are reused later: only their location changes and they are passed to Create
		// again, so their spawnType and type carry over.
		SpawnObject enemy1 = new SpawnObject ();
		enemy1.spawnType = SpawnType.Enemy;
		enemy1.location = new Vector2 (2, 1);
		enemy1.type = EnemyType.Purple;
		GameObject enemyObject1 = SpawnerManager.Create(enemy1, true, true);
		enemyObject1.GetComponent<EnemyActor> ().forceIdle = true;

		SpawnObject enemy2 = new SpawnObject ();
		enemy2.spawnType = SpawnType.Enemy;
		enemy2.location = new Vector2 (5, 1);
		enemy2.type = EnemyType.Purple;
		GameObject enemyObject2 = SpawnerManager.Create(enemy2, true, true);
		enemyObject2.GetComponent<EnemyActor> ().forceIdle = true;

		SpawnObject enemy3 = new SpawnObject ();
		enemy3.spawnType = SpawnType.Enemy;
		enemy3.location = new Vector2 (5, 2);
		enemy3.type = EnemyType.Purple;
		GameObject enemyObject3 = SpawnerManager.Create(enemy3, true, true);
		enemyObject3.GetComponent<EnemyActor> ().forceIdle = true;

		// Short pause after the spawns so the enemies are on screen before the dialogue starts.
		yield return new WaitForSeconds (.5f);



        // On stage ID_01_02 the stage-2 puzzle line plays only if playedStage2Intro is false, so a
        // repeat visit skips dialogue entirely. Every other stage plays the
        // TUTORIAL_INTRO_BLOSSOM_2 sequence.
        if(SpawnerManager.stageID == Stage.ID_01_02) {
            if(!playedStage2Intro) {
                yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_STAGE2_PUZZLE_1", GameUI.instance, GameUI.instance.gameObject.transform));
            }
        } else {
            yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_INTRO_BLOSSOM_2", GameUI.instance, GameUI.instance.gameObject.transform));
        }

        GameUI.instance.HideCinemaBars(1);

		// While swipes are still disabled, (0,-1) becomes the only entry in the direction limit.
		// It matches the SwipeUpPuzzleModeSetup hand hint shown below.
		PuzzleModeController.instance.limitSwipeDirection.Add (new Point (0, -1));

	    yield return new WaitForSeconds (1);

        // Builds the first arrow pointer. PointToPositionWithText receives Vector3.zero and an
        // empty label because the real placement comes from the parenting steps below. The sorting
        // layer and order put the sprite in the Character layer.
        GameObject blossomPointer = Instantiate(Resources.Load("Prefabs/GUI/ArrowPointer")) as GameObject;
        blossomPointer.GetComponent<ArrowPointer>().PointToPositionWithText(Vector3.zero, string.Empty, false, false, false);
        blossomPointer.GetComponent<ArrowPointer>().sprite.gameObject.transform.parent.localEulerAngles = new Vector3(0, 0, 0);
        blossomPointer.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "Character";
        blossomPointer.GetComponent<ArrowPointer>().sprite.SortingOrder = 2;
		// The pointer is parented to the character only to apply a local rotation of -90 and a
		// local offset of (5,60) relative to her. Assigning parent = null afterwards keeps that
		// world pose, so the pointer stays where it was placed and does not follow her.
		blossomPointer.transform.parent = blossom.gameObject.transform;
		blossomPointer.transform.localEulerAngles = new Vector3 (0, 0, -90);
		blossomPointer.transform.localPosition = new Vector3 (5, 60, 0);
		blossomPointer.transform.parent = null;

		// finishedLoading is set to true each time the player gets control and to false when
		// control is taken back, together with the two swipe flags.
		SpawnerManager.instance.finishedLoading = true;
		GameUI.instance.ShowTutorialBannerWithText ("SWIPE_BLOSSOM_DASH_PATH");
        GameUI.instance.profHand.PlaySwipeIntro();
        GameUI.instance.profHand.SwipeUpPuzzleModeSetup();
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_narrator_tutorialblossomstart", GFAudioManager.SFX_GROUP, string.Empty);

        // Both swipe gates open only after the banner, hand hint and narrator clip have started.
        PuzzleModeController.instance.allowSwipe = true;
		PPGirlController.allowSwipeMovement = true;


		// Compares literal state names here, where other waits use PPGirlAIStateNames.MOVING. The
		// loop ends on the first frame the character is in either state, which means the player
		// has swiped.
		while(!blossom.puzzleStateMachine.activeStateName.Equals("moving") && !blossom.puzzleStateMachine.activeStateName.Equals("matrixAttack")) {
			yield return new WaitForEndOfFrame();
		}
		// Swipes close as soon as the dash starts. The direction limit is then replaced with (1,0)
		// for the throw step that comes next.
		PuzzleModeController.instance.allowSwipe = false;
		PuzzleModeController.instance.limitSwipeDirection.Clear ();
		PuzzleModeController.instance.limitSwipeDirection.Add (new Point (1, 0));
		Destroy (blossomPointer);
        MatrixAttack_Behavior_Puzzle matrixPuzzle = (MatrixAttack_Behavior_Puzzle)blossom.puzzleStateMachine.GetState("matrixAttack");
        // The approach values are saved and overridden with -0.5 and -1 until the character enters
        // matrixAttack. They are restored on the first frame that state is active. If the state is
        // never reached, this loop never ends and the overrides stay in place.
        float previousApproachDistance = matrixPuzzle.approachDistancePercent;
        float previousApproachSpeedFactor = matrixPuzzle.approachSpeedFactor;

        matrixPuzzle.approachDistancePercent = -.5f;
        matrixPuzzle.approachSpeedFactor = -1;
        while (!blossom.puzzleStateMachine.activeStateName.Equals("matrixAttack"))
        {
            yield return new WaitForEndOfFrame();
        }
        matrixPuzzle.approachDistancePercent = previousApproachDistance;
        matrixPuzzle.approachSpeedFactor = previousApproachSpeedFactor;


        // Hides the hint hand and banner once the dash has turned into matrixAttack.
        GameUI.instance.profHand.PlayOutro();
        GameUI.instance.HideTutorialBanner();
		if (blossomPointer != null) {
			Destroy (blossomPointer);
		}
		// The check mark's SelfDestruct is disabled, so its lifetime is set only by the Destroy
		// call with a 3-second delay below. It is drawn in the GUI layer at order 5, offset
		// (60,90) from the character.
		GameObject checkMarkBlossom = Instantiate(Resources.Load("Prefabs/GUI/Tutorial/TutorialCheckMark")) as GameObject;
		checkMarkBlossom.GetComponent<SelfDestruct>().enabled = false;
		checkMarkBlossom.GetComponent<ArrowPointer>().PointToPositionWithText(blossom.transform.position + new Vector3(60,90,0), string.Empty, false, true, true);
        checkMarkBlossom.GetComponent<ArrowPointer>().sprite.SortingOrder = 5;
        checkMarkBlossom.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "GUI";
        checkMarkBlossom.GetComponent<ArrowPointer>().animator.Play ("checkmark_single");
		// UnscaledTime makes this animator advance even while Time.timeScale is 0.
		checkMarkBlossom.GetComponent<ArrowPointer> ().animator.updateMode = AnimatorUpdateMode.UnscaledTime;
		checkMarkBlossom.SetActive (true);
		Destroy (checkMarkBlossom, 3);

		PlayCompleteTaskSound ();
		GameUI.instance.ShowTutorialBannerWithText ("SWIPE_AGAIN_THROW");
        GameUI.instance.profHand.SwipeRightPuzzleModeSetup();
        GameUI.instance.profHand.PlaySwipeIntro();
        // Swipes reopen one second after the throw prompt appears, with (1,0) in the direction
        // limit.
        yield return new WaitForSeconds (1f);
		PuzzleModeController.instance.allowSwipe = true;
		PuzzleModeController.instance.limitSwipeDirection.Add (new Point (1, 0));


		// The throw step counts as finished when the character returns to idle.
		while(!blossom.puzzleStateMachine.activeStateName.Equals("idle")) {
			yield return new WaitForEndOfFrame();
		}

		// Clearing the list removes the direction restriction before the free-swipe steps.
		PuzzleModeController.instance.limitSwipeDirection.Clear ();

		GameUI.instance.HideTutorialBanner ();
        GameUI.instance.profHand.PlayOutro();
        // Second check mark. It is pointed at the character's position and then moved 75 world
        // units up, with the same 3-second destroy delay as the first.
        GameObject checkMarkBlossom2 = Instantiate(Resources.Load("Prefabs/GUI/Tutorial/TutorialCheckMark")) as GameObject;
        checkMarkBlossom2.GetComponent<SelfDestruct>().enabled = false;
        checkMarkBlossom2.GetComponent<ArrowPointer>().PointToPositionWithText(blossom.transform.position, string.Empty, false, true, true);
        checkMarkBlossom2.GetComponent<ArrowPointer>().sprite.SortingOrder = 5;
        checkMarkBlossom2.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "GUI";
        checkMarkBlossom2.GetComponent<ArrowPointer>().animator.Play("checkmark_single");
        checkMarkBlossom2.transform.position += new Vector3(0, 75, 0);
        checkMarkBlossom2.SetActive(true);
        Destroy(checkMarkBlossom2, 3);

        PlayCompleteTaskSound();

        yield return new WaitForEndOfFrame ();

		// Input is taken back before the match-3 explanation. The wait of 1.6 seconds is scaled
		// and still counts down, because the time scale is set to 0 only after it.
		PPGirlController.allowSwipeMovement = false;
		SpawnerManager.instance.finishedLoading = false;
        PuzzleModeController.instance.allowSwipe = false;
        yield return new WaitForSeconds(1.6f);
		GameUI.instance.ShowTutorialBannerWithText ("MATCH_3_MONSTERS_SAME_COLOR",true, new Vector3(0,120,0));
        // With timeScale at 0, scaled WaitForSeconds would not finish, so the banner wait runs as
        // a nested coroutine. Time resumes right after the narrator clip is started.
        Time.timeScale = 0;
        yield return StartCoroutine(WaitForBannerInputAfterDelay());
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_narrator_tutorialblossommatch", GFAudioManager.SFX_GROUP, string.Empty);
        Time.timeScale = 1;
        // inputDirty is cleared only after the banner has been acknowledged and time is running
        // again.
        inputDirty = false;
		GameUI.instance.HideTutorialBanner ();

		yield return new WaitForSeconds (1);
		// Both remaining characters arrive now. After one second they are re-snapped to the grid
		// the same way as the first, and each is re-added only if its mapped cell is free.
		SpawnerManager.instance.StartSingleGirlArrival (CharacterName.Buttercup, false);
		SpawnerManager.instance.StartSingleGirlArrival (CharacterName.Bubbles, false);

		yield return new WaitForSeconds (1);
		bubbles.gameObject.GetComponent<GameGridObject>().RemoveFromGrid();
		buttercup.gameObject.GetComponent<GameGridObject>().RemoveFromGrid();
		Point gridPosbubbles = GameGrid.instance.grid.WorldToGridPosition(bubbles.transform.position);
		Point gridPosbuttercup = GameGrid.instance.grid.WorldToGridPosition(buttercup.transform.position);
		if(GameGrid.instance.GetObjectAtGridPosition(gridPosbubbles) == null) {
			GameGrid.instance.AddToGrid(bubbles.gameObject.GetComponent<GameGridObject>(), gridPosbubbles.y, gridPosbubbles.x, false, false);
		}
		if(GameGrid.instance.GetObjectAtGridPosition(gridPosbuttercup) == null) {
			GameGrid.instance.AddToGrid(buttercup.gameObject.GetComponent<GameGridObject>(), gridPosbuttercup.y, gridPosbuttercup.x, false, false);
		}

        // Swipes are blocked during dialogue and reopened right after it, so the player can act
        // while the pickles spawn.
        PuzzleModeController.instance.allowSwipe = false;
        yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_INTRO_BLOSSOM_3", GameUI.instance, GameUI.instance.gameObject.transform));
		PuzzleModeController.instance.allowSwipe = true;

		// First batch: three pickles in column 0 at rows 3, 4 and 5. Any character standing on a
		// target cell is first sent MOVING with (-1,0) and given 0.1 seconds before the pickle is
		// created there.
		List<GameObject> pickles = new List<GameObject> ();
		for (int i = 0; i < 3; i++) {
			SpawnObject pickle = new SpawnObject ();
			pickle.collectible = CollectibleType.Pickle;
			pickle.spawnType = SpawnType.Collectible;
			pickle.location = new Vector2 (0, 3+i);

            PPGirl ppgirlAtPoint = PPGirlAtGridPoint(new Point((int)pickle.location.x, (int)pickle.location.y));
            if (ppgirlAtPoint != null)
            {
                ppgirlAtPoint.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
                yield return new WaitForSeconds(.1f);
            }

            // Create can return null; those pickles are left out of the list, so the completion
            // wait below ignores them.
            GameObject p = SpawnerManager.Create(pickle, true, true);
			if (p != null) {
				pickles.Add (p);
			}
		}
		// After the spawns swipes close again. Dialogue 4 plays only on stage ID_01_01, and on
		// other stages control returns right after the 0.3-second wait.
		yield return new WaitForSeconds (.3f);
        PuzzleModeController.instance.allowSwipe = false;
        if (SpawnerManager.stageID == Stage.ID_01_01)
        {
            yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_INTRO_BLOSSOM_4", GameUI.instance, GameUI.instance.gameObject.transform));
        }

        // Full control: swipe movement, swipes and dotted lines are all on, and the score meter is
        // shown during the pickle steps.
        PPGirlController.allowSwipeMovement = true;
        SpawnerManager.instance.finishedLoading = true;
        PuzzleModeController.instance.allowSwipe = true;
        PuzzleModeController.instance.allowDottedLines = true;
        PuzzleModeController.instance.ShowDottedLinesOnSelectedPPG();


        GameUI.instance.ShowTutorialBannerWithText ("SWIPE_ANY_PATH_PICKLES");
		GameUI.instance.ShowScoreMeter (true);

		// Polls every frame until each listed pickle reports collected. An empty list counts as
		// all collected, so the loop ends after one frame.
		bool stayInLoop = true;
		while (stayInLoop) {
			bool allCollected = true;
			for (int i = 0; i < pickles.Count; i++) {
				if (pickles [i].GetComponent<Collectible>().collected == false) {
					allCollected = false;
				}
			}
			if(allCollected) {
				stayInLoop = false;
			}

			yield return new WaitForEndOfFrame ();
		}

		// Second batch: three pickles along row 0 at columns 2, 3 and 4, placed the same way with
		// the same 0.1-second clearing wait per cell.
		pickles.Clear ();
		for (int i = 0; i < 3; i++) {
			SpawnObject pickle = new SpawnObject ();
			pickle.collectible = CollectibleType.Pickle;
			pickle.spawnType = SpawnType.Collectible;
            pickle.location = new Vector2(2 + i, 0); ;


            PPGirl ppgirlAtPoint = PPGirlAtGridPoint(new Point((int)pickle.location.x, (int)pickle.location.y));
            if (ppgirlAtPoint != null)
            {
                ppgirlAtPoint.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
                yield return new WaitForSeconds(.1f);
            }

            GameObject p = SpawnerManager.Create (pickle, true, true);
			if (p != null) {
				pickles.Add (p);
			}
		}

		stayInLoop = true;
		while (stayInLoop) {
			bool allCollected = true;
			for (int i = 0; i < pickles.Count; i++) {
				if (pickles [i].GetComponent<Collectible>().collected == false) {
					allCollected = false;
				}
			}
			if(allCollected) {
				stayInLoop = false;
			}

			yield return new WaitForEndOfFrame ();
		}

        // The banner text is swapped in place through Language.Get instead of showing a new
        // banner, so the banner stays up through the next two batches.
        GameUI.instance.tutorialBannerText.text = Language.Get("DASH_DIAGONALLY", "TUTORIALS");

        pickles.Clear();
        // Third batch: four pickles on the cells where x + y = 5, that is (4,1), (3,2), (2,3) and
        // (1,4). All occupying characters are sent moving first, without a wait between them. Then
        // one 0.3-second wait runs, and all four pickles are created together.
        SpawnObject pickle1 = new SpawnObject();
        pickle1.collectible = CollectibleType.Pickle;
        pickle1.spawnType = SpawnType.Collectible;
        pickle1.location = new Vector2(4, 1);
        PPGirl ppgirlAtPoint1 = PPGirlAtGridPoint(new Point((int)pickle1.location.x, (int)pickle1.location.y));
        if (ppgirlAtPoint1 != null)
        {
            ppgirlAtPoint1.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
        }
        SpawnObject pickle2 = new SpawnObject();
        pickle2.collectible = CollectibleType.Pickle;
        pickle2.spawnType = SpawnType.Collectible;
        pickle2.location = new Vector2(3, 2); ;
        PPGirl ppgirlAtPoint2 = PPGirlAtGridPoint(new Point((int)pickle2.location.x, (int)pickle2.location.y));
        if (ppgirlAtPoint2 != null)
        {
            ppgirlAtPoint2.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
        }
        SpawnObject pickle3 = new SpawnObject();
        pickle3.collectible = CollectibleType.Pickle;
        pickle3.spawnType = SpawnType.Collectible;
        pickle3.location = new Vector2(2, 3); ;
        PPGirl ppgirlAtPoint3 = PPGirlAtGridPoint(new Point((int)pickle3.location.x, (int)pickle3.location.y));
        if (ppgirlAtPoint3 != null)
        {
            ppgirlAtPoint3.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
        }
        SpawnObject pickle4 = new SpawnObject();
        pickle4.collectible = CollectibleType.Pickle;
        pickle4.spawnType = SpawnType.Collectible;
        pickle4.location = new Vector2(1, 4); ;
        PPGirl ppgirlAtPoint4 = PPGirlAtGridPoint(new Point((int)pickle4.location.x, (int)pickle4.location.y));
        if (ppgirlAtPoint4 != null)
        {
            ppgirlAtPoint4.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
        }

        yield return new WaitForSeconds(.3f);
        GameObject p1 = SpawnerManager.Create(pickle1, true, true);
        GameObject p2 = SpawnerManager.Create(pickle2, true, true);
        GameObject p3 = SpawnerManager.Create(pickle3, true, true);
        GameObject p4 = SpawnerManager.Create(pickle4, true, true);
        if (p1 != null) { pickles.Add(p1); }
        if (p2 != null) { pickles.Add(p2); }
        if (p3 != null) { pickles.Add(p3); }
        if (p4 != null) { pickles.Add(p4); }

        stayInLoop = true;
        while (stayInLoop) {
			bool allCollected = true;
			for (int i = 0; i < pickles.Count; i++) {
				if (pickles [i].GetComponent<Collectible>().collected == false) {
					allCollected = false;
				}
			}
			if(allCollected) {
				stayInLoop = false;
			}

			yield return new WaitForEndOfFrame ();
		}

        // Fourth batch: four pickles on the cells where x equals y, from (1,1) to (4,4). Occupants
        // are cleared the same way, with only a 0.1-second wait before the spawns.
        pickles.Clear();
        pickle1 = new SpawnObject ();
		pickle1.collectible = CollectibleType.Pickle;
		pickle1.spawnType = SpawnType.Collectible;
		pickle1.location = new Vector2 (1, 1);
        ppgirlAtPoint1 = PPGirlAtGridPoint(new Point((int)pickle1.location.x, (int)pickle1.location.y));
        if (ppgirlAtPoint1 != null)
        {
            ppgirlAtPoint1.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
        }
        pickle2 = new SpawnObject ();
		pickle2.collectible = CollectibleType.Pickle;
		pickle2.spawnType = SpawnType.Collectible;
		pickle2.location = new Vector2 (2, 2);
        ppgirlAtPoint2 = PPGirlAtGridPoint(new Point((int)pickle2.location.x, (int)pickle2.location.y));
        if (ppgirlAtPoint2 != null)
        {
            ppgirlAtPoint2.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
        }
        pickle3 = new SpawnObject ();
		pickle3.collectible = CollectibleType.Pickle;
		pickle3.spawnType = SpawnType.Collectible;
		pickle3.location = new Vector2 (3, 3);
        ppgirlAtPoint3 = PPGirlAtGridPoint(new Point((int)pickle3.location.x, (int)pickle3.location.y));
        if (ppgirlAtPoint3 != null)
        {
            ppgirlAtPoint3.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
        }
        pickle4 = new SpawnObject ();
		pickle4.collectible = CollectibleType.Pickle;
		pickle4.spawnType = SpawnType.Collectible;
		pickle4.location = new Vector2 (4, 4);
        ppgirlAtPoint4 = PPGirlAtGridPoint(new Point((int)pickle4.location.x, (int)pickle4.location.y));
        if (ppgirlAtPoint4 != null)
        {
            ppgirlAtPoint4.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
        }
        yield return new WaitForSeconds (.1f);
		p1 = SpawnerManager.Create (pickle1, true, true);
		p2 = SpawnerManager.Create (pickle2, true, true);
		p3 = SpawnerManager.Create (pickle3, true, true);
		p4 = SpawnerManager.Create (pickle4, true, true);
		if (p1 != null) { pickles.Add (p1); }
		if (p2 != null) { pickles.Add (p2); }
		if (p3 != null) { pickles.Add (p3); }
		if (p4 != null) { pickles.Add (p4); }

		stayInLoop = true;
		while (stayInLoop) {
			bool allCollected = true;
			for (int i = 0; i < pickles.Count; i++) {
				// This check skips null entries. Unity's == treats a destroyed GameObject as null,
				// so a pickle already destroyed counts as collected instead of holding the loop
				// open.
				if (pickles [i] != null && pickles [i].GetComponent<Collectible>().collected == false) {
					allCollected = false;
				}
			}
			if(allCollected) {
				stayInLoop = false;
			}

			yield return new WaitForEndOfFrame ();
		}
		GameUI.instance.HideTutorialBanner ();

		PlayCompleteTaskSound ();

        // After the last pickle, waits until every character in PPGirlsObjs is idle. stayInLoop is
        // reset to false at the start of each pass and set again by any character that is not
        // idle, so one frame with all of them idle ends the loop.
        yield return new WaitForEndOfFrame();

        stayInLoop = true;

        while (stayInLoop)
        {
            stayInLoop = false;
            foreach (PPGirl ppgirl in SpawnerManager.instance.PPGirlsObjs)
            {
                if (!ppgirl.puzzleStateMachine.activeStateName.Equals("idle"))
                {
                    stayInLoop = true;
                }
            }
            yield return new WaitForEndOfFrame();
        }

        // Swipes close while the three enemies are placed again at new cells. Each one clears its
        // target cell the same way before it is created.
        GameUI.instance.ShowTutorialBannerWithText ("MATCH_3_MONSTERS_SAME_COLOR");
        PuzzleModeController.instance.allowSwipe = false;
		// The first enemy moves to (0,0). If a character stands there, she is forced to (1,1); if
		// that cell is occupied, to (0,1); if that is occupied too, to (1,2), and that last cell
		// is not checked. A 0.06-second pause separates each move from the spawn.
		enemy1.location = new Vector2 (0, 0);
        
        Point enemy1Point = new Point(0,0);
        ppgirlAtPoint1 = PPGirlAtGridPoint(enemy1Point);
        if (ppgirlAtPoint1 != null)
        {
		    Point newPoint = enemy1Point + new Point(1, 1);
            if (PPGirlAtGridPoint(newPoint) != null)
            {
                newPoint = enemy1Point + new Point(0, 1);
                if (PPGirlAtGridPoint(newPoint) != null)
                {
                    newPoint = enemy1Point + new Point(1, 2);
                }
            }


            Move_Behavior_Puzzle girlAtPointMoveBehavior = (Move_Behavior_Puzzle)ppgirlAtPoint1.puzzleStateMachine.GetState(PPGirlAIStateNames.MOVING);
            girlAtPointMoveBehavior.forceMove = true;
            girlAtPointMoveBehavior.forceGridPos = newPoint;

            ppgirlAtPoint1.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { Point.zero });

            yield return new WaitForEndOfFrame();

            while (ppgirlAtPoint1.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
            {
                yield return new WaitForEndOfFrame();
            }
            girlAtPointMoveBehavior.forceMove = false;
        }
        yield return new WaitForSeconds(.06f);
        // Each Create here makes a new enemy object and overwrites the earlier variable. The new
        // objects do not get forceIdle.
        enemyObject1 = SpawnerManager.Create(enemy1, true, true);

        // Second enemy at (5,0). An occupant is pushed to (4,1), then (5,1), then (5,2).
        enemy2.location = new Vector2 (5, 0);
        Point enemy2Point = new Point(5, 0);
        ppgirlAtPoint1 = PPGirlAtGridPoint(enemy2Point);
        if (ppgirlAtPoint1 != null)
        {
            Point newPoint = enemy2Point + new Point(-1, 1);
            if (PPGirlAtGridPoint(newPoint) != null)
            {
                newPoint = enemy2Point + new Point(0, 1);
                if (PPGirlAtGridPoint(newPoint) != null)
                {
                    newPoint = enemy2Point + new Point(0, 2);
                }
            }

            Move_Behavior_Puzzle girlAtPointMoveBehavior = (Move_Behavior_Puzzle)ppgirlAtPoint1.puzzleStateMachine.GetState(PPGirlAIStateNames.MOVING);
            girlAtPointMoveBehavior.forceMove = true;
            girlAtPointMoveBehavior.forceGridPos = newPoint;

            ppgirlAtPoint1.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { Point.zero });

            yield return new WaitForEndOfFrame();

            while (ppgirlAtPoint1.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
            {
                yield return new WaitForEndOfFrame();
            }
            girlAtPointMoveBehavior.forceMove = false;
        }
        yield return new WaitForSeconds(.06f);
        enemyObject2 = SpawnerManager.Create (enemy2, true, true);

		// Third enemy at (5,8). An occupant is pushed to (4,7), then (5,7), then (5,6).
		enemy3.location = new Vector2 (5, 8);
        Point enemy3Point = new Point(5, 8);
        ppgirlAtPoint1 = PPGirlAtGridPoint(enemy3Point);
        if (ppgirlAtPoint1 != null)
        {
            Point newPoint = enemy3Point + new Point(-1, -1);
            if (PPGirlAtGridPoint(newPoint) != null)
            {
                newPoint = enemy3Point + new Point(0, -1);
                if (PPGirlAtGridPoint(newPoint) != null)
                {
                    newPoint = enemy3Point + new Point(0, -2);
                }
            }

            Move_Behavior_Puzzle girlAtPointMoveBehavior = (Move_Behavior_Puzzle)ppgirlAtPoint1.puzzleStateMachine.GetState(PPGirlAIStateNames.MOVING);
            girlAtPointMoveBehavior.forceMove = true;
            girlAtPointMoveBehavior.forceGridPos = newPoint;

            ppgirlAtPoint1.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { Point.zero });

            yield return new WaitForEndOfFrame();

            while (ppgirlAtPoint1.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
            {
                yield return new WaitForEndOfFrame();
            }
            girlAtPointMoveBehavior.forceMove = false;
        }
        yield return new WaitForSeconds(.06f);
        enemyObject3 = SpawnerManager.Create (enemy3, true, true);

        // Only the first of the three new enemies is watched. Its state becoming "match" marks the
        // step as done.
        EnemyActor enemy1Actor = enemyObject1.GetComponent<EnemyActor>();

		// A two-second pause lets the spawns settle before swipes reopen.
		yield return new WaitForSeconds (2);

        PuzzleModeController.instance.allowSwipe = true;
        while (!enemy1Actor.puzzleStateMachine.activeStateName.Equals ("match")) {
			yield return new WaitForEndOfFrame ();
		}

		PlayCompleteTaskSound ();
		GameUI.instance.HideTutorialBanner ();

		// After the match, two banners explain the combo meter and are each dismissed by the
		// player. Swipe movement and swipes stay off through both of them.
		yield return new WaitForSeconds (1.5f);
        GameUI.instance.profHand.PointToComboMeterPuzzle();
        GameUI.instance.ShowTutorialBannerWithText("MATCH_3_MONSTERS_INCREASE_COMBO", true, new Vector3(0, 150, 0));
        PPGirlController.allowSwipeMovement = false;
        PuzzleModeController.instance.allowSwipe = false;
        yield return StartCoroutine(WaitForBannerInputAfterDelay());
        GameUI.instance.ShowTutorialBannerWithText("ENOUGH_MATCHES_FISH_BOWL", true, new Vector3(0, 150, 0));
        yield return StartCoroutine(WaitForBannerInputAfterDelay());
        PPGirlController.allowSwipeMovement = false;
        PuzzleModeController.instance.allowSwipe = false;
        GameUI.instance.profHand.PlayOutro();
        GameUI.instance.HideTutorialBanner();

        // Finds which character stands on (0,0) and makes her the active, locked selection. The
        // three checks run in order, so if more than one matched, the last one checked would win.
        // ppgirlFound starts as the first character, so it is never null.
        bool foundGirl = false;
        PPGirl ppgirlFound = blossom;
        Point blossomPoint = blossom.GetComponent<GameGridObject>().gridPosition;
		Point bubblesPoint = bubbles.GetComponent<GameGridObject>().gridPosition;
		Point buttercupPoint = buttercup.GetComponent<GameGridObject>().gridPosition;

        Move_Behavior_Puzzle bubblesMoveBehavior = (Move_Behavior_Puzzle)bubbles.puzzleStateMachine.GetState(PPGirlAIStateNames.MOVING);
        Move_Behavior_Puzzle buttercupMoveBehavior = (Move_Behavior_Puzzle)buttercup.puzzleStateMachine.GetState(PPGirlAIStateNames.MOVING);

        if (blossomPoint.Equals(new Point(0,0))) {
			PPGirlSelector.SetActiveGirl(blossom, true, false);
            PPGirlSelector.SetSelectorLocked(true);
			ppgirlFound = blossom;
            foundGirl = true;
        }
        if (bubblesPoint.Equals(new Point(0, 0)))
        {
            PPGirlSelector.SetActiveGirl(bubbles, true, false);
            PPGirlSelector.SetSelectorLocked(true);
            ppgirlFound = bubbles;
            foundGirl = true;
        }
        if (buttercupPoint.Equals(new Point(0, 0)))
        {
			PPGirlSelector.SetActiveGirl(buttercup, true, false);
            PPGirlSelector.SetSelectorLocked(true);
            ppgirlFound = buttercup;
            foundGirl = true;
        }

        // If nobody is on (0,0), the first character is forced there and then selected and locked.
        // ppgirlFound is set to her whether or not she arrives.
        if (!foundGirl)
        {
            blossomMoveBehavior.forceMove = true;
            blossomMoveBehavior.forceGridPos = new Point(0, 0);
            blossom.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
            yield return new WaitForEndOfFrame();
            while (blossom.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
            {
                yield return new WaitForEndOfFrame();
            }
            if (blossom.GetComponent<GameGridObject>().gridPosition.Equals(new Point(0, 0)))
            {
                foundGirl = true;
            }
            blossomMoveBehavior.forceMove = false;
            PPGirlSelector.SetSelectorLocked(true);
            PPGirlSelector.SetActiveGirl(blossom, true, false);
            ppgirlFound = blossom;
        }
        // Only one of these three branches runs, because ppgirlFound holds a single character. The
        // other two are forced to (0,2) and then (0,4), and the second move starts only after the
        // first has left MOVING.
        if (ppgirlFound == blossom)
        {
            yield return new WaitForEndOfFrame();
            bubblesMoveBehavior.forceMove = true;
            bubblesMoveBehavior.forceGridPos = new Point(0, 2);
            bubbles.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
            yield return new WaitForEndOfFrame();
            while (bubbles.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
            {
                yield return new WaitForEndOfFrame();
            }
            buttercupMoveBehavior.forceMove = true;
            buttercupMoveBehavior.forceGridPos = new Point(0, 4);
            buttercup.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
            yield return new WaitForEndOfFrame();
            while (buttercup.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
            {
                yield return new WaitForEndOfFrame();
            }
            bubblesMoveBehavior.forceMove = false;
            buttercupMoveBehavior.forceMove = false;
        }

        if (ppgirlFound == bubbles)
        {
            yield return new WaitForEndOfFrame();
            blossomMoveBehavior.forceMove = true;
            blossomMoveBehavior.forceGridPos = new Point(0, 2);
            blossom.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
            yield return new WaitForEndOfFrame();
            while (blossom.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
            {
                yield return new WaitForEndOfFrame();
            }
            buttercupMoveBehavior.forceMove = true;
            buttercupMoveBehavior.forceGridPos = new Point(0, 4);
            buttercup.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
            yield return new WaitForEndOfFrame();
            while (buttercup.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
            {
                yield return new WaitForEndOfFrame();
            }
            blossomMoveBehavior.forceMove = false;
            buttercupMoveBehavior.forceMove = false;
        }

        if (ppgirlFound == buttercup)
        {
            yield return new WaitForEndOfFrame();
            bubblesMoveBehavior.forceMove = true;
            bubblesMoveBehavior.forceGridPos = new Point(0, 2);
            bubbles.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
            yield return new WaitForEndOfFrame();
            while (bubbles.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
            {
                yield return new WaitForEndOfFrame();
            }
            blossomMoveBehavior.forceMove = true;
            blossomMoveBehavior.forceGridPos = new Point(0, 4);
            blossom.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
            yield return new WaitForEndOfFrame();
            while (blossom.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
            {
                yield return new WaitForEndOfFrame();
            }
            bubblesMoveBehavior.forceMove = false;
            blossomMoveBehavior.forceMove = false;
        }

        // (1,0) becomes the allowed direction for the next match. Swipes stay closed while the
        // enemies for it are placed.
        PuzzleModeController.instance.limitSwipeDirection.Add (new Point (1, 0));
        PuzzleModeController.instance.allowSwipe = false;
		GameUI.instance.ShowTutorialBannerWithText ("MAKE_ANOTHER_MATCH");

        // Enemy at (1,0). An occupant is pushed to (1,1), then (1,2), then (1,3), using the same
        // clear-then-spawn sequence as before.
        enemy1.location = new Vector2(1, 0);
        ppgirlAtPoint1 = PPGirlAtGridPoint(new Point((int)enemy1.location.x, (int)enemy1.location.y));
        if (ppgirlAtPoint1 != null)
        {
            Point enemyPoint = new Point((int)enemy1.location.x, (int)enemy1.location.y);
            Point newPoint = enemyPoint + new Point(0, 1);
            if (PPGirlAtGridPoint(newPoint) != null)
            {
                newPoint = enemyPoint + new Point(0, 2);
                if (PPGirlAtGridPoint(newPoint) != null)
                {
                    newPoint = enemyPoint + new Point(0, 3);
                }
            }

            Move_Behavior_Puzzle girlAtPointMoveBehavior = (Move_Behavior_Puzzle)ppgirlAtPoint1.puzzleStateMachine.GetState(PPGirlAIStateNames.MOVING);
            girlAtPointMoveBehavior.forceMove = true;
            girlAtPointMoveBehavior.forceGridPos = newPoint;

            ppgirlAtPoint1.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { Point.zero });

            yield return new WaitForEndOfFrame();
            while (ppgirlAtPoint1.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
            {
                yield return new WaitForEndOfFrame();
            }
            girlAtPointMoveBehavior.forceMove = false;
        }
        enemyObject1 = SpawnerManager.Create(enemy1, true, true);

		// Enemies at (3,0) and (4,0) follow the same clearing pattern. They reuse the enemy2 and
		// enemy3 spawn data with new locations.
		enemy2.location = new Vector2 (3, 0);
        ppgirlAtPoint1 = PPGirlAtGridPoint(new Point((int)enemy2.location.x, (int)enemy2.location.y));
        if (ppgirlAtPoint1 != null) {
            Point enemyPoint = new Point((int)enemy1.location.x, (int)enemy1.location.y);
            Point newPoint = enemyPoint + new Point(0, 1);
            if (PPGirlAtGridPoint(newPoint) != null)
            {
                newPoint = enemyPoint + new Point(0, 2);
                if (PPGirlAtGridPoint(newPoint) != null)
                {
                    newPoint = enemyPoint + new Point(0, 3);
                }
            }

            Move_Behavior_Puzzle girlAtPointMoveBehavior = (Move_Behavior_Puzzle)ppgirlAtPoint1.puzzleStateMachine.GetState(PPGirlAIStateNames.MOVING);
            girlAtPointMoveBehavior.forceMove = true;
            girlAtPointMoveBehavior.forceGridPos = newPoint;

            ppgirlAtPoint1.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { Point.zero });

            yield return new WaitForEndOfFrame();
            while (ppgirlAtPoint1.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
            {
                yield return new WaitForEndOfFrame();
            }
            girlAtPointMoveBehavior.forceMove = false;
        }
        enemyObject2 = SpawnerManager.Create (enemy2, true, true);

		enemy3.location = new Vector2 (4, 0);
        ppgirlAtPoint1 = PPGirlAtGridPoint(new Point((int)enemy3.location.x, (int)enemy3.location.y));
        if (ppgirlAtPoint1 != null)
        {
            Point enemyPoint = new Point((int)enemy1.location.x, (int)enemy1.location.y);
            Point newPoint = enemyPoint + new Point(0, 1);
            if (PPGirlAtGridPoint(newPoint) != null)
            {
                newPoint = enemyPoint + new Point(0, 2);
                if (PPGirlAtGridPoint(newPoint) != null)
                {
                    newPoint = enemyPoint + new Point(0, 3);
                }
            }

            Move_Behavior_Puzzle girlAtPointMoveBehavior = (Move_Behavior_Puzzle)ppgirlAtPoint1.puzzleStateMachine.GetState(PPGirlAIStateNames.MOVING);
            girlAtPointMoveBehavior.forceMove = true;
            girlAtPointMoveBehavior.forceGridPos = newPoint;

            ppgirlAtPoint1.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { Point.zero });

            yield return new WaitForEndOfFrame();
            while (ppgirlAtPoint1.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
            {
                yield return new WaitForEndOfFrame();
            }
            girlAtPointMoveBehavior.forceMove = false;
        }
        enemyObject3 = SpawnerManager.Create (enemy3, true, true);

		// A fourth purple enemy at (5,0) finishes the row of targets for this match step.
		SpawnObject enemy4 = new SpawnObject ();
		enemy4.spawnType = SpawnType.Enemy;
		enemy4.location = new Vector2 (5, 0);
		enemy4.type = EnemyType.Purple;
        ppgirlAtPoint1 = PPGirlAtGridPoint(new Point((int)enemy4.location.x, (int)enemy4.location.y));
        if (ppgirlAtPoint1 != null)
        {
            Point enemyPoint = new Point((int)enemy1.location.x, (int)enemy1.location.y);
            Point newPoint = enemyPoint + new Point(0, 1);
            if (PPGirlAtGridPoint(newPoint) != null)
            {
                newPoint = enemyPoint + new Point(0, 2);
                if (PPGirlAtGridPoint(newPoint) != null)
                {
                    newPoint = enemyPoint + new Point(0, 3);
                }
            }

            Move_Behavior_Puzzle girlAtPointMoveBehavior = (Move_Behavior_Puzzle)ppgirlAtPoint1.puzzleStateMachine.GetState(PPGirlAIStateNames.MOVING);
            girlAtPointMoveBehavior.forceMove = true;
            girlAtPointMoveBehavior.forceGridPos = newPoint;

            ppgirlAtPoint1.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { Point.zero });

            yield return new WaitForEndOfFrame();
            while (ppgirlAtPoint1.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
            {
                yield return new WaitForEndOfFrame();
            }
            girlAtPointMoveBehavior.forceMove = false;
        }
        GameObject enemyObject4 = SpawnerManager.Create(enemy4, true, true);

		// Three more purple enemies are placed along row 8 at columns 3, 4 and 5. For each
		// occupied cell the occupant is tried at (x,7), then (x-1,7), then (x,6). For example, for
		// (4,8) the candidates are (4,7), (3,7) and (4,6). enemyActorBottom ends up holding the
		// last one created, at (5,8).
		EnemyActor enemyActorBottom = null;
		for (int i = 0; i < 3; i++) {
			SpawnObject enemy = new SpawnObject ();
			enemy.spawnType = SpawnType.Enemy;
            enemy.location = new Vector2(3 + i, 8);
            enemy.type = EnemyType.Purple;

            PPGirl ppgirlAtPoint = PPGirlAtGridPoint(new Point((int)enemy.location.x, (int)enemy.location.y));
            if (ppgirlAtPoint != null)
            {
                Point enemyPoint = new Point((int)enemy.location.x, (int)enemy.location.y);
                Point newPoint = enemyPoint + new Point(0, -1);
                if (PPGirlAtGridPoint(newPoint) != null)
                {
                    newPoint = enemyPoint + new Point(-1, -1);
                    if (PPGirlAtGridPoint(newPoint) != null)
                    {
                        newPoint = enemyPoint + new Point(0, -2);
                    }
                }

                Move_Behavior_Puzzle girlAtPointMoveBehavior = (Move_Behavior_Puzzle)ppgirlAtPoint.puzzleStateMachine.GetState(PPGirlAIStateNames.MOVING);
                girlAtPointMoveBehavior.forceMove = true;
                girlAtPointMoveBehavior.forceGridPos = newPoint;

                ppgirlAtPoint.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { Point.zero });

                yield return new WaitForEndOfFrame();
                while (ppgirlAtPoint.puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MOVING))
                {
                    yield return new WaitForEndOfFrame();
                }
                girlAtPointMoveBehavior.forceMove = false;
            }
            enemyActorBottom = SpawnerManager.Create (enemy, true, true).GetComponent<EnemyActor>();
		}

		// A second pointer type: the arrow sprite is hidden and the ProfessorHand child is shown
		// playing its swipe intro, scaled to 0.7.
		yield return new WaitForSeconds (2f);
        blossomPointer = Instantiate(Resources.Load("Prefabs/GUI/ArrowPointer")) as GameObject;
        blossomPointer.GetComponent<ArrowPointer>().PointToPositionWithText(Vector3.zero, string.Empty, false, false, false);
        blossomPointer.GetComponent<ArrowPointer>().sprite.gameObject.transform.parent.localEulerAngles = new Vector3(0, 0, 0);
        blossomPointer.GetComponent<ArrowPointer>().sprite.gameObject.SetActive(false);
        blossomPointer.GetComponent<ArrowPointer>().animator.transform.parent.gameObject.SetActive(true);
        blossomPointer.GetComponent<ArrowPointer>().animator.transform.parent.gameObject.GetComponent<ProfessorHand>().PlaySwipeIntro();

        // This pointer stays parented to the selected character, so it follows her until it is
        // destroyed. The local offset and rotation depend on orientation, and PortraitUpsideDown
        // mirrors both.
        blossomPointer.transform.parent = ppgirlFound.gameObject.transform;
        if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait)
        {
            blossomPointer.transform.localEulerAngles = new Vector3(0, 0, 0);
            blossomPointer.transform.localPosition = new Vector3(40, -50, 0);
        }
        else if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown)
        {
            blossomPointer.transform.localEulerAngles = new Vector3(0, 180, 0);
            blossomPointer.transform.localPosition = new Vector3(-40, -50, 0);
        }
        blossomPointer.GetComponent<ArrowPointer>().animator.transform.parent.localPosition = Vector3.zero;
        blossomPointer.GetComponent<ArrowPointer>().animator.transform.parent.localEulerAngles = Vector3.zero;
        blossomPointer.GetComponent<ArrowPointer>().animator.transform.parent.localScale = new Vector3(.7f, .7f, 0);


        PPGirlController.allowSwipeMovement = true;
        PuzzleModeController.instance.allowSwipe = true;
        // Waits on the selected character's animation clip instead of a state. The pointer is
        // removed once her current clip is named "punch1".
        while (!ppgirlFound.animationController.currentClip.name.Equals("punch1")) {
			yield return new WaitForEndOfFrame ();
		}
        if (blossomPointer != null) {
            Destroy(blossomPointer);
        }

        // The step ends when the last row-8 enemy enters "match". Then the selector is unlocked
        // and all input and direction limits are cleared.
        while (!enemyActorBottom.puzzleStateMachine.activeStateName.Equals ("match")) {
			yield return new WaitForEndOfFrame ();
		}

        PPGirlSelector.SetSelectorLocked(false);
        PPGirlController.allowSwipeMovement = false;
		SpawnerManager.instance.finishedLoading = false;
        PuzzleModeController.instance.allowSwipe = false;
        PuzzleModeController.instance.limitSwipeDirection.Clear();

        GameUI.instance.HideTutorialBanner();
		// Two seconds pass before the task sound, then another 0.3 seconds before the next
		// dialogue.
		yield return new WaitForSeconds (2f);

		PlayCompleteTaskSound ();
		yield return new WaitForSeconds (.3f);

        yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_INTRO_BLOSSOM_5", GameUI.instance, GameUI.instance.gameObject.transform));
        GameUI.instance.ShowTutorialBannerWithText ("EVERY_MOVE_COUNTS");

		// Same hand pointer, this time set up on the first character. It is unparented at the end
		// of the setup, so it keeps its world pose and does not follow her.
		blossomPointer = Instantiate(Resources.Load("Prefabs/GUI/ArrowPointer")) as GameObject;
		blossomPointer.GetComponent<ArrowPointer>().PointToPositionWithText(Vector3.zero, string.Empty, false, false, false);
		blossomPointer.GetComponent<ArrowPointer>().sprite.gameObject.transform.parent.localEulerAngles = new Vector3(0, 0, 0);
		blossomPointer.GetComponent<ArrowPointer>().sprite.gameObject.SetActive(false);
		blossomPointer.GetComponent<ArrowPointer>().animator.transform.parent.gameObject.SetActive(true);
		blossomPointer.GetComponent<ArrowPointer>().animator.transform.parent.gameObject.GetComponent<ProfessorHand>().PlaySwipeIntro();

		blossomPointer.transform.parent = blossom.gameObject.transform;
		if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait)
		{
			blossomPointer.transform.localEulerAngles = new Vector3(0, 0, 0);
			blossomPointer.transform.localPosition = new Vector3(40, -50, 0);
		}
		else if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown)
		{
			blossomPointer.transform.localEulerAngles = new Vector3(0, 180, 0);
			blossomPointer.transform.localPosition = new Vector3(-40, -50, 0);
		}
		blossomPointer.GetComponent<ArrowPointer>().animator.transform.parent.localPosition = Vector3.zero;
		blossomPointer.GetComponent<ArrowPointer>().animator.transform.parent.localEulerAngles = Vector3.zero;
		blossomPointer.GetComponent<ArrowPointer>().animator.transform.parent.localScale = new Vector3(.7f, .7f, 0);
		blossomPointer.transform.parent = null;
        // Turn lessons: each wait captures turnNumber and polls until it changes, so each one
        // lasts exactly one player turn. allowSpawning is turned on here with the other input
        // flags.
        int orignalTurnNumber = SpawnerManager.instance.turnNumber;
        PPGirlController.allowSwipeMovement = true;
        SpawnerManager.instance.finishedLoading = true;
        SpawnerManager.instance.allowSpawning = true;
		PuzzleModeController.instance.allowSwipe = true;
		while (orignalTurnNumber == SpawnerManager.instance.turnNumber) {
			yield return new WaitForEndOfFrame ();
		}
		Destroy (blossomPointer);
		// After the first turn, swipes are blocked until the banner is dismissed, then reopened
		// for a second turn.
		GameUI.instance.ShowTutorialBannerWithText ("MONSTERS_ACTION_AFTER_MOVE",true, new Vector3(0,150,0));

        PuzzleModeController.instance.allowSwipe = false;
        yield return StartCoroutine(WaitForBannerInputAfterDelay());
		GameUI.instance.HideTutorialBanner ();
		PuzzleModeController.instance.allowSwipe = true;
		orignalTurnNumber = SpawnerManager.instance.turnNumber;
		while (orignalTurnNumber == SpawnerManager.instance.turnNumber) {
			yield return new WaitForEndOfFrame ();
		}

        // Enemy puzzle updates are turned back on here. From this point enemies act, and the
        // cinema bars frame the explanation of their attacks.
        EnemyAIManager.instance.allowPuzzleModeUpdate = true;
		GameUI.instance.ShowCinemaBars (1);
		yield return new WaitForSeconds(1);
		GameUI.instance.ShowTutorialBannerWithText ("MONSTERS_ATTACK_THROWORBUMP",true, new Vector3(0,150,0));
		PuzzleModeController.instance.allowSwipe = false;
		yield return StartCoroutine(WaitForBannerInputAfterDelay());
		PuzzleModeController.instance.allowSwipe = true;
		GameUI.instance.ShowTutorialBannerWithText ("MAKE_MORE_MATCHES");
		GameUI.instance.HideCinemaBars (0.5f);
        // Dotted lines come back for the free-play turn. The progress bar appears only after that
        // turn has passed.
        PuzzleModeController.instance.ShowDottedLinesOnSelectedPPG();
		orignalTurnNumber = SpawnerManager.instance.turnNumber;
		while (orignalTurnNumber == SpawnerManager.instance.turnNumber) {
			yield return new WaitForEndOfFrame ();
		}

		ProgressBar.instance.ShowProgressBar ();

		// The lesson holds until the stage-clear sequence has played. Then the selector is locked
		// and hidden.
		while (!SpawnerManager.instance.playedStageClear) {
			yield return new WaitForEndOfFrame ();
		}

        GameUI.instance.HideTutorialBanner ();
        PPGirlSelector.SetSelectorLocked(true);
        PPGirlSelector.SetSelectorVisible(false);

        // Only on stage ID_01_01: after a one-second wait, the three characters are forced to
        // (1,4), (2,4) and (3,4). All three moves start in the same frame and are not awaited
        // before the coroutine returns.
        if (SpawnerManager.stageID == Stage.ID_01_01)
        {
            yield return new WaitForSeconds(1);

            blossomMoveBehavior.forceMove = true;
            blossomMoveBehavior.forceGridPos = new Point(1, 4);
            blossom.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });

            bubblesMoveBehavior.forceMove = true;
            bubblesMoveBehavior.forceGridPos = new Point(2, 4);
            bubbles.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });

            buttercupMoveBehavior.forceMove = true;
            buttercupMoveBehavior.forceGridPos = new Point(3, 4);
            buttercup.puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[] { new Point(-1, 0) });
        }
    }
}
