/*
 * Two coroutines of the Tutorial class run a scripted counter-attack lesson. StartActionModePart6
 * picks the girl whose last enemy is still alive, keeps that enemy alive, spawns a purple enemy
 * next to her and zooms the camera in on it. Once that enemy's tap object shows, it freezes time,
 * shows a banner and starts the girl's counter. It then waits for her throw, shows a checkmark and
 * sets step part_1_14a. StartActionModePart7 slows time almost to a stop until the selected girl's
 * counter throw lands, then returns control and waits for every enemy to be cleared before setting
 * part_1_15a. The two share static flags: part 6 turns off swipe movement and the smash counter,
 * and part 7 turns both back on.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Linq;

public partial class Tutorial : MonoBehaviour
{

    #region World Gen Tut

    /// <summary>
    /// Coroutine that sets up the first forced counter. Both tutorial enemies are unbeatable until
    /// the girl's throw starts, and all enemies are made beatable again before the next step.
    /// </summary>
    IEnumerator StartActionModePart6()
    {
        yield return new WaitForEndOfFrame();

        // Stays false for the whole scripted camera sequence and is set back to true once the
        // camera is released.
        SpawnerManager.instance.finishedLoading = false;
        // Static flag that stays off until StartActionModePart7 turns it back on.
        PPGirlController.allowSwipeMovement = false;

        //--grab the PPGirl component from each of the cards--//------
        PPGirl blossom = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom);
        PPGirl bubbles = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles);
        PPGirl buttercup = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup);

        PPGirl girlWithTarget = null;

        yield return new WaitForEndOfFrame();

        //--search each girl for a previous target--//------
		if (blossom.ppGirlController.previousTarget != null && blossom.ppGirlController.previousTarget.gameObject.activeInHierarchy && blossom.ppGirlController.previousTarget.gameObject.GetComponent<EnemyActor>().health.CurrentHealth > 0) {
            // A target counts only if it is non-null, active in the hierarchy and has health above
            // zero.
            girlWithTarget = blossom;
        }
		
		// The checks run in the order Blossom, Bubbles, Buttercup, so the last match wins. For
		// example, if Blossom and Buttercup both have a live target, Buttercup is chosen.
		if (bubbles.ppGirlController.previousTarget != null && bubbles.ppGirlController.previousTarget.gameObject.activeInHierarchy && bubbles.ppGirlController.previousTarget.gameObject.GetComponent<EnemyActor>().health.CurrentHealth > 0) {
            girlWithTarget = bubbles;
        }
		
		if (buttercup.ppGirlController.previousTarget != null && buttercup.ppGirlController.previousTarget.gameObject.activeInHierarchy && buttercup.ppGirlController.previousTarget.gameObject.GetComponent<EnemyActor>().health.CurrentHealth > 0) {
            girlWithTarget = buttercup;
        }		

        // Only the chosen girl keeps auto-attack. These lines run before the fallback below, so
        // when no girl had a target all three ignore auto-attack, including the girl picked from
        // the selector.
        blossom.ignoreAutoAttack = blossom == girlWithTarget ? false : true;
        bubbles.ignoreAutoAttack = bubbles == girlWithTarget ? false : true;
        buttercup.ignoreAutoAttack = buttercup == girlWithTarget ? false : true;

        if (girlWithTarget != null)
        {
            PPGirlSelector.SetActiveGirl(girlWithTarget);
        }
        else
        {
            girlWithTarget = PPGirlSelector.CurrentlySelectedGirl;
        }

        PPGirlSelector.SetSelectorLocked(true);
        // Her input stays blocked until the banner has been answered.
        girlWithTarget.ppGirlController.allowInput = false;

        //--replace the current target with a new enemy which will attack the girl--//------
        var originalEnemy = girlWithTarget.ppGirlController.previousTarget;
        // The original target is made unbeatable so it survives the lesson. Its health bar is
        // hidden here and shown again after the counter.
        var enemyMadeUnbeatable = girlWithTarget.ppGirlController.previousTarget.gameObject;
        enemyMadeUnbeatable.GetComponent<EnemyActor>().health.MakeUnbeatable(true);

        HealthBar enemyHealthBar1 = enemyMadeUnbeatable.GetComponent<EnemyActor>().gameObject.GetComponentInChildren<HealthBar>();
        enemyHealthBar1.gameObject.GetComponent<Renderer>().enabled = false;

		yield return new WaitForSeconds(1.0f);

        GameUI.instance.ShowScoreMeter(false);
        ComboMeter.instance.ShowComboMeter(false);

        GameUI.instance.ShowCinemaBars(1.0f);

        // The spawn cell is two rows from the girl, on the side opposite FacingDirection. A girl
        // at (5,4) with FacingDirection 1 gives (5,2).
        var girlPosition = GameGrid.instance.grid.WorldToGridPosition(girlWithTarget.transform.position);
        var spawnPosition = new Vector2(girlPosition.x, girlPosition.y + (-girlWithTarget.FacingDirection * 2));

        // Near the bottom edge the enemy goes one column left and two rows up, so (5,1) gives
        // (4,3). The top-edge check runs next and overrides this one if both apply.
        if (girlPosition.y < 2) { spawnPosition = new Vector2(girlPosition.x - 1, girlPosition.y + 2); }

        if (girlPosition.y > SpawnerManager.instance.spawner.gridY - 2) { spawnPosition = new Vector2(girlPosition.x - 1, girlPosition.y - 2); }
        
        // Each axis is clamped into the range 0 to gridX and 0 to gridY.
        if (spawnPosition.x < 0) { spawnPosition.x = 0;}
        if (spawnPosition.y < 0) { spawnPosition.y = 0;}

        if (spawnPosition.x > SpawnerManager.instance.spawner.gridX) { spawnPosition.x = SpawnerManager.instance.spawner.gridX;}
        if (spawnPosition.y > SpawnerManager.instance.spawner.gridY) { spawnPosition.y = SpawnerManager.instance.spawner.gridY;}
         
        var enemy = new SpawnObject();
        enemy.spawnType = SpawnType.Enemy;
        enemy.location = spawnPosition;
        enemy.type = EnemyType.Purple;
       
        var enemyObject = SpawnerManager.Create(enemy, true, true);     
        var enemyActor = enemyObject.GetComponent<EnemyActor>();
             
        yield return new WaitForEndOfFrame();

        //--reposition the enemy adjacent to the girl--//------
        enemyActor.transform.position = new Vector3(girlWithTarget.transform.position.x, GameGrid.instance.grid.GridToWorldPosition(spawnPosition).y, enemyActor.transform.position.z);

        if (enemyActor.animationController != null)
        {
            enemyActor.stateMachine.SwitchToDefaultBehavior();
        }
        enemyActor.SetTarget(girlWithTarget.transform);
        enemyActor.FacePosition(girlWithTarget.transform.position);

        // These three camera settings are put back once the enemy's tap object appears.
        GameCamera.instance.ForceFollow(enemyObject.transform, 2.0f, Vector3.zero);
        GameCamera.instance.allowAutoZooming = false;
        GameCamera.instance.ignoreCameraBoundsChecking = true;


        // The main camera and alwaysBelowCamera are both tweened to zoom 1.3 over one second so
        // the two views stay matched.
        DOTween.To(
            () => GameCamera.instance.cameraTk2d.ZoomFactor,
            x =>
            {
                GameCamera.instance.cameraTk2d.ZoomFactor = x;

            }, 1.3f, 1.0f);


        DOTween.To(
          () => GameCamera.instance.alwaysBelowCamera.ZoomFactor,
          x =>
          {
              GameCamera.instance.alwaysBelowCamera.ZoomFactor = x;

          }, 1.3f, 1.0f);

        // We need to wait until the enemy has finished spawning before we can start it's attack
        while (enemyActor.stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn)
        {
            yield return new WaitForEndOfFrame();
        }

        enemyActor.StopDelayedBehaviorSwitch();

        enemyActor.FacePosition(girlWithTarget.transform.position);

        // Explicitly cause the auto-attack to happen on target
        enemyActor.beingAutoAttacked = true;
        // The girl's transform is passed to the Attack behavior as its parameter array.
        var parms = new object[] { girlWithTarget.transform };
        enemyActor.stateMachine.SwitchToBehavior(AIBehaviorType.Attack, true, parms);

        // Make enemy to the side unbeatable on this first tutorial
        enemyActor.health.MakeUnbeatable(true);

        // The arrow is parented to the enemy so it moves with it. After PointToPositionWithText
        // runs, its rotation and local position are overwritten so the arrow sits above the enemy.
        // It is drawn at order 2 on the Character layer.
        var enemyPointer = Instantiate(Resources.Load("Prefabs/GUI/ArrowPointer")) as GameObject;
        enemyPointer.transform.parent = enemyObject.transform;
        enemyPointer.GetComponent<ArrowPointer>().PointToPositionWithText(GameGrid.instance.grid.GridToWorldPosition(new Point(6, 2)), string.Empty, false, false, false);
        
        enemyPointer.GetComponent<ArrowPointer>().sprite.gameObject.transform.parent.localEulerAngles = new Vector3(0f, 0f, 0f); //To make the arrow point down instead of flip back and forth
        enemyPointer.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
        enemyPointer.transform.localPosition = new Vector3(0, 86, 0);
        enemyPointer.GetComponent<ArrowPointer>().sprite.SortingOrder = 2;
        enemyPointer.GetComponent<ArrowPointer>().sprite.gameObject.GetComponent<Renderer>().sortingLayerName = "Character";
		
        yield return new WaitForEndOfFrame();

        // Waits for the enemy's tap object to become active, and only then restores the score and
        // combo meters and the camera.
        while (!enemyActor.tapObject.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }

        GameUI.instance.ShowScoreMeter(true);
        GameUI.instance.ShowComboMeter();

        GameUI.instance.HideCinemaBars(1.0f);

        GameCamera.instance.allowAutoZooming = true;
        GameCamera.instance.FinishForceFollow();
        GameCamera.instance.ignoreCameraBoundsChecking = false;

        SpawnerManager.instance.finishedLoading = true;
		// The smash counter stays disabled until StartActionModePart7.
		CounterThrowBehavior.allowSmashCounter = false;
        // This wait must come before the freeze, because WaitForSeconds counts scaled time and
        // would never finish at a time scale of 0. WaitForEndOfFrame still resumes while time is
        // frozen, so the loops below keep polling.
        yield return new WaitForSeconds(0.3f);   
        Time.timeScale = 0.0f;


        GameUI.instance.ShowTutorialBannerWithText("ENEMY_GLOWS_RED_TAP");

        yield return StartCoroutine(WaitForBannerInputAfterDelay());

        girlWithTarget.ppGirlController.allowInput = true;
        PPGirlSelector.SetActiveGirl(girlWithTarget);
        PPGirlSelector.SetSelectorLocked(true);
        // The swipe-to-dash setting is saved and forced off while the girl counters, then restored
        // after her throw.
        bool originalSwipeToDashSetting = GameSettings.instance.tapToFloat_SwipeToDashMode;
        GameSettings.instance.tapToFloat_SwipeToDashMode = false;

        //Make enemy beatable and start girl counter behavior
        enemyActor.health.MakeUnbeatable(false);
        girlWithTarget.ppGirlController.CounterEnemy(enemyActor);

        bool stayInLoop = true;
        // The loop exits when the girl is in Charge with throwAttack set, or when she has reached
        // ThrowAttack.
        while (stayInLoop)
        {
            if (girlWithTarget.stateMachine.CurrentBehaviorType == AIBehaviorType.Charge)
            {
                var charge = (Charge_Behavior)girlWithTarget.stateMachine.GetBehavior(AIBehaviorType.Charge);
                if (charge.throwAttack) { stayInLoop = false; }
            }

            if (girlWithTarget.stateMachine.CurrentBehaviorType == AIBehaviorType.ThrowAttack)
            {
                stayInLoop = false;
            }

            yield return new WaitForEndOfFrame();
        }

        girlWithTarget.ppGirlController.allowInput = false;
        GameSettings.instance.tapToFloat_SwipeToDashMode = originalSwipeToDashSetting;

        Time.timeScale = 1.0f;

        enemyPointer.SetActive(false);
        GameUI.instance.HideTutorialBanner();

        // The grid cells of the countered enemy and of the original target are stored in class
        // fields.
        counteredEnemyPoint = GameGrid.instance.grid.WorldToGridPosition(enemyObject.transform.position);
        otherEnemyPoint = GameGrid.instance.grid.WorldToGridPosition(originalEnemy.position);

        // The checkmark is a child of the enemy. The null check before Destroy covers the case
        // where it was already destroyed along with that enemy during the one-second wait.
        GameObject checkmarkEnemy1 = Instantiate(Resources.Load("Prefabs/GUI/checkmark") as GameObject);
        checkmarkEnemy1.transform.parent = enemyObject.transform;
        checkmarkEnemy1.transform.localPosition = new Vector3(0, 100, 10);
        checkmarkEnemy1.transform.localScale = new Vector3(1, 1, 1);
        checkmarkEnemy1.transform.localEulerAngles = Vector3.zero;
        
        CheckMark checkMark1 = checkmarkEnemy1.GetComponent<CheckMark>();
        checkMark1.animator.Play("checkmark_single");
        
        PlayCompleteTaskSound();
		
		if (enemyHealthBar1 != null) {
			enemyHealthBar1.gameObject.GetComponent<Renderer>().enabled = true;
		}

        //Revert all enemies back to normal health requirement
        foreach (GameObject enemyobject in SpawnerManager.instance.enemies)
        {
            enemyobject.GetComponent<EnemyActor>().health.MakeUnbeatable(false);
        }

        enemyMadeUnbeatable.GetComponent<EnemyActor>().health.MakeUnbeatable(false);

        SetTutorial(Tutorial.Step.part_1_14a);
        yield return new WaitForSeconds(1.0f);

        if (checkmarkEnemy1 != null) { Destroy(checkmarkEnemy1) ;}
       
    }



    /// <summary>
    /// Coroutine for the counter-swipe step, driven by the currently selected girl.
    /// </summary>
    IEnumerator StartActionModePart7()
    {
        yield return new WaitForEndOfFrame();

        GameUI.instance.counterSwipe.SetActive(true);
        PPGirlController.allowSwipeMovement = true;

        // Blossom waits for the uppercut anticipation clip. Every other girl waits for the
        // smashdown one, which is also the default.
        var animationClip = "smashdown_anticipation";
        var ppGirl = PPGirlSelector.CurrentlySelectedGirl;
        if (ppGirl.characterName == CharacterName.Blossom)
        {
            animationClip = "uppercut_anticipation";
        }
        else if (ppGirl.characterName == CharacterName.Bubbles)
        {
            animationClip = "smashdown_anticipation";
        }
        else if (ppGirl.characterName == CharacterName.Buttercup)
        {
            animationClip = "smashdown_anticipation";
        }

        // Ensure PPGirl is in the correct position before slow-mo
        while (!ppGirl.animationController.currentClip.name.Equals(animationClip))
        {
            yield return new WaitForEndOfFrame();
        }

        // This short wait happens before the slowdown, since a WaitForSeconds at the near-zero
        // scale below would take far longer in real time.
        yield return new WaitForSeconds(.1f);

        Time.timeScale = 0.00001f;
        CounterThrowBehavior.paused = true;

        //--waiting until the player swipes these girls--//------
        bool stayingInLoop = true;
        while (stayingInLoop)
        {
            // The behavior is fetched again each frame until its targetThrown flag is set.
            var counterThrow = (CounterThrowBehavior)ppGirl.stateMachine.GetBehavior(AIBehaviorType.ThrowAttack);

            if (counterThrow.targetThrown)
            {
                stayingInLoop = false;
            }

            yield return new WaitForEndOfFrame();
        }

        GameUI.instance.counterSwipe.SetActive(false);
        CounterThrowBehavior.paused = false;
        ppGirl.ppGirlController.allowInput = true;
        PPGirlSelector.SetSelectorLocked(false);
        Time.timeScale = 1.0f;
        // Control, the selector and normal time are restored together once the throw lands.
        inputDirty = false;

        // Undoes the auto-attack suppression from StartActionModePart6 for every girl.
        foreach (PPGirl ppgirl in SpawnerManager.instance.PPGirlsObjs)
        {
           ppgirl.ignoreAutoAttack = false;
        }

        CounterThrowBehavior.allowSmashCounter = true;
        //--waiting for all enemies to clear out before moving on--//------
        while (SpawnerManager.instance.enemies.Count > 0)
        {
            yield return new WaitForEndOfFrame();
        }

        SetTutorial(Tutorial.Step.part_1_15a);
       
    }

    #endregion
}
