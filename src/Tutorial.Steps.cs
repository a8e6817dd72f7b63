/*
 * Part of the Tutorial MonoBehaviour that scripts tutorial and story moments: a cinematic
 * introduction of a giant enemy that ends in a guided group dash, two stage-2 coroutines that make
 * the player rotate the device to try the other game mode, and a per-stage setup switch. The
 * coroutines work through shared singletons (SpawnerManager, GameUI, GameCamera,
 * ScreenOrientationManager, PuzzleModeController) and static PPGirlController flags, switching
 * input and spawning off and later back on. StageHasStartingTutorialOrDialogue is the entry point:
 * it sets a Step, starts coroutines by their string names and subscribes HandleEndedConversation,
 * which moves to the next step or resumes spawning when a named conversation ends.
 */
using UnityEngine;
using System.Collections;

public partial class Tutorial : MonoBehaviour {
	/// <summary>
	/// Steps the tutorial can be set to through SetTutorial and compared against currentStep; None
	/// means no tutorial step is active.
	/// </summary>
	public enum Step {
		None,
	
		part_1_1,
		part_1_1b,
		part_1_2,
	
		part_1_3a,
		part_1_3a_2,
		part_1_3b,
		part_1_4a,
		part_1_4b,
		part_1_5a,
		part_1_5b,
		part_1_6a,
		part_1_7a,
		part_1_8a,
		part_1_9a,
		part_1_10a,
		part_1_11a,
		part_1_12a,
		part_1_13a,
		part_1_14a,
		part_1_15a,
		
		part_3_1,
		part_3_2,
		
		part_4_1,
		
		BigEnemy
	}
	
