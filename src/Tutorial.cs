/*
 * Runs a sequence of tutorial steps as Unity coroutines, each showing banners, a hand guide,
 * rings, arrows or check marks and then polling game state every frame until the player has done
 * the requested action. The conditions checked include the selected girl's animation clip name,
 * behavior types, world distances to markers and enemy health. Player input is gated by two shared
 * flags, PPGirlController.allowSwipeMovement and SpawnerManager.instance.finishedLoading, which
 * the steps switch on and off. Each coroutine ends by calling SetTutorial with a later Step value
 * (part_1_8a, part_1_9a, part_1_10a, part_1_11a).
 */
using UnityEngine;
using System.Collections;

public partial class Tutorial : MonoBehaviour
{
  #region Swipe To Move
  /// <summary>
  /// Teaches swiping: first it waits for any swipe, then for two passes through rings placed at
  /// fixed grid cells, always in the same order. The second ring is created only after the first is
  /// cleared, so the player cannot clear them out of order.
  /// </summary>
  private IEnumerator StartSwipeToMove()
  {
    GameUI.instance.ShowTutorialBannerWithText("SWIPE_TO_DASH_1");
						GameUI.instance.profHand.PositionCenterSwipe();
    //Wait for the banner to appear.
    yield return new WaitForEndOfFrame();
						GameUI.instance.profHand.PlaySwipeIntro();
						
    // Swipe input is enabled only now, after the guide is on screen. The loop below has no timeout
    // and reads CurrentlySelectedGirl every frame, so a girl must stay selected and it waits until
    // her current clip is named "fly_side".
    PPGirlController.allowSwipeMovement = true;
						//Wait till the girl is swiped.
    while(!PPGirlSelector.CurrentlySelectedGirl.animationController.currentClip.name.Equals("fly_side"))
    {
      yield return new WaitForEndOfFrame();
    }
						GameUI.instance.HideTutorialBanner();
						GameUI.instance.profHand.PlayOutro();
    //Now we tell the player to swipe through a grid point
    Point p = new Point(3,1);
    Point p2 = new Point(3,6);
    //use these to check to see if girl is within distance
    float minDistance = 50f;
    GameObject tutorialRing = Instantiate(Resources.Load("Prefabs/GUI/Tutorial/TutorialRing")) as GameObject;
    // The distance test below measures to the ring's own transform, so it follows wherever
    // PointToPositionWithText places the ring. The label comes from the "SWIPE_THROUGH" key in the
    // "TUTORIALS" table.
    tutorialRing.GetComponent<ArrowPointer>().PointToPositionWithText(GameGrid.instance.grid.GridToWorldPosition(p), Language.Get("SWIPE_THROUGH","TUTORIALS"));
    
    bool remainInLoop = true;
    //wait till girl is swiped via rocket into ring
    while(remainInLoop)
    {
      //check if girl is within distance and doing the swipe attack
      if(Mathf.Abs(Vector3.Distance(PPGirlSelector.CurrentlySelectedGirl.transform.position, tutorialRing.transform.position)) < minDistance && 
         PPGirlSelector.CurrentlySelectedGirl.animationController.currentClip.name.Equals("fly_side"))
      {
        remainInLoop = false;
      }
      yield return new WaitForEndOfFrame();
    }
    PlayCompleteTaskSound();
    
    tutorialRing.GetComponent<ArrowPointer>().animator.Play("TutorialRing_Anim_Trigger");
    // The one-second delay on Destroy leaves time for the trigger animation just started to play
    // before the ring is removed.
    Destroy(tutorialRing, 1);
    //play checkmark and ring animation
    GameObject checkMark = Instantiate(Resources.Load("Prefabs/GUI/Tutorial/TutorialCheckMark")) as GameObject;
    checkMark.GetComponent<ArrowPointer>().PointToPositionWithText(GameGrid.instance.grid.GridToWorldPosition(p), string.Empty, false, true, true);
    checkMark.GetComponent<ArrowPointer>().animator.Play("checkmark_single");
    
    // The second ring is set up the same way as the first, at the cell p2.
    GameObject tutorialRing2 = Instantiate(Resources.Load("Prefabs/GUI/Tutorial/TutorialRing")) as GameObject;
    tutorialRing2.GetComponent<ArrowPointer>().PointToPositionWithText(GameGrid.instance.grid.GridToWorldPosition(p2), Language.Get("SWIPE_THROUGH","TUTORIALS"));
    
    remainInLoop = true;
    //wait till girl is swiped via rocket into ring
    while(remainInLoop)
    {
      //check if girl is within distance and doing the swipe attack
      if(Mathf.Abs(Vector3.Distance(PPGirlSelector.CurrentlySelectedGirl.transform.position, tutorialRing2.transform.position)) < minDistance &&
         PPGirlSelector.CurrentlySelectedGirl.animationController.currentClip.name.Equals("fly_side"))
      {
        remainInLoop = false;
      }
      yield return new WaitForEndOfFrame();
    }
    //play checkmark and ring animation
    tutorialRing2.GetComponent<ArrowPointer>().animator.Play("TutorialRing_Anim_Trigger");
    // As with the first ring, the trigger animation runs for up to a second before the object is
    // destroyed.
    Destroy(tutorialRing2, 1);
    GameObject checkMark2 = Instantiate(Resources.Load("Prefabs/GUI/Tutorial/TutorialCheckMark")) as GameObject;
    checkMark2.GetComponent<ArrowPointer>().PointToPositionWithText(GameGrid.instance.grid.GridToWorldPosition(p2), string.Empty, false, true, true);
    checkMark2.GetComponent<ArrowPointer>().animator.Play("checkmark_single");
    // The task sound plays once both rings are cleared, just before control passes to the next
    // step.
    PlayCompleteTaskSound();
    //starts the action
    SetTutorial(Tutorial.Step.part_1_8a);
  }
  #endregion

