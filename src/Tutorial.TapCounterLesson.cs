/*
 * Stages a scripted counter-attack lesson as a coroutine. It stops the three girls, floats them
 * into one row, and spawns three purple enemies two rows below Bubbles. The camera zooms onto the
 * middle enemy, which is then made to attack Buttercup so the player must tap it, and later must
 * follow up with a smashdown. Time scale is dropped to zero or near zero while waiting for input,
 * and progress is tracked through the inputDirty field, which this coroutine only clears and
 * polls. Changed settings are restored afterwards, and enemies are sped up until stage clear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public partial class Tutorial : MonoBehaviour
{
    /// <summary>
    /// Must be started with StartCoroutine on this component, because it nests other coroutines
    /// through StartCoroutine. All three named girls are dereferenced without null checks, so they
    /// must already exist.
    /// </summary>
    private IEnumerator StartActionModePart8()
    {
        yield return new WaitForEndOfFrame();

        // Held false through the staging and set back to true only once the tap prompt appears
        // further down.
        SpawnerManager.instance.finishedLoading = false;

        PPGirlController.allowSwipeMovement = false;

        // Every girl stops auto-attacking during the setup, and each is released again near the
        // end of the lesson.
        foreach (PPGirl ppgirl in SpawnerManager.instance.PPGirlsObjs)
        {
            ppgirl.ignoreAutoAttack = true;
        }

        PPGirl blossom = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom);
        PPGirl bubbles = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles);
        PPGirl buttercup = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup);

        blossom.StopPhysicsMove();
        bubbles.StopPhysicsMove();
        buttercup.StopPhysicsMove();

        blossom.ppGirlController.allowInput = false;
        bubbles.ppGirlController.allowInput = false;
        buttercup.ppGirlController.allowInput = false;

        // The three cells share row 3 and sit two columns apart (3, 5, 7). All three take the
        // currently selected girl's position offset, so they are shifted by the same amount.
        Vector3 movePPGirlPosLeft = GameGrid.instance.grid.GridToWorldPosition(new Point(3, 3));
        Vector3 movePPGirlPosCenter = GameGrid.instance.grid.GridToWorldPosition(new Point(3, 5));
        Vector3 movePPGirlPosRight = GameGrid.instance.grid.GridToWorldPosition(new Point(3, 7));

        GameGridObject gridObject = PPGirlSelector.CurrentlySelectedGirl.gameObject.GetComponent<GameGridObject>();
        movePPGirlPosLeft += new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
        movePPGirlPosCenter += new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
        movePPGirlPosRight += new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);

        // Bubbles goes to the left cell, Buttercup to the center and Blossom to the right. Only
        // Bubbles's arrival is waited on below.
        bubbles.stateMachine.SwitchToBehavior(AIBehaviorType.Move, true, movePPGirlPosLeft, "float");
        blossom.stateMachine.SwitchToBehavior(AIBehaviorType.Move, true, movePPGirlPosRight, "float");
        buttercup.stateMachine.SwitchToBehavior(AIBehaviorType.Move, true, movePPGirlPosCenter, "float");

        // The dialogue runs while the girls float. The loop after it then waits for Bubbles to
        // leave the Move behavior if she has not already.
        yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_INTRO_ACTION_BUBBLE_CLOSE_ONE", GameUI.instance, GameUI.instance.gameObject.transform, 0.0f));

        while (bubbles.stateMachine.CurrentBehaviorType == AIBehaviorType.Move)
        {
            yield return new WaitForEndOfFrame();
        }

        EnemyAIManager.instance.allowActionModeUpdate = false;

        // Bubbles's cell anchors the enemies. If it reads as (3, 3), the enemies spawn at (3, 1),
        // (4, 1) and (2, 1).
        Point bubblesPoint = GameGrid.instance.grid.WorldToGridPosition(bubbles.transform.position);
        // In LandscapeLeft she faces 1, otherwise -1. Buttercup later gets the opposite value.
        bubbles.FacingDirection = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? 1 : -1;
        bubbles.ignoreAutoAttack = true;

        SpawnObject enemy = new SpawnObject();
        enemy.spawnType = SpawnType.Enemy;
        enemy.location = new Vector2(bubblesPoint.x, bubblesPoint.y - 2);
        enemy.type = EnemyType.Purple;
        GameObject enemyObject1 = SpawnerManager.Create(enemy);
        EnemyActor enemyActor1 = enemyObject1.GetComponent<EnemyActor>();

        SpawnObject enemy2 = new SpawnObject();
        enemy2.spawnType = SpawnType.Enemy;
        enemy2.location = new Vector2(bubblesPoint.x + 1, bubblesPoint.y - 2);
        enemy2.type = EnemyType.Purple;
        GameObject enemyObject2 = SpawnerManager.Create(enemy2);
        EnemyActor enemyActor2 = enemyObject2.GetComponent<EnemyActor>();
        // The side enemies have their CounterRange collider switched off and are pushed 10 world
        // units outward, so only the middle enemy can be countered in the first step. The
        // colliders are switched back on after the smashdown.
        enemyObject2.transform.FindChild("CounterRange").gameObject.GetComponent<BoxCollider>().enabled = false;
        enemyObject2.transform.position = new Vector3(enemyObject2.transform.position.x + 10.0f, enemyObject2.transform.position.y, enemyObject2.transform.position.z);

        SpawnObject enemy3 = new SpawnObject();
        enemy3.spawnType = SpawnType.Enemy;
        enemy3.location = new Vector2(bubblesPoint.x - 1, bubblesPoint.y - 2);
        enemy3.type = EnemyType.Purple;
        GameObject enemyObject3 = SpawnerManager.Create(enemy3);
        EnemyActor enemyActor3 = enemyObject3.GetComponent<EnemyActor>();
        enemyObject3.transform.FindChild("CounterRange").gameObject.GetComponent<BoxCollider>().enabled = false;
        enemyObject3.transform.position = new Vector3(enemyObject3.transform.position.x - 10.0f, enemyObject3.transform.position.y, enemyObject3.transform.position.z);

        // Cinematic framing: the meters are hidden and bars are shown. The camera force-follows
        // the middle enemy with auto-zoom and bounds checking off, while both cameras tween their
        // ZoomFactor to 1.3 over one second.
        IdleBehavior.ignoreUpdate = true;
        GameUI.instance.ShowScoreMeter(false);
        ComboMeter.instance.ShowComboMeter(false);
        GameUI.instance.ShowCinemaBars(1.0f);
        GameCamera.instance.ForceFollow(enemyObject1.transform, 3.0f);
        GameCamera.instance.allowAutoZooming = false;
        GameCamera.instance.ignoreCameraBoundsChecking = true;
        DOTween.To(() => GameCamera.instance.cameraTk2d.ZoomFactor, x => GameCamera.instance.cameraTk2d.ZoomFactor = x, 1.3f, 1.0f);
        DOTween.To(() => GameCamera.instance.alwaysBelowCamera.ZoomFactor, x => GameCamera.instance.alwaysBelowCamera.ZoomFactor = x, 1.3f, 1.0f);

        enemyObject1.GetComponent<MovementAnimationHelper>().enabled = false;
        enemyObject2.GetComponent<MovementAnimationHelper>().enabled = false;
        enemyObject3.GetComponent<MovementAnimationHelper>().enabled = false;

        // Only the middle enemy's Spawn behavior is waited on. The helpers are then disabled once
        // more before the enemies are turned toward Bubbles.
        while (enemyActor1.stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn)
        {
            yield return new WaitForEndOfFrame();
        }

        enemyObject1.GetComponent<MovementAnimationHelper>().enabled = false;
        enemyObject2.GetComponent<MovementAnimationHelper>().enabled = false;
        enemyObject3.GetComponent<MovementAnimationHelper>().enabled = false;

        enemyActor1.FacePosition(bubbles.transform.position);
        enemyActor2.FacePosition(bubbles.transform.position);
        enemyActor3.FacePosition(bubbles.transform.position);

        yield return new WaitForSeconds(2.0f);

        buttercup.FacingDirection = ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft ? -1 : 1;

        yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_INTRO_ACTION_BUTTERCUP_LOOKOUT", GameUI.instance, GameUI.instance.gameObject.transform, 0.0f));
        // After Buttercup's line, the UI and camera are returned to normal play. Swipe counters
        // are turned off so the lesson can only be passed with a tap.
        GameUI.instance.ShowScoreMeter(true);
        GameUI.instance.ShowComboMeter();
        GameUI.instance.HideCinemaBars(0.3f, 0.0f);
        GameCamera.instance.allowAutoZooming = true;
        GameCamera.instance.FinishForceFollow();
        GameCamera.instance.ignoreCameraBoundsChecking = false;
        CounterThrowBehavior.allowSwipeCounter = false;
        yield return new WaitForSeconds(0.2f);

        GameUI.instance.ShowTutorialBannerWithText("ENEMY_GLOWS_RED_TAP", false);

        yield return new WaitForSeconds(0.1f);
        // Cancels any pending behavior switch on the middle enemy and forces it straight into an
        // Attack on Buttercup. This is what makes it show its tap prompt.
        enemyActor1.StopDelayedBehaviorSwitch();
        enemyActor1.beingAutoAttacked = true;
        enemyActor1.SetTarget(buttercup.transform);
        object[] parms = { buttercup.transform };
        enemyActor1.stateMachine.SwitchToBehavior(AIBehaviorType.Attack, true, parms);

        // The arrow is parented to the middle enemy and then posed by hand. It is rotated -90
        // degrees and raised 85 local units, and drawn on the Character sorting layer at order 2.
        GameObject enemyPointer = Instantiate(Resources.Load("Prefabs/GUI/ArrowPointer")) as GameObject;
        enemyPointer.transform.parent = enemyObject1.transform;
        enemyPointer.GetComponent<ArrowPointer>().PointToPositionWithText(GameGrid.instance.grid.GridToWorldPosition(new Point(6, 2)), string.Empty, false, false, false);
        enemyPointer.GetComponent<ArrowPointer>().sprite.gameObject.transform.parent.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
        enemyPointer.transform.localEulerAngles = new Vector3(0.0f, 0.0f, -90.0f);
        enemyPointer.transform.localPosition = new Vector3(0.0f, 85.0f, 0.0f);
        enemyPointer.GetComponent<ArrowPointer>().sprite.SortingOrder = 2;
        enemyPointer.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "Character";

        // Bubbles's original smashdown values are saved so they can be written back later. Both
        // Bubbles and Buttercup then get 9999999 damage so their smashdown clears whatever it
        // hits.
        SmashdownBehavior smashDownBubbles = (SmashdownBehavior)bubbles.stateMachine.GetBehavior(AIBehaviorType.SmashdownAttack);
        float originalAreaDamage = smashDownBubbles.areaDamage;
        float originalRange = smashDownBubbles.attackRange;
        float originalTargetDamage = smashDownBubbles.damageToTarget;
        smashDownBubbles.areaDamage = 9999999.0f;
        smashDownBubbles.damageToTarget = 9999999.0f;

        SmashdownBehavior smashDownButterup = (SmashdownBehavior)buttercup.stateMachine.GetBehavior(AIBehaviorType.SmashdownAttack);
        smashDownButterup.areaDamage = 9999999.0f;
        smashDownButterup.damageToTarget = 9999999.0f;

        // Buttercup is made the active girl and the selector is locked, so the player cannot
        // switch away during the lesson.
        PPGirlSelector.SetActiveGirl(buttercup, true);
        PPGirlSelector.SetSelectorLocked(true);

        if (enemyObject1 != null)
        {
            enemyObject1.GetComponent<MovementAnimationHelper>().enabled = true;
        }

        if (enemyObject2 != null)
        {
            enemyObject2.GetComponent<MovementAnimationHelper>().enabled = true;
        }

        if (enemyObject3 != null)
        {
            enemyObject3.GetComponent<MovementAnimationHelper>().enabled = true;
        }

        yield return new WaitForSeconds(0.3f);
        // Waits for the enemy's tap object to become active, then freezes time at scale 0. The
        // waiting loops use WaitForEndOfFrame because it still fires when time is frozen, while
        // WaitForSeconds uses scaled time and would stall at scale 0.
        while (enemyActor1.tapObject.activeSelf == false)
        {
            yield return new WaitForEndOfFrame();
        }

        Time.timeScale = 0.0f;
        SpawnerManager.instance.finishedLoading = true;
        EnemyAIManager.instance.allowActionModeUpdate = true;

        IdleBehavior.ignoreUpdate = false;

        // Swipe-to-dash mode is saved and forced off for the rest of the lesson, then restored
        // before the closing dialogue.
        bool originalSwipeToDashSetting = GameSettings.instance.tapToFloat_SwipeToDashMode;
        GameSettings.instance.tapToFloat_SwipeToDashMode = false;

        // Cleared first so input from before the prompt does not count as the tap.
        inputDirty = false;
        while (inputDirty == false)
        {
            yield return new WaitForEndOfFrame();
        }

        inputDirty = false;
        // On the tap, the counter is triggered directly on the middle enemy. Input is then locked
        // again until the anticipation clip plays.
        buttercup.ppGirlController.CounterEnemy(enemyActor1);
        buttercup.ppGirlController.allowInput = false;

        // Ends once Buttercup is either in a Charge whose throwAttack is set or already in
        // SmashdownAttack.
        bool loop = true;
        while (loop)
        {
            if (buttercup.stateMachine.CurrentBehaviorType == AIBehaviorType.Charge)
            {
                Charge_Behavior charge = (Charge_Behavior)buttercup.stateMachine.GetBehavior(AIBehaviorType.Charge);
                if (charge.throwAttack)
                {
                    loop = false;
                }
            }

            if (buttercup.stateMachine.CurrentBehaviorType == AIBehaviorType.SmashdownAttack)
            {
                loop = false;
            }

            yield return new WaitForEndOfFrame();
        }

        // A checkmark is attached to the middle enemy at local (0, 100, 10) and plays its single
        // animation to mark the first task done.
        GameObject checkmarkEnemy1 = Instantiate(Resources.Load("Prefabs/GUI/checkmark") as GameObject);
        checkmarkEnemy1.transform.parent = enemyObject1.transform;
        checkmarkEnemy1.transform.localPosition = new Vector3(0.0f, 100.0f, 10.0f);
        checkmarkEnemy1.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        checkmarkEnemy1.transform.localEulerAngles = Vector3.zero;
        checkmarkEnemy1.GetComponent<CheckMark>().animator.Play("checkmark_single");

        PlayCompleteTaskSound();

        inputDirty = false;
        // Time resumes and the counter-tap UI is shown for the second step.
        Time.timeScale = 1.0f;
        GameUI.instance.HideTutorialBanner();
        PPGirlController.allowSwipeMovement = true;
        GameUI.instance.counterTap.SetActive(true);

        // Blossom maps to uppercut_anticipation, and every other girl, including the default, to
        // smashdown_anticipation. With the selector locked on Buttercup, this is
        // smashdown_anticipation.
        string animationClip = "smashdown_anticipation";
        if (PPGirlSelector.CurrentlySelectedGirl.characterName == CharacterName.Blossom)
        {
            animationClip = "uppercut_anticipation";
        }
        else if (PPGirlSelector.CurrentlySelectedGirl.characterName == CharacterName.Bubbles)
        {
            animationClip = "smashdown_anticipation";
        }
        else if (PPGirlSelector.CurrentlySelectedGirl.characterName == CharacterName.Buttercup)
        {
            animationClip = "smashdown_anticipation";
        }

        while (PPGirlSelector.CurrentlySelectedGirl.animationController.currentClip.name.Equals(animationClip) == false)
        {
            yield return new WaitForEndOfFrame();
        }

        // Runs at time scale 1, so this is 0.1 real seconds after the clip starts.
        yield return new WaitForSeconds(0.1f);

        blossom.ppGirlController.allowInput = true;
        bubbles.ppGirlController.allowInput = true;
        buttercup.ppGirlController.allowInput = true;

        // A near-freeze rather than a full stop: at this scale one real second advances game time
        // by 0.00001 seconds. Counter throws are also paused while the game waits for the selected
        // girl to enter SmashdownAttack.
        Time.timeScale = 0.00001f;

        CounterThrowBehavior.paused = true;
        enemyPointer.SetActive(false);

        loop = true;
        while (loop)
        {
            if (PPGirlSelector.CurrentlySelectedGirl.stateMachine.CurrentBehaviorType == AIBehaviorType.SmashdownAttack)
            {
                loop = false;
            }

            yield return new WaitForEndOfFrame();
        }

        // With the smashdown under way, the side enemies can be countered again.
        if (enemyActor2 != null)
        {
            enemyObject2.transform.FindChild("CounterRange").gameObject.GetComponent<BoxCollider>().enabled = true;
        }

        if (enemyActor3 != null)
        {
            enemyObject3.transform.FindChild("CounterRange").gameObject.GetComponent<BoxCollider>().enabled = true;
        }

        Time.timeScale = 1.0f;
        GameUI.instance.HideTutorialBanner();

        // Records that the counter tutorial has been completed.
        SaveUtility.SetInt("GAME_TUTORIAL_COUNTER_COMPLETE", 1, false);

        yield return new WaitForSeconds(0.5f);
        // Enemies the smashdown did not remove are force-killed, checking each one for null and
        // for being active first.
        if (enemyActor1 != null && enemyActor1.gameObject.activeInHierarchy)
        {
            enemyActor1.ForceDie();
        }

        if (enemyActor2 != null && enemyActor2.gameObject.activeInHierarchy)
        {
            enemyActor2.ForceDie();
        }

        if (enemyActor3 != null && enemyActor3.gameObject.activeInHierarchy)
        {
            enemyActor3.ForceDie();
        }

        yield return new WaitForSeconds(0.5f);

        if (checkmarkEnemy1 != null)
        {
            Destroy(checkmarkEnemy1);
        }

        // Clears the enemy list after the lesson enemies have been killed, before the restore
        // steps that follow.
        SpawnerManager.instance.enemies.Clear();

        // The restore steps undo what the lesson changed: the dash mode, the counter-throw pause
        // and swipe flag, the counter-tap UI, the selector lock and every girl's auto-attack.
        GameSettings.instance.tapToFloat_SwipeToDashMode = originalSwipeToDashSetting;
        CounterThrowBehavior.paused = false;
        inputDirty = false;
        CounterThrowBehavior.allowSwipeCounter = true;
        bubbles.ignoreAutoAttack = false;
        GameUI.instance.counterTap.SetActive(false);
        PPGirlSelector.SetSelectorLocked(false);

        foreach (PPGirl ppgirl in SpawnerManager.instance.PPGirlsObjs)
        {
            ppgirl.ignoreAutoAttack = false;
        }

        yield return StartCoroutine(DialogueSystem.Play("TUTORIAL_INTRO_ACTION_BUTTERCUP_GOTYOURBACK", GameUI.instance, GameUI.instance.gameObject.transform, 0.0f));

        // The damage and range values saved from Bubbles are written to both smashdown behaviors.
        smashDownBubbles.areaDamage = originalAreaDamage;
        smashDownBubbles.attackRange = originalRange;
        smashDownBubbles.damageToTarget = originalTargetDamage;
        smashDownButterup.areaDamage = originalAreaDamage;
        smashDownButterup.attackRange = originalRange;
        smashDownButterup.damageToTarget = originalTargetDamage;
        SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).ignoreSuperComboAttack = false;
        SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles).ignoreSuperComboAttack = false;
        SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup).ignoreSuperComboAttack = false;

        // Turns on charge attacks, spawning, the progress bar and double tap for all three girls
        // as the stage continues in normal play.
        PPGirlController.allowChargeAttack = true;
        SpawnerManager.instance.allowSpawning = true;

        ProgressBar.instance.ShowProgressBar();

        SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom).ppGirlController.allowDoubleTap = true;
        SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles).ppGirlController.allowDoubleTap = true;
        SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup).ppGirlController.allowDoubleTap = true;

        // Until the stage-clear sequence has played, every listed enemy's MoveToTarget and Attack
        // speeds are set to 108 each frame. This includes enemies spawned later. Each enemy must
        // carry an EnemyActor with those behaviors of those types, or the casts throw.
        while (SpawnerManager.instance.playedStageClear == false)
        {
            for (int i = 0; i < SpawnerManager.instance.enemies.Count; i++)
            {
                ((MoveToTargetBehavior)SpawnerManager.instance.enemies[i].GetComponent<EnemyActor>().stateMachine.GetBehavior(AIBehaviorType.MoveToTarget)).moveSpeed = 108.0f;
                ((MeleeAttackBehavior)SpawnerManager.instance.enemies[i].GetComponent<EnemyActor>().stateMachine.GetBehavior(AIBehaviorType.Attack)).moveSpeed = 108.0f;
            }

            yield return new WaitForEndOfFrame();
        }

        // After the stage clear, the selector is locked and hidden. On stage 01_01 only, the girls
        // float back to the same three cells used at the start, using the offset of whichever girl
        // is selected now.
        PPGirlSelector.SetSelectorLocked(true);
        PPGirlSelector.SetSelectorVisible(false);

        if (SpawnerManager.stageID == Stage.ID_01_01)
        {
            movePPGirlPosLeft = GameGrid.instance.grid.GridToWorldPosition(new Point(3, 3));
            movePPGirlPosCenter = GameGrid.instance.grid.GridToWorldPosition(new Point(3, 5));
            movePPGirlPosRight = GameGrid.instance.grid.GridToWorldPosition(new Point(3, 7));

            gridObject = PPGirlSelector.CurrentlySelectedGirl.gameObject.GetComponent<GameGridObject>();
            movePPGirlPosLeft += new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
            movePPGirlPosCenter += new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);
            movePPGirlPosRight += new Vector3(gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x, gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);

            bubbles.stateMachine.SwitchToBehavior(AIBehaviorType.Move, true, movePPGirlPosLeft, "float");
            blossom.stateMachine.SwitchToBehavior(AIBehaviorType.Move, true, movePPGirlPosRight, "float");
            buttercup.stateMachine.SwitchToBehavior(AIBehaviorType.Move, true, movePPGirlPosCenter, "float");
        }
    }

    /// <summary>
    /// Returns the first girl whose position maps to the given grid cell, compared with Equals, or
    /// null when no girl stands there.
    /// </summary>
    private PPGirl PPGirlAtGridPoint(Point point)
    {
        foreach (PPGirl girl in SpawnerManager.instance.PPGirlsObjs)
        {
            Point p = GameGrid.instance.grid.WorldToGridPosition(girl.transform.position);

            if (p.Equals(point))
            {
                return girl;
            }
        }

        return null;
    }
}