	/// <summary>
	/// Plays the giant enemy introduction once per save. It freezes AI, spawning and input, holds
	/// the camera on the giant, waits for it to attack, then pauses time and waits for a double tap
	/// before releasing control with 3 seconds of protection.
	/// </summary>
	private IEnumerator StartBigEnemy() {
		
		// The save flag means the introduction has already been seen, so the step is cleared and
		// nothing else runs.
		if(SaveUtility.GetInt("GAME_TUTORIAL_BIG_ENEMY_COMPLETE")==1) {
			currentStep = Step.None;
			yield break;
		}
		
		// any time the big enemy shows up, we assume they've seen him if he comes off hidden
		SaveUtility.SetInt("GAME_TUTORIAL_BIG_ENEMY_COMPLETE",1);
		
		// The flag is already saved at this point, so a missing giant still counts as seen and the
		// introduction will not be tried again.
		if(giantEnemyActor==null) {
			yield break;
		}
		
		// Two end-of-frame waits let two frames pass before the cinematic takes over.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		// Each flag switched off in this block (enemy action updates, orientation lock, spawning,
		// swipe movement) is switched back near the end of this method.
		EnemyAIManager.instance.allowActionModeUpdate = false;

		SpawnerManager.instance.ExitEnemies(SpawnerManager.instance.enemies);

		// lock orientation
		ScreenOrientationManager.instance.lockOrientation = true;

		SpawnerManager.instance.finishedLoading = false;
		SpawnerManager.instance.allowSpawning = false;

		PPGirlController.allowSwipeMovement = false;
		PPGirl blossom = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom);
		PPGirl bubbles = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles);
		PPGirl buttercup = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup);
		
		GameUI.instance.ShowCinemaBars(1f);
		// Stored so the zoom can be put back once the cinematic ends.
		float previousZoom = GameCamera.instance.targetZoomFactor;
		GameCamera.instance.targetZoomFactor = 1.4f;
		GameCamera.instance.ignoreSeparationZoom = true;
		// The giant cannot be beaten until its attack has started and 0.6 seconds have passed.
		giantEnemyActor.health.MakeUnbeatable(true);
		GameCamera.instance.ForceFollow(giantEnemyActor.transform,3f);
		
		Debug.Log(giantEnemyActor.GetType().ToString());
		
		// The camera stays on the giant for 6 seconds before the three girls are sent to charge
		// it.
		yield return new WaitForSeconds(6f);
		
		blossom.stateMachine.SwitchToBehavior(AIBehaviorType.Charge,true,giantEnemyActor.transform);
		bubbles.stateMachine.SwitchToBehavior(AIBehaviorType.Charge,true,giantEnemyActor.transform);
		buttercup.stateMachine.SwitchToBehavior(AIBehaviorType.Charge,true,giantEnemyActor.transform);
		
		// Polls once per frame until the giant is attacking or has been destroyed.
		bool stayInLoop = true;
		
		float startTime = Time.time;
		while(stayInLoop) {
			
			// if we died before giant attacked, it should be ok
			if(giantEnemyActor!=null) {
				if(giantEnemyActor.stateMachine.CurrentBehaviorType==AIBehaviorType.Attack || giantEnemyActor.stateMachine.CurrentBehaviorType==AIBehaviorType.ProjectileAttack) {
					stayInLoop = false;
				}
				
				// flip to melee, make em attack
				if(Time.time-startTime>2f && stayInLoop) {
					// After 2 seconds the giant is forced to attack a random girl, and this
					// repeats each frame until the attack shows as its behavior. The exact type
					// compare means only these two giant classes are forced; any other type is
					// left to start attacking on its own.
					if(giantEnemyActor.GetType() == typeof(EnemyMeleeGiantActor)) {
						Transform targetPPG = EnemyAIManager.instance.GetRandomPPG();
						giantEnemyActor.stateMachine.SwitchToBehavior(AIBehaviorType.Attack,true,targetPPG);
					}
					if(giantEnemyActor.GetType() == typeof(EnemyProjectileGiantActor)) {
						Transform targetPPG = EnemyAIManager.instance.GetRandomPPG();
						giantEnemyActor.stateMachine.SwitchToBehavior(AIBehaviorType.ProjectileAttack,true,targetPPG);
					}
				}
			} else  {
				stayInLoop = false;
			}
			
			yield return new WaitForEndOfFrame();
		}
		
		yield return new WaitForSeconds(.6f);
		
		giantEnemyActor.health.MakeUnbeatable(false);
		
		// when boss is attacking, tell PLAYER TO DODGE GROUP DASH
		
		GameCamera.instance.targetZoomFactor = previousZoom;
		GameCamera.instance.ignoreSeparationZoom = false;
		GameCamera.instance.FinishForceFollow();
		GameUI.instance.HideCinemaBars(.5f);
		
		yield return new WaitForSeconds(.5f);

		// Gameplay freezes while the group dash prompt is shown. It starts again only after the
		// double tap wait below returns.
		Time.timeScale = 0;
		GameUI.instance.ShowTutorialBannerWithText("MONSTER_ATTACK_DODGE_GROUPDASH");

		// tell them to tap
		Point tapPoint = new Point(2, 4);
		Point giantEnemyPoint = GameGrid.instance.grid.WorldToGridPosition(giantEnemyActor.transform.position);
		tapPoint = giantEnemyPoint + tapPoint;
		if(giantEnemyPoint.x >= 4) {
			tapPoint.x = giantEnemyPoint.x-2;
		}
		if(giantEnemyPoint.x <= 2) {
			tapPoint.x = giantEnemyPoint.x+2;
		}
		// Example with gridY 10 and the giant at (5,8): the start is (7,12), x becomes 3, 8 >= 7
		// sets y to 4, 8 <= 7 fails, so the tap is at (3,4).
		if(giantEnemyPoint.y >= SpawnerManager.instance.spawner.gridY - 3) {
			tapPoint.y = giantEnemyPoint.y-4;
		}
		if(giantEnemyPoint.y <= SpawnerManager.instance.spawner.gridY - 3) {
			tapPoint.y = giantEnemyPoint.y+4;
		}
		
		// Sets the pointer to show its circle and the hand animation, with the arrow sprite
		// hidden, at the tap cell with the localized double-tap text.
		GameObject tapToMovePrefab = Instantiate(Resources.Load("Prefabs/GUI/ArrowPointer")) as GameObject;
		tapToMovePrefab.GetComponent<ArrowPointer>().PointToPositionWithText(GameGrid.instance.grid.GridToWorldPosition(tapPoint), Language.Get("DOUBLE_TAP_HERE", "TUTORIALS"));
		tapToMovePrefab.GetComponent<ArrowPointer>().circleSprite.gameObject.SetActive(true);
		tapToMovePrefab.GetComponent<ArrowPointer>().sprite.gameObject.SetActive(false);
		tapToMovePrefab.GetComponent<ArrowPointer>().animator.transform.parent.gameObject.SetActive(true);
		
		tapToMovePrefab.GetComponent<ArrowPointer>().animator.Play("gui_professorhand_point_intro");
		
		// The tap cell is changed from grid to world to screen coordinates, so the double tap is
		// expected at the same place the pointer shows.
		yield return StartCoroutine(WaitForBannerDoubleTapInputAfterDelay(GameCamera.instance.cameraUnity.WorldToScreenPoint(GameGrid.instance.grid.GridToWorldPosition(tapPoint))));
		
		Destroy(tapToMovePrefab);
		Time.timeScale = 1f;
		GameUI.instance.HideTutorialBanner();
		
		// Each girl moves to the tap cell plus her own group dash offset, so they spread around
		// the point and do not stack on it.
		Vector3 movePosition = GameGrid.instance.grid.GridToWorldPosition(tapPoint);

		// make sure we're all invincible and ignore the auto attack for 3 seconds
		
		blossom.ignoreAutoAttack = true;
		bubbles.ignoreAutoAttack = true;
		buttercup.ignoreAutoAttack = true;
		
		blossom.stateMachine.SwitchToBehavior(AIBehaviorType.Move,true,movePosition + blossom.ppGirlController.GetUnselectedGirlGroupDashOffsetPos(),string.Empty);
		bubbles.stateMachine.SwitchToBehavior(AIBehaviorType.Move,true,movePosition + bubbles.ppGirlController.GetUnselectedGirlGroupDashOffsetPos(),string.Empty);
		buttercup.stateMachine.SwitchToBehavior(AIBehaviorType.Move,true,movePosition + buttercup.ppGirlController.GetUnselectedGirlGroupDashOffsetPos(),string.Empty);
		
		blossom.health.isInvincible = true;
		bubbles.health.isInvincible = true;
		buttercup.health.isInvincible = true;
		
		// unlock orientation
		ScreenOrientationManager.instance.lockOrientation = false;
		// finishedLoading and allowSpawning are set true here whatever they were before the
		// introduction.
		SpawnerManager.instance.finishedLoading = true;
		SpawnerManager.instance.allowSpawning = true;
		PPGirlController.allowSwipeMovement = true;
		EnemyAIManager.instance.allowActionModeUpdate = true;
		
		// After this wait the girls can take damage and auto attack again. The giant has been
		// beatable since the attack loop ended.
		yield return new WaitForSeconds(3f);
		blossom.health.isInvincible = false;
		bubbles.health.isInvincible = false;
		buttercup.health.isInvincible = false;
		
		blossom.ignoreAutoAttack = false;
		bubbles.ignoreAutoAttack = false;
		buttercup.ignoreAutoAttack = false;
		
		// after 3 seconds make everyone + the dude vulnerable
	}
	
	/// <summary>
	/// Run for stage 1-2 when the saved first mode was Puzzle. It waits for portrait, plays a trial
	/// round with a temporary spawner until the stage clear plays, puts spawner and turn state
	/// back, and hands off to TutorialHelper.ChooseActionMode.
	/// </summary>
	private IEnumerator StartStage2FlipToAction() {

		PPGirlSelector.SetSelectorVisible(true);
		GameUI.instance.ShowScoreMeter(true);

		// if its in landscape, tell them to flip to portrait
		if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight) {

			ScreenOrientationManager.instance.lockOrientation = false;

			GameUI.instance.ShowRotateDevice(true,false);
			GameUI.instance.ShowTutorialBannerWithText("FLIP_DEVICE_MODE_CHANGE");
		}

		bool stayInLoop = true;
		while(stayInLoop) {
			// The loop ends only on Portrait or PortraitUpsideDown. After that, orientation is
			// locked until the trial is over.
			if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown) {
				GameUI.instance.ShowRotateDevice(false,false);
				GameUI.instance.HideTutorialBanner();

				stayInLoop = false;
			}
			yield return new WaitForEndOfFrame();
		}
		
		// then lock it
		

		ScreenOrientationManager.instance.lockOrientation = true;
		

		// Double tap is allowed only during this trial and is switched off again after the stage
		// clear.
		SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).ppGirlController.allowDoubleTap = true;
		SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles).ppGirlController.allowDoubleTap = true;
		SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup).ppGirlController.allowDoubleTap = true;

		// temp change spawner
		Spawner originalSpawner = SpawnerManager.instance.spawner;
		// The spawner is swapped for the trial wave. The original is kept in originalSpawner and
		// put back after the stage clear.
		SpawnerManager.instance.spawner = (Spawner)Resources.Load("Spawns/Stage_1-2-Initial");

		PuzzleModeController.instance.allowSwipe = true;
		
		PuzzleModeController.instance.allowDottedLines = true;
		PuzzleModeController.instance.ShowDottedLinesOnSelectedPPG();
		
		SpawnerManager.instance.finishedLoading = true;
		SpawnerManager.instance.allowSpawning = true;
		
		PPGirlController.allowSwipeMovement = true;
		
		PPGirlSelector.SetSelectorVisible(true);
		PPGirlSelector.SetSelectorLocked(false);

		ProgressBar.instance.ShowProgressBar();
		
		// Turns on each girl's selection circle renderer, which the selector uses in this mode.
		foreach(PPGirl ppgirl in SpawnerManager.instance.PPGirlsObjs) {
			ppgirl.gameObject.GetComponent<PPGirlSelector>().selectionCircle.GetComponent<Renderer>().enabled = true;
		}

		// Polls each frame until SpawnerManager reports the stage clear, which marks the end of
		// the trial.
		while(!SpawnerManager.instance.playedStageClear) {
			yield return new WaitForEndOfFrame();
		}
		// Enemies are sent off the field here and again below, after the girls are revived.
		SpawnerManager.instance.ExitEnemies(SpawnerManager.instance.enemies);
		
		PPGirl blossom = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom);
		PPGirl bubbles = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles);
		PPGirl buttercup = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup);
		
		// Auto attack stays off after the trial. Nothing in this file turns it back on.
		blossom.ignoreAutoAttack = true;
		bubbles.ignoreAutoAttack = true;
		buttercup.ignoreAutoAttack = true;
		
		ProgressBar.instance.HideProgressBar();
		
		foreach(PPGirl ppgirl in SpawnerManager.instance.PPGirlsObjs) {
			// Passing 0 to RemoveStatusEffect removes the effects at once, so no boost carries
			// into the real stage.
			ppgirl.RemoveStatusEffect(StatusEffectType.SuperSpeed,0f);
			ppgirl.RemoveStatusEffect(StatusEffectType.SuperComboAttack,0f);
		}
		
		SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).ppGirlController.allowDoubleTap = false;
		SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles).ppGirlController.allowDoubleTap = false;
		SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup).ppGirlController.allowDoubleTap = false;

		// take away all combo power
		ComboMeter.instance.ResetComboAndHideNow();
		
		// respawn them
		SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).Revive(3f);
		SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles).Revive(3f);
		SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup).Revive(3f);

		// DO NOT let the trigger dialogue complete, set finishedLoading to TRUE
		SpawnerManager.instance.ExitEnemies(SpawnerManager.instance.enemies);
		SpawnerManager.instance.allowSpawning = false;
		// The original spawner goes back, and the turn counters and played flags are reset. The
		// stage then starts fresh, and playedStageClear is false again for the real clear.
		SpawnerManager.instance.spawner = originalSpawner;
		
		SpawnerManager.instance.finishedLoading = true;
		SpawnerManager.instance.turnNumber = 0;
		SpawnerManager.instance.lastTurnNumber = -1;
		SpawnerManager.instance.playedStageClear = false;
		SpawnerManager.instance.playedAlmostThere = false;
		SpawnerManager.instance.playedLastTurn = false;
		SpawnerManager.instance.playedLastTurnPuzzle = false;
		SpawnerManager.instance.playedLastEnemiesAction = false;
		
		PPGirlSelector.SetSelectorVisible(false);
		PPGirlSelector.SetSelectorLocked(true);
		
		PuzzleModeController.instance.allowSwipe = false;
		PPGirlController.allowChargeAttack = false;
		PPGirlController.allowSwipeMovement = false;
		
		EnemyAIManager.instance.allowPuzzleModeUpdate = true;
		
		GameGrid.instance.RemoveAllTilesAsDangerous(true);
		
		// A fresh GameObject holds the TutorialHelper, set up with a 0.1 delay, that makes the
		// mode choice.
		GameObject tutorialHelperTemp = new GameObject("TutorialHelperTemp");
		tutorialHelperTemp.AddComponent<TutorialHelper>();
		tutorialHelperTemp.GetComponent<TutorialHelper>().SetDelay(.1f);
		
		
		ScreenOrientationManager.instance.lockOrientation = false;
		
		// If the device already reports landscape, action mode is chosen at once without the
		// dialogue, and playedStage2Intro is not set.
		if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight) {
			tutorialHelperTemp.GetComponent<TutorialHelper>().ChooseActionMode();
			yield break;
		}
		
		playedStage2Intro = true;
		yield return new WaitForSeconds(1f);
		
		// Waits for the whole conversation to finish before action mode is chosen.
		yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_STAGE2_ACTION_1",GameUI.instance,GameUI.instance.gameObject.transform));
		
		tutorialHelperTemp.GetComponent<TutorialHelper>().ChooseActionMode();
	}

	/// <summary>
	/// Mirror of StartStage2FlipToAction for when the first mode was not Puzzle. It asks for
	/// landscape, turns off dotted lines and allows charge attacks, then runs the same trial, reset
	/// and hand-off to ChoosePuzzleMode.
	/// </summary>
	private IEnumerator StartStage2FlipToPuzzle() {
		
		PPGirlSelector.SetSelectorVisible(true);
		GameUI.instance.ShowScoreMeter(true);

		PuzzleModeController.instance.allowDottedLines = false;
		PuzzleModeController.instance.HideDottedLines();
		
		PPGirlController.allowChargeAttack = true;
		
		// if its in portrait, tell them to flip to landscape
		if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown) {

			ScreenOrientationManager.instance.lockOrientation = false;

			GameUI.instance.ShowRotateDevice(true,true);
			GameUI.instance.ShowTutorialBannerWithText("FLIP_DEVICE_MODE_CHANGE");
		}

		bool stayInLoop = true;
		while(stayInLoop) {
			if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight) {
				GameUI.instance.ShowRotateDevice(false,false);
				GameUI.instance.HideTutorialBanner();

				stayInLoop = false;
			}
			yield return new WaitForEndOfFrame();
		}
		
		ScreenOrientationManager.instance.lockOrientation = true;
		
		// temp change spawner
		Spawner originalSpawner = SpawnerManager.instance.spawner;
		SpawnerManager.instance.spawner = (Spawner)Resources.Load("Spawns/Stage_1-2-Initial");
		
		PuzzleModeController.instance.allowSwipe = true;
		
		SpawnerManager.instance.finishedLoading = true;
		SpawnerManager.instance.allowSpawning = true;
		
		PPGirlController.allowSwipeMovement = true;
		
		PPGirlSelector.SetSelectorVisible(true);
		PPGirlSelector.SetSelectorLocked(false);
		
		// The progress bar is set to Action mode before it is shown for the trial.
		ProgressBar.instance.UpdateProgressBarForGameMode(GameMode.Action);
		ProgressBar.instance.ShowProgressBar();
		
		// The combo attack effect is removed before the trial as well as after it.
		foreach(PPGirl ppgirl in SpawnerManager.instance.PPGirlsObjs) {
			ppgirl.RemoveStatusEffect(StatusEffectType.SuperComboAttack,0f);
		}
		
		while(!SpawnerManager.instance.playedStageClear) {
			yield return new WaitForEndOfFrame();
		}

		ProgressBar.instance.HideProgressBar();
		
		foreach(PPGirl ppgirl in SpawnerManager.instance.PPGirlsObjs) {
			ppgirl.RemoveStatusEffect(StatusEffectType.SuperSpeed,0f);
			ppgirl.RemoveStatusEffect(StatusEffectType.SuperComboAttack,0f);
		}
		
		// take away all combo power
		ComboMeter.instance.ResetComboAndHideNow();
		
		// respawn them
		SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).Revive(3f);
		SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles).Revive(3f);
		SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup).Revive(3f);

		// DO NOT let the trigger dialogue complete, set finishedLoading to TRUE
		SpawnerManager.instance.enemies.Clear();
		SpawnerManager.instance.allowSpawning = false;
		SpawnerManager.instance.spawner = originalSpawner;
		
		SpawnerManager.instance.finishedLoading = true;
		SpawnerManager.instance.turnNumber = 0;
		SpawnerManager.instance.lastTurnNumber = -1;
		SpawnerManager.instance.playedStageClear = false;
		SpawnerManager.instance.playedAlmostThere = false;
		SpawnerManager.instance.playedLastTurn = false;
		SpawnerManager.instance.playedLastTurnPuzzle = false;
		SpawnerManager.instance.playedLastEnemiesAction = false;
		
		PPGirlController.allowSwipeMovement = false;
		
		PuzzleModeController.instance.allowSwipe = false;
		
		EnemyAIManager.instance.allowPuzzleModeUpdate = true;
		
		GameGrid.instance.RemoveAllTilesAsDangerous(true);
		
		GameObject tutorialHelperTemp = new GameObject("TutorialHelperTemp");
		tutorialHelperTemp.AddComponent<TutorialHelper>();
		tutorialHelperTemp.GetComponent<TutorialHelper>().SetDelay(.1f);
		
		
		ScreenOrientationManager.instance.lockOrientation = false;

		// If the device already reports portrait, puzzle mode is chosen at once without the
		// dialogue, and playedStage2Intro is not set.
		if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown) {
			tutorialHelperTemp.GetComponent<TutorialHelper>().ChoosePuzzleMode();
			yield break;
		}
		
		playedStage2Intro = true;
		
		yield return new WaitForSeconds(1f);

		yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_STAGE2_PUZZLE_1",GameUI.instance,GameUI.instance.gameObject.transform));
		
		tutorialHelperTemp.GetComponent<TutorialHelper>().ChoosePuzzleMode();
	}
	
	/// <summary>
	/// Lazy accessor: creates a GameObject named "Tutorial" with this component on first use.
	/// Unity's null check also makes a new one once the old object has been destroyed.
	/// </summary>
	public static Tutorial instance {
		get {
			if(_instance == null) {
				_instance = new GameObject("Tutorial").AddComponent<Tutorial>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Preloads the dialogue system so we don't get a stutter when it plays the first time
	/// </summary>
	public IEnumerator PreloadDialogueSystem() {
		
		// The flag is set before the async load starts, so calls made while it is still loading
		// also exit at once.
		if(alreadyPreloadedDialogue) {
			yield break;
		}
		alreadyPreloadedDialogue = true;
		
		ResourceRequest prefabRequest = Resources.LoadAsync("Prefabs/DialogueSystem");
		yield return prefabRequest;
		
		// The prefab is created inactive and destroyed right away, only so its assets are loaded
		// ahead of the first real dialogue.
		GameObject prefabObject = Instantiate(prefabRequest.asset as GameObject);
		prefabObject.SetActive(false);
		Destroy(prefabObject);
		
	}
	
	/// <summary>
	/// Returns true when the stage opens with a tutorial or dialogue. With simpleCheck false it
	/// also sets up that opening. Stages not listed return false. Coroutines started by string name
	/// here must match method names in this class.
	/// </summary>
	public static bool StageHasStartingTutorialOrDialogue(Stage stageID, bool simpleCheck = false) {
		switch(stageID) {
			case Stage.ID_01_01:
				// With simpleCheck true this case only preloads the dialogue system.
				if(!simpleCheck) {
					Tutorial.instance.SetTutorial(Step.part_1_1);
					GameUI.instance.ShowAllInGameButComboMeter(false);
					GameUI.instance.ShowPauseButton(true);
						
					PPGirlController.allowChargeAttack = false;
					PPGirlController.allowSwipeMovement = false;
					PuzzleModeController.instance.allowSwipe = false;
					
					PPGirlSelector.SetSelectorVisible(false);
					PPGirlSelector.SetSelectorLocked(true);
					
					PuzzleModeController.instance.allowDottedLines = false;
					PuzzleModeController.instance.HideDottedLines();
					
					SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).ppGirlController.allowDoubleTap = false;
					SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles).ppGirlController.allowDoubleTap = false;
					SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup).ppGirlController.allowDoubleTap = false;
				}
				
				Tutorial.instance.StartCoroutine("PreloadDialogueSystem");
				return true;
					
			case Stage.ID_01_02:
				if(!simpleCheck) {
					Tutorial.instance.SetTutorial(Step.part_1_1b);
					
					PPGirlSelector.SetSelectorVisible(false);
					PPGirlSelector.SetSelectorLocked(true);
					
					PuzzleModeController.instance.allowSwipe = false;
					PPGirlController.allowChargeAttack = false;
					PPGirlController.allowSwipeMovement = false;
						
					GameUI.instance.ShowAllInGameButComboMeter(false);
					
					// Only a saved value of exactly "Puzzle" leads to the action trial. Any other
					// value starts the puzzle trial.
					if(SaveUtility.GetString("GAME_FIRST_MODE_CHOSEN").Equals("Puzzle")) {
						Tutorial.instance.StartCoroutine("StartStage2FlipToAction");
					} else {
						Tutorial.instance.StartCoroutine("StartStage2FlipToPuzzle");
					}
					
					GameUI.instance.ShowPauseButton(true);
				}
				
				Tutorial.instance.StartCoroutine("PreloadDialogueSystem");
				return true;
				
			case Stage.ID_01_03:
				if(!simpleCheck) {
					Tutorial.instance.SetTutorial(Step.part_3_1);
					GameUI.instance.ShowAllInGameButComboMeter(true);
				}
				Tutorial.instance.StartCoroutine("PreloadDialogueSystem");
				return true;
				
			case Stage.ID_01_04:
				// Once stage 4's tutorial is complete this returns false, even for a simple check,
				// and the dialogue system is not preloaded.
				if(SaveUtility.GetInt("GAME_TUTORIAL_4_COMPLETE")==1) {
					return false;
				}
			
				if(!simpleCheck) {
					// Force boss victory... all girls get new stickers if they didn't have one
					// Blossom Laser
					if(Player.instance.GetSpiceAbilityForPPGirl(CharacterName.Blossom) != SpecialAbilityType.LaserEyes) {
						if(Player.instance.HasCollectedSticker(DataManager.instance.stickerDatabase.GetStickerAbility(SpecialAbilityType.LaserEyes)) == false) {
							Player.instance.CollectSticker(DataManager.instance.stickerDatabase.GetStickerAbility(SpecialAbilityType.LaserEyes));
							
							PickleMeter.RemoveUnOpenedPresent();
							
							if(PickleMeter.GetPickleLevel()==0) {
								PickleMeter.SetPickleLevel(1);
							}
							
						}
						SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).spiceAbility = SpecialAbilityType.LaserEyes;
						SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).sugarAbility = SpecialAbilityType.None;
						
						SpecialAbilityEquip.EquipCharacter(CharacterName.Blossom, SpecialAbilityType.None, SpecialAbilityType.LaserEyes);
					}
					
					// Buttercup Thunderclap
					if(Player.instance.GetSugarAbilityForPPGirl(CharacterName.Buttercup) != SpecialAbilityType.Thunderclap) {
						if(Player.instance.HasCollectedSticker(DataManager.instance.stickerDatabase.GetStickerAbility(SpecialAbilityType.Thunderclap)) == false) {
							Player.instance.CollectSticker(DataManager.instance.stickerDatabase.GetStickerAbility(SpecialAbilityType.Thunderclap));
							
							PickleMeter.RemoveUnOpenedPresent();
							
							if(PickleMeter.GetPickleLevel()<=1) {
								PickleMeter.SetPickleLevel(2);
							}
							
						}
						
						SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup).spiceAbility = SpecialAbilityType.None;
						SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup).sugarAbility = SpecialAbilityType.Thunderclap;
						
						SpecialAbilityEquip.EquipCharacter(CharacterName.Buttercup, SpecialAbilityType.Thunderclap, SpecialAbilityType.None);
					}
					
					// The completion flag and player data are saved before the step is set, so any
					// later call for this stage returns false.
					SaveUtility.SetInt("GAME_TUTORIAL_4_COMPLETE",1);
					Player.Save();
					
					Tutorial.instance.SetTutorial(Step.part_4_1);
					GameUI.instance.ShowAllInGameButComboMeter(true);
				}
			
				return true;
				
			case Stage.ID_01_07:
				if(!simpleCheck) {
					// Chapter-opening conversation: arrival starts and in-game UI is hidden.
					// HandleEndedConversation shows the UI again and enables spawning when this
					// conversation ends.
					SpawnerManager.instance.StartArrival();
					GameUI.instance.ShowAllInGameButComboMeter(false);
				
					Tutorial.instance.StartCoroutine(DialogueSystem.Play("CONVO_randomconvos_chapter1",GameUI.instance,GameUI.instance.gameObject.transform,1.2f));
					// Each non-simple call adds the handler to EndConversation with +=.
					DialogueSystem.Instance.EndConversation += Tutorial.instance.HandleEndedConversation;
				}
				
				Tutorial.instance.StartCoroutine("PreloadDialogueSystem");
				return true;
				
			case Stage.ID_02_01:
				if(!simpleCheck) {
					SpawnerManager.instance.StartArrival();
					GameUI.instance.ShowAllInGameButComboMeter(false);
				
					Tutorial.instance.StartCoroutine(DialogueSystem.Play("CONVO_randomconvos_chapter2",GameUI.instance,GameUI.instance.gameObject.transform,1.2f));
					DialogueSystem.Instance.EndConversation += Tutorial.instance.HandleEndedConversation;
				}
				
				Tutorial.instance.StartCoroutine("PreloadDialogueSystem");
				return true;
				
			case Stage.ID_03_01:
				if(!simpleCheck) {
					SpawnerManager.instance.StartArrival();
					GameUI.instance.ShowAllInGameButComboMeter(false);
				
					Tutorial.instance.StartCoroutine(DialogueSystem.Play("CONVO_randomconvos_chapter3",GameUI.instance,GameUI.instance.gameObject.transform,1.2f));
					DialogueSystem.Instance.EndConversation += Tutorial.instance.HandleEndedConversation;
				}
				
				Tutorial.instance.StartCoroutine("PreloadDialogueSystem");
				return true;
				
			case Stage.ID_04_01:
				if(!simpleCheck) {
					SpawnerManager.instance.StartArrival();
					GameUI.instance.ShowAllInGameButComboMeter(false);
				
					Tutorial.instance.StartCoroutine(DialogueSystem.Play("CONVO_CHAPTER4START",GameUI.instance,GameUI.instance.gameObject.transform,1.2f));
					DialogueSystem.Instance.EndConversation += Tutorial.instance.HandleEndedConversation;
				}
				
				Tutorial.instance.StartCoroutine("PreloadDialogueSystem");
				return true;
				
			case Stage.ID_02_10:
				// These two stages start the arrival even when simpleCheck is true.
				Tutorial.instance.StartCoroutine("PreloadDialogueSystem");
				SpawnerManager.instance.StartArrival();
				return true;
				
			case Stage.ID_04_10:
				Tutorial.instance.StartCoroutine("PreloadDialogueSystem");
				SpawnerManager.instance.StartArrival();
				return true;
		}

		return false;
	}
	
	/// <summary>
	/// Subscribed to DialogueSystem.EndConversation. It reads
	/// DialogueSystem.currentConversationName and not the passed item, so it relies on that name
	/// still holding the conversation that just ended.
	/// </summary>
	public void HandleEndedConversation(ConversationItem convoItem) {
		if(DialogueSystem.currentConversationName == "TUTORIAL_INTRO_CHOOSE_MODE") {
			SetTutorial(Step.part_1_2);
		}
		
		// The step is set only if it is not already current, so the same step does not start
		// twice.
		if(DialogueSystem.currentConversationName == "TUTORIAL_INTRO_BUTTERCUP" && currentStep!=Step.part_1_5a) {
			SetTutorial(Step.part_1_5a);
		}
		
		if(DialogueSystem.currentConversationName == "TUTORIAL_INTRO_BLOSSOM" && currentStep!=Step.part_1_5b) {
			SetTutorial(Step.part_1_5b);
		}
		
		// These chapter conversations were started with the in-game UI hidden. Ending one shows it
		// again and turns on spawning.
		if(DialogueSystem.currentConversationName == "CONVO_randomconvos_chapter1" || DialogueSystem.currentConversationName == "CONVO_MOJO_FIRSTENCOUNTER" || 
			DialogueSystem.currentConversationName == "CONVO_randomconvos_chapter2" || DialogueSystem.currentConversationName == "CONVO_randomconvos_chapter3" ||
			DialogueSystem.currentConversationName == "CONVO_CHAPTER4START") {
			
			GameUI.instance.ShowAllInGameButComboMeter(true);
			SpawnerManager.instance.finishedLoading = true;
			SpawnerManager.instance.allowSpawning = true;
			
			// Boss stages do not show the progress bar here.
			if(!SpawnerManager.instance.isBossStage) {
				ProgressBar.instance.ShowProgressBar();
			}
		}
	}
}