  #region Action Mode

  /// <summary>
  /// Runs a scripted intro for a single enemy, then has the player land one hit, then explains the
  /// combo meter. The order matters: input is locked, the camera is widened and made to follow the
  /// enemy, the enemy and girl are moved to set spots, their saved settings are restored, and only
  /// then is input handed back.
  /// </summary>
  private IEnumerator StartActionMode()
  {
    //lock the screen orientation
    ScreenOrientationManager.instance.lockOrientation = true;

    //the girls ignore the super combo
    SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).ignoreSuperComboAttack = true;
    SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles).ignoreSuperComboAttack = true;
    SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup).ignoreSuperComboAttack = true;
    //wait a frame to give the game time to initialize.
    yield return new WaitForEndOfFrame();
    // finishedLoading stays false while the intro plays. It becomes true when the player may
    // swipe, false again once the hit lands, and Part 2 sets it true again.
    SpawnerManager.instance.finishedLoading = false;
    //disallow the player to swipe and start moving girls while we show the enemy.
    PPGirlController.allowSwipeMovement = false;
    //disable score meter
    GameUI.instance.ShowScoreMeter(false);
    //show the cinema bars
    GameUI.instance.ShowCinemaBars(1);

    // Waits until the selected girl is Idle, then pauses for one more second before the enemy is
    // spawned.
    while(PPGirlSelector.CurrentlySelectedGirl.stateMachine.CurrentBehaviorType != AIBehaviorType.Idle)
    {
      yield return new WaitForEndOfFrame();
    }
    yield return new WaitForSeconds(1);
    //spawn the enemy to the right of the grid.
    SpawnObject enemy = new SpawnObject();
    enemy.spawnType = SpawnType.Enemy;
    // Purple enemy at location (2,-1). The two true flags passed to SpawnerManager.Create are used
    // as they stand.
    enemy.location = new Vector2(2.0f, -1.0f);
    enemy.type = EnemyType.Purple;
    //create the blob at the position
    GameObject enemyObject = SpawnerManager.Create(enemy, true, true);
    // The old left camera extent is saved so it can be put back once the intro ends. Only x is
    // replaced, with -550, and y is kept.
    float oldLeftExtent = GameController.instance.cameraExtentsMinMax.x;
    GameController.instance.cameraExtentsMinMax = new Vector2(-550,GameController.instance.cameraExtentsMinMax.y);
    GameCamera.instance.ForceFollow(enemyObject.transform, 2, new Vector3());
    // Both move speeds are saved before being overwritten with 108, so they can be restored once
    // the enemy has reached its spot.
    float originalMoveSpeed = ((MoveToTargetBehavior)enemyObject.GetComponent<EnemyActor>().stateMachine.GetBehavior(AIBehaviorType.MoveToTarget)).moveSpeed;
    float originalMoveSpeed2 = ((MeleeAttackBehavior)enemyObject.GetComponent<EnemyActor>().stateMachine.GetBehavior(AIBehaviorType.Attack)).moveSpeed;
    Vector3 position = GameGrid.instance.grid.GridToWorldPosition(new Point(2,2));
    // The parameter array for the MoveToTarget behavior holds null first and the world position of
    // grid cell (2,2) second.
    object[] parms = {null, position};
    ((MoveToTargetBehavior)enemyObject.GetComponent<EnemyActor>().stateMachine.GetBehavior(AIBehaviorType.MoveToTarget)).moveSpeed = 108f;
    ((MeleeAttackBehavior)enemyObject.GetComponent<EnemyActor>().stateMachine.GetBehavior(AIBehaviorType.Attack)).moveSpeed = 108f;
    enemyObject.GetComponent<EnemyActor>().stateMachine.SwitchToBehavior(AIBehaviorType.MoveToTarget, true, parms);

    yield return new WaitForSeconds(1f);
    // The narrator voice line starts one second after the enemy begins moving.
    GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_narrator_tutorialbuttercupstart",GFAudioManager.SFX_GROUP, "",1f);

    //move the buttercup to a point near the enemy
    Vector3 movePPGirlPos = GameGrid.instance.grid.GridToWorldPosition(new Point(2,8));

    GameGridObject gridObject = PPGirlSelector.CurrentlySelectedGirl.gameObject.GetComponent<GameGridObject>();

    // The target cell is shifted by the girl's positionOffset, scaled per axis by
    // offsetMultiplier. For example, an offset of (0,10) with a multiplier of (1,2) moves the
    // target by (0,20,0). The two-argument Vector3 leaves z at 0.
    movePPGirlPos += new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);

    PPGirlSelector.CurrentlySelectedGirl.stateMachine.SwitchToBehavior(AIBehaviorType.Move, true, new object[]{movePPGirlPos, "float"});
    // The code waits a fixed 3.25 seconds rather than checking whether the girl has arrived.
    yield return new WaitForSeconds(3.25f);

    EnemyAIManager.instance.allowActionModeUpdate = false;

    // Facing depends only on orientation: LandscapeLeft gives -1, and every other orientation
    // value gives 1.
    if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft)
    {
      PPGirlSelector.CurrentlySelectedGirl.FacingDirection = -1;
    }
    else
    {
      PPGirlSelector.CurrentlySelectedGirl.FacingDirection = 1;
    }

    yield return new WaitForSeconds(0.5f);
    // The enemy is made Idle before its speeds are restored. After one more frame, all of its
    // behaviors are disabled, so it stays in place until something else switches a behavior on.
    enemyObject.GetComponent<EnemyActor>().stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true, new object[]{});
    ((MoveToTargetBehavior)enemyObject.GetComponent<EnemyActor>().stateMachine.GetBehavior(AIBehaviorType.MoveToTarget)).moveSpeed = originalMoveSpeed;
    ((MeleeAttackBehavior)enemyObject.GetComponent<EnemyActor>().stateMachine.GetBehavior(AIBehaviorType.Attack)).moveSpeed = originalMoveSpeed2;
    yield return new WaitForEndOfFrame();

    enemyObject.GetComponent<EnemyActor>().stateMachine.DisableAllBehavior();

    // Reactivates every girl in PPGirlsObjs. Blossom and Bubbles are deactivated again once the
    // player starts the swipe attack.
    foreach(PPGirl ppgirl in SpawnerManager.instance.PPGirlsObjs)
    {
      ppgirl.gameObject.SetActive(true);
    }
    GameCamera.instance.FinishForceFollow();
    yield return new WaitForSeconds(1f);
    // Because it is yielded through StartCoroutine, this coroutine resumes only when the dialogue
    // coroutine has finished.
    yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_INTRO_ACTION_START", GameUI.instance, GameUI.instance.gameObject.transform, 0));
    GameUI.instance.HideCinemaBars(1,0);
    yield return new WaitForSeconds(0.5f);
    //make the enemies health 25

    HealthBar enemyHealthBar = enemyObject.GetComponent<EnemyActor>().gameObject.GetComponentInChildren<HealthBar>();

    // The health bar is turned off while the maximum and current health are set to 25, then turned
    // on again. Only MaxHealth is restored later; current health is not.
    enemyHealthBar.gameObject.SetActive(false);
    float previousMaxHealth = enemyObject.GetComponent<EnemyActor>().health.MaxHealth;
    enemyObject.GetComponent<EnemyActor>().health.MaxHealth = 25;
    enemyObject.GetComponent<EnemyActor>().health.SetHealth(25);
    enemyHealthBar.gameObject.SetActive(true);

    GameObject arrowPrefab = Instantiate(Resources.Load("Prefabs/GUI/ArrowPointer")) as GameObject;
    // Parenting the arrow to the enemy makes the local values set below relative to it: 40 units
    // up and rotated -90 degrees around z.
    arrowPrefab.transform.parent = enemyObject.transform;
    arrowPrefab.GetComponent<ArrowPointer>().PointToPositionWithText(GameGrid.instance.grid.GridToWorldPosition(new Point(6,2)), string.Empty, false, false, false);
    arrowPrefab.GetComponent<ArrowPointer>().sprite.gameObject.transform.parent.localEulerAngles = new Vector3(0,0,0);
    arrowPrefab.transform.localEulerAngles = new Vector3(0,0,-90);
    arrowPrefab.transform.localPosition = new Vector3(0,40,0);

    GameUI.instance.ShowScoreMeter(true);
    // The camera's left extent is restored here, before the player gets control back.
    GameController.instance.cameraExtentsMinMax = new Vector2(oldLeftExtent,GameController.instance.cameraExtentsMinMax.y);
    //Wait for player to attack
    GameUI.instance.ShowTutorialBannerWithText("SWIPE_TO_SMASH_1");

    SpawnerManager.instance.finishedLoading = true;
    //Wait for Buttercup's Melee Attack.
    //When they have pressed the attack button, wait for them to get to the enemy and hit them.
    PPGirlController.allowSwipeMovement = true;
    GameUI.instance.profHand.SwipeLeftSetup();
  GameUI.instance.profHand.PlaySwipeIntro();
    while (!PPGirlSelector.CurrentlySelectedGirl.animationController.currentClip.name.Equals("fly_side"))
    {
      yield return new WaitForEndOfFrame();
    }
    Destroy(arrowPrefab);
    SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).gameObject.SetActive(false);
    SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles).gameObject.SetActive(false);
    // Waits until the enemy's behavior becomes Hurt, taken here as the sign that the hit landed.
    while (enemyObject.GetComponent<EnemyActor>().stateMachine.CurrentBehaviorType != AIBehaviorType.Hurt)
    {
      yield return new WaitForEndOfFrame();
    }
    GameUI.instance.profHand.PlayOutro();
    GameUI.instance.ShowTutorialBannerWithText("ATTACKING_AUTOMATIC_1");
    // Input is locked again, and the loop below runs until the enemy's current health is zero or
    // below.
    SpawnerManager.instance.finishedLoading = false;
    PPGirlController.allowSwipeMovement = false;
    while (enemyObject.GetComponent<EnemyActor>().health.CurrentHealth > 0)
    {
      yield return new WaitForEndOfFrame();
    }
    // Puts back the maximum health saved before it was set to 25.
    enemyObject.GetComponent<EnemyActor>().health.MaxHealth = previousMaxHealth;
    GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_narrator_tutorialbuttercupfin",GFAudioManager.SFX_GROUP, "",1f);

    ComboMeter.instance.ShowComboMeter(true);
		GameUI.instance.HideTutorialBanner();
    yield return new WaitForSeconds(0.1f);
		// The 0.1-second wait falls between hiding the banner and pointing the hand at the combo
		// meter.
		GameUI.instance.profHand.PointToComboMeter();

		GameUI.instance.ShowTutorialBannerWithText("DEFEAT_INCREASE_COMBO_1", true, new Vector3(0,120,0));
		// Each banner is followed by a yielded WaitForBannerInputAfterDelay, so the second banner
		// appears only after that coroutine has finished for the first one.
		yield return StartCoroutine(WaitForBannerInputAfterDelay());
		GameUI.instance.ShowTutorialBannerWithText("DEFEAT_FISHBOWL_NICE_1", true, new Vector3(0,120,0));
		yield return StartCoroutine(WaitForBannerInputAfterDelay());
    GameUI.instance.HideTutorialBanner();
		GameUI.instance.profHand.PlayOutro();

    PlayCompleteTaskSound();
    // Plays the task sound, then moves the tutorial on to part_1_9a.
    SetTutorial(Tutorial.Step.part_1_9a);
  }
  #endregion

  #region Action Mode Part 2

  /// <summary>
  /// Brings Blossom and Bubbles in beside the selected girl and waits until the player has selected
  /// each of them at least once, in either order.
  /// </summary>
  private IEnumerator StartActionModePart2()
  {
    //show all characters introduced.
    yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_INTRO_ACTION_ALLGIRLS", GameUI.instance, GameUI.instance.gameObject.transform, 0));

    SpawnerManager.instance.finishedLoading = true;
    PPGirlController.allowSwipeMovement = true;
    //give their controller some position values.
    Point buttercupPos = GameGrid.instance.grid.WorldToGridPosition(PPGirlSelector.CurrentlySelectedGirl.transform.position);
    SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).ppGirlController.startPos = GameGrid.instance.grid.GridToWorldPosition(new Point(buttercupPos.x, buttercupPos.y + 2));
    SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles).ppGirlController.startPos = GameGrid.instance.grid.GridToWorldPosition(new Point(buttercupPos.x, buttercupPos.y + 4));
    SpawnerManager.instance.StartSingleGirlArrival(CharacterName.Blossom, false);
    SpawnerManager.instance.StartSingleGirlArrival(CharacterName.Bubbles, false);

    GameUI.instance.ShowTutorialBannerWithText("TAP_NEW_GIRL_1");

    GameObject blossomPointer = Instantiate(Resources.Load("Prefabs/GUI/ArrowPointer")) as GameObject;
    // The zero target is replaced below: after parenting to the girl, the local rotation and
    // position set the arrow 5 units to the side and 50 units up, rotated -90 degrees. The sprite
    // is drawn on the "Character" sorting layer at order 2.
    blossomPointer.GetComponent<ArrowPointer>().PointToPositionWithText(new Vector3(), string.Empty, false, false, false);
    blossomPointer.GetComponent<ArrowPointer>().sprite.gameObject.transform.parent.localEulerAngles = new Vector3(0,0,0);
    blossomPointer.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "Character";
    blossomPointer.GetComponent<ArrowPointer>().sprite.SortingOrder = 2;
    blossomPointer.transform.parent = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).gameObject.transform;
    blossomPointer.transform.localEulerAngles = new Vector3(0,0,-90);
    blossomPointer.transform.localPosition = new Vector3(5,50,0);

    GameObject bubblesPointer = Instantiate(Resources.Load("Prefabs/GUI/ArrowPointer")) as GameObject;
    // Same setup as Blossom's pointer, attached to Bubbles instead.
    bubblesPointer.GetComponent<ArrowPointer>().PointToPositionWithText(new Vector3(), string.Empty, false, false, false);
    bubblesPointer.GetComponent<ArrowPointer>().sprite.gameObject.transform.parent.localEulerAngles = new Vector3(0,0,0);
    bubblesPointer.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "Character";
    bubblesPointer.GetComponent<ArrowPointer>().sprite.SortingOrder = 2;
    bubblesPointer.transform.parent = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles).gameObject.transform;
    bubblesPointer.transform.localEulerAngles = new Vector3(0,0,-90);
    bubblesPointer.transform.localPosition = new Vector3(5,50,0);
    bool hasSelectedBlossom = false;
    bool hasSelectedBubbles = false;
    // Only one girl can be selected in a given frame, so at most one branch runs per pass.
    // Selecting Buttercup changes nothing. Each flag is set once and its pointer is hidden at that
    // moment.
    while(!hasSelectedBlossom || !hasSelectedBubbles)
    {
      if(PPGirlSelector.CurrentlySelectedGirl.characterName == CharacterName.Blossom && !hasSelectedBlossom)
      {
        hasSelectedBlossom = true;
        blossomPointer.SetActive(false);
        GameObject checkMark = Instantiate(Resources.Load("Prefabs/GUI/Tutorial/TutorialCheckMark")) as GameObject;
        // The check mark is placed at the girl's position at the moment she is selected; it is not
        // parented to her.
        checkMark.GetComponent<ArrowPointer>().PointToPositionWithText(SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).transform.position, string.Empty, false, true, true);
        checkMark.GetComponent<ArrowPointer>().animator.Play("checkmark_single");
        checkMark.GetComponent<ArrowPointer>().sprite.SortingOrder = 2;
        checkMark.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "Character";
      PlayCompleteTaskSound();
      }
      if(PPGirlSelector.CurrentlySelectedGirl.characterName == CharacterName.Bubbles && !hasSelectedBubbles)
      {
        hasSelectedBubbles = true;
        bubblesPointer.SetActive(false);
        GameObject checkMark = Instantiate(Resources.Load("Prefabs/GUI/Tutorial/TutorialCheckMark")) as GameObject;
        checkMark.GetComponent<ArrowPointer>().PointToPositionWithText(SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles).transform.position, string.Empty, false, true, true);
        checkMark.GetComponent<ArrowPointer>().animator.Play("checkmark_single");
        checkMark.GetComponent<ArrowPointer>().sprite.SortingOrder = 2;
        checkMark.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "Character";
      PlayCompleteTaskSound();
      }
      yield return new WaitForEndOfFrame();
    }
    GameUI.instance.HideTutorialBanner();
    // The task sound has already played once per girl; this one marks the end of the step.
    PlayCompleteTaskSound();
    //Trigger next tutorial part.
    SetTutorial(Tutorial.Step.part_1_10a);
  }
  #endregion

  #region Action Mode 3
  /// <summary>
  /// Places one colored circle per girl and waits until, in the same frame, each girl is within 62
  /// units of her own circle and Idle. The check marks are toggled every frame to match, and the
  /// Bubbles circle moves whenever the screen orientation changes.
  /// </summary>
  private IEnumerator StartActionModePart3()
  {
    // Compared strictly: a girl 61 units from her circle counts as in range, while one 62 units
    // away does not.
    float moveSpotMinDistance = 62;
    yield return new WaitForEndOfFrame();
    // Waiting_Behavior.ignoreMoveToGirl is a static flag that is set here and not reset anywhere
    // in this file.
    Waiting_Behavior.ignoreMoveToGirl = true;
    GameUI.instance.ShowTutorialBannerWithText("MOVE_EACH_GIRL_COLOR_1");
    // spawn the move circles
    GameObject moveSpotBlossom = Instantiate(Resources.Load("Prefabs/GUI/Tutorial/TutorialMoveSpot")) as GameObject;
    GameObject moveSpotBubbles = Instantiate(Resources.Load("Prefabs/GUI/Tutorial/TutorialMoveSpot")) as GameObject;
    GameObject moveSpotButtercup = Instantiate(Resources.Load("Prefabs/GUI/Tutorial/TutorialMoveSpot")) as GameObject;
    // The circles are registered as action camera targets, then removed again after the loop and
    // before they are destroyed.
    GameCamera.instance.AddActionCameraTarget(moveSpotBlossom);
    GameCamera.instance.AddActionCameraTarget(moveSpotBubbles);
    GameCamera.instance.AddActionCameraTarget(moveSpotButtercup);
    Point pointBlossom = new Point(2,9);
    Point pointBubbles = new Point(5,4);
    Point pointButtercup = new Point(2,0);
    moveSpotBlossom.GetComponent<ArrowPointer>().sprite.SetSprite("gui_tut_circle_blossom");
    moveSpotBubbles.GetComponent<ArrowPointer>().sprite.SetSprite("gui_tut_circle_bubbles");
    moveSpotButtercup.GetComponent<ArrowPointer>().sprite.SetSprite("gui_tut_circle_buttercup");
    moveSpotBlossom.transform.position = GameGrid.instance.grid.GridToWorldPosition(pointBlossom);
    moveSpotBubbles.transform.position = GameGrid.instance.grid.GridToWorldPosition(pointBubbles);
    moveSpotButtercup.transform.position = GameGrid.instance.grid.GridToWorldPosition(pointButtercup);
    //flags to show that each is in place
    bool blossomInPosition = false;
    bool bubblesInPosition = false;
    bool buttercupInPosition = false;

    GameObject checkMarkBlossom = Instantiate(Resources.Load("Prefabs/GUI/Tutorial/TutorialCheckMark")) as GameObject;
    // SelfDestruct is switched off on each mark. These marks are shown and hidden many times, and
    // they are destroyed explicitly after the loop.
    checkMarkBlossom.GetComponent<SelfDestruct>().enabled = false;
    checkMarkBlossom.GetComponent<ArrowPointer>().PointToPositionWithText(GameGrid.instance.grid.GridToWorldPosition(pointBlossom), string.Empty, false, true, true);
    checkMarkBlossom.GetComponent<ArrowPointer>().sprite.SortingOrder = 2;
    checkMarkBlossom.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "Character";
    checkMarkBlossom.SetActive(false);

    GameObject checkMarkBubbles = Instantiate(Resources.Load("Prefabs/GUI/Tutorial/TutorialCheckMark")) as GameObject;
    checkMarkBubbles.GetComponent<SelfDestruct>().enabled = false;
    checkMarkBubbles.GetComponent<ArrowPointer>().PointToPositionWithText(GameGrid.instance.grid.GridToWorldPosition(pointBubbles), string.Empty, false, true, true);
    checkMarkBubbles.GetComponent<ArrowPointer>().sprite.SortingOrder = 2;
    checkMarkBubbles.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "Character";
    checkMarkBubbles.SetActive(false);

    GameObject checkMarkButtercup = Instantiate(Resources.Load("Prefabs/GUI/Tutorial/TutorialCheckMark")) as GameObject;
    checkMarkButtercup.GetComponent<SelfDestruct>().enabled = false;
    checkMarkButtercup.GetComponent<ArrowPointer>().PointToPositionWithText(GameGrid.instance.grid.GridToWorldPosition(pointButtercup), string.Empty, false, true, true);
    checkMarkButtercup.GetComponent<ArrowPointer>().sprite.SortingOrder = 2;
    checkMarkButtercup.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "Character";
    checkMarkButtercup.SetActive(false);
    SpawnerManager.instance.finishedLoading = true;
    PPGirlController.allowSwipeMovement = true;

    PPGirl blossom = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom);
    PPGirl bubbles = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles);
    PPGirl buttercup = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup);
    bool dashMessageShown = false;
    // The in-position flags are recomputed every frame. A girl who leaves her circle or starts any
    // behavior other than Idle clears her flag and hides her check mark, so the loop exits only
    // when all three hold in the same frame.
    while(!blossomInPosition || !bubblesInPosition || !buttercupInPosition)
    {
      // LandscapeLeft puts the Bubbles circle at (5,4), and any other orientation puts it at
      // (0,4). Its z is set to 5, and its check mark is moved to the same spot.
      if(ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft)
      {
        pointBubbles = new Point(5,4);
      }
      else
      {
        pointBubbles = new Point(0,4);
      }
      Vector3 bubblesCirclePos = GameGrid.instance.grid.GridToWorldPosition(pointBubbles);
      bubblesCirclePos.z = 5;
      moveSpotBubbles.transform.position = bubblesCirclePos;
      checkMarkBubbles.GetComponent<ArrowPointer>().PointToPositionWithText(bubblesCirclePos, string.Empty, false, true, true);
      bool blossomInRange = false;
      bool bubblesInRange = false;
      bool buttercupInRange = false;
      // For example, if Blossom is 40 units from her circle but still moving, she is in range but
      // not in position until her behavior returns to Idle.
      if(Mathf.Abs(Vector3.Distance(blossom.transform.position, 
                                    moveSpotBlossom.transform.position)) < moveSpotMinDistance)
      {
        blossomInRange = true;
      }
      if(Mathf.Abs(Vector3.Distance(bubbles.transform.position, 
                                    moveSpotBubbles.transform.position)) < moveSpotMinDistance)
      {
        bubblesInRange = true;
      }
      if(Mathf.Abs(Vector3.Distance(buttercup.transform.position, 
                                    moveSpotButtercup.transform.position)) < moveSpotMinDistance)
      {
        buttercupInRange = true;
      }
      if(blossomInRange && blossom.stateMachine.CurrentBehaviorType == AIBehaviorType.Idle)
      {
        blossomInPosition = true;
        checkMarkBlossom.SetActive(true);
      }
      else
      {
        blossomInPosition = false;
        checkMarkBlossom.SetActive(false);
      }
      if(bubblesInRange && bubbles.stateMachine.CurrentBehaviorType == AIBehaviorType.Idle)
      {
        bubblesInPosition = true;
        checkMarkBubbles.SetActive(true);
      }
      else
      {
        bubblesInPosition = false;
        checkMarkBubbles.SetActive(false);
      }
      if(buttercupInRange && buttercup.stateMachine.CurrentBehaviorType == AIBehaviorType.Idle)
      {
        buttercupInPosition = true;
        checkMarkButtercup.SetActive(true);
      }
      else
      {
        buttercupInPosition = false;
        checkMarkButtercup.SetActive(false);
      }

      // The dash hint is shown on the first frame any girl is in position. The banner is hidden
      // once all three are in position.
      if((blossomInPosition || bubblesInPosition || buttercupInPosition) && !dashMessageShown)
      {
        dashMessageShown = true;
        // Because of the else, a frame that first shows the hint never hides it. If all three
        // girls become ready in that same frame, the loop ends without reaching the hide call.
        GameUI.instance.ShowTutorialBannerWithText("you can also swipe unselected girls to dash instantly!");
      }
      else if(dashMessageShown && blossomInPosition && bubblesInPosition && buttercupInPosition)
      {
        GameUI.instance.HideTutorialBanner();
      }

      yield return new WaitForEndOfFrame();
    }
    //when setup, play a animation and remove the marks
    Destroy(checkMarkBlossom);
    Destroy(checkMarkBubbles);
    Destroy(checkMarkButtercup);
    moveSpotBlossom.GetComponent<ArrowPointer>().animator.Play("TutorialMoveSpot_Anim_trigger");
    moveSpotBubbles.GetComponent<ArrowPointer>().animator.Play("TutorialMoveSpot_Anim_trigger");
    moveSpotButtercup.GetComponent<ArrowPointer>().animator.Play("TutorialMoveSpot_Anim_trigger");
    //also remove the camera follow
    GameCamera.instance.RemoveActionCameraTarget(moveSpotBlossom);
    GameCamera.instance.RemoveActionCameraTarget(moveSpotBubbles);
    GameCamera.instance.RemoveActionCameraTarget(moveSpotButtercup);
    Destroy(moveSpotBlossom,1);
    Destroy(moveSpotBubbles,1);
    Destroy(moveSpotButtercup,1);

    // After the task sound, a one-second pause comes before moving to part_1_11a.
    PlayCompleteTaskSound();
    yield return new WaitForSeconds(1);
    SetTutorial(Tutorial.Step.part_1_11a);
  }
  #endregion
}
