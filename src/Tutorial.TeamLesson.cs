/*
 * Two tutorial coroutines that teach targeting using spawned Purple enemies that cannot be beaten
 * until each lesson's goal is met. The first spawns one enemy under an arrow pointer and freezes
 * its AI. It then waits until the enemy is hit and more than two girls are attacking at once,
 * makes the enemy beatable and advances to part_1_12a once the enemy leaves the hierarchy. The
 * second clears the IdleBehavior.ignoreUpdate flag that the first sets, so the two must run in
 * that order. It spawns three enemies, toggles a checkmark over each as the girls pick targets
 * until all three girls target different things, then waits until at most one enemy is alive
 * before advancing to part_1_13a.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class Tutorial : MonoBehaviour
{
    /// <summary>
    /// Single-enemy lesson: the player must send every girl at the same monster before it can be
    /// defeated.
    /// </summary>
    IEnumerator StartActionModePart4()
    {
        // Resumes at the end of the frame in which the coroutine started, so the spawn happens
        // after that frame's other work.
        yield return new WaitForEndOfFrame();
        SpawnObject enemy = new SpawnObject();
        enemy.spawnType = SpawnType.Enemy;
        enemy.location = new Vector2(2,5);
        enemy.type = EnemyType.Purple;
        // The enemy comes from a SpawnObject description at grid location (2,5); the returned
        // GameObject is used for every later lookup in this method.
        GameObject enemyObject = SpawnerManager.Create(enemy, true, true);

        // The pointer is parented to the enemy so it follows it. The world point passed below is
        // followed by explicit rotation and local position overrides, which leave the arrow 40
        // units above the enemy and turned -90 degrees.
        GameObject enemyPointer = Instantiate(Resources.Load("Prefabs/GUI/ArrowPointer")) as GameObject;
        enemyPointer.transform.parent = enemyObject.transform;
        enemyPointer.GetComponent<ArrowPointer>().PointToPositionWithText(GameGrid.instance.grid.GridToWorldPosition(new Point(6,2)), string.Empty, false, false, false);
        enemyPointer.GetComponent<ArrowPointer>().sprite.gameObject.transform.parent.localEulerAngles = new Vector3(0,0,0);
        enemyPointer.transform.localEulerAngles = new Vector3(0,0,-90);
        enemyPointer.transform.localPosition = new Vector3(0,40,0);
        // Sorting order 2 on the Character layer puts the arrow in the same render layer as the
        // character sprites.
        enemyPointer.GetComponent<ArrowPointer>().sprite.SortingOrder = 2;
        enemyPointer.GetComponent<ArrowPointer>().sprite.GetComponent<Renderer>().sortingLayerName = "Character";

        // Action-mode AI updates are switched off here, and neither coroutine in this file sets
        // the flag back.
        EnemyAIManager.instance.allowActionModeUpdate = false;

        // The enemy is unbeatable and its health bar renderer is hidden, so it survives any number
        // of hits while the lesson condition is pending.
        enemyObject.GetComponent<EnemyActor>().health.MakeUnbeatable(true);
        HealthBar enemyHealthBar = enemyObject.GetComponent<EnemyActor>().gameObject.GetComponentInChildren<HealthBar>();
        enemyHealthBar.GetComponent<Renderer>().enabled = false;

        // Behaviour is only overridden after the enemy leaves its Spawn behaviour, so the forced
        // switch to Idle below is not made while it is still spawning.
        while(enemyObject.GetComponent<EnemyActor>().stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn)
            yield return new WaitForEndOfFrame();

        
        enemyObject.GetComponent<EnemyActor>().stateMachine.DisableAllBehavior();
        enemyObject.GetComponent<EnemyActor>().stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
        // A static flag shared across all idle enemies; StartActionModePart5 clears it as its
        // first step.
        IdleBehavior.ignoreUpdate = true;
        
        GameUI.instance.ShowTutorialBannerWithText("SEND_ALL_GIRLS_SAME_MONSTER", false, default(Vector3));

        // Polls once per frame until the enemy's state machine reports Hurt, that is, until it
        // takes a hit; the pointer is removed after that.
        while(enemyObject.GetComponent<EnemyActor>().stateMachine.CurrentBehaviorType != AIBehaviorType.Hurt)
            yield return new WaitForEndOfFrame();

        Destroy(enemyPointer);

        
        bool keepInLoop = true;

        // The attack count is rebuilt from zero on every pass, so the condition must hold within a
        // single frame. For example, two girls attacking gives count 2 and the loop continues,
        // while three attacking gives 3 and it ends.
        while(keepInLoop)
        {
            int count = 0;
            for(int i = 0; i < SpawnerManager.instance.PPGirlsObjs.Length; ++i)
            {
                if(SpawnerManager.instance.PPGirlsObjs[i].stateMachine.CurrentBehaviorType == AIBehaviorType.Attack)
                {
                    count++;
                }
            }

            if(count > 2)
            {
                keepInLoop = false;
            }

            yield return new WaitForEndOfFrame();
        }
    

        // Once the goal is met, the banner is hidden, the enemy becomes beatable again and its
        // health bar is shown and faded in.
        GameUI.instance.HideTutorialBanner();

        enemyObject.GetComponent<EnemyActor>().health.MakeUnbeatable(false);
        enemyHealthBar.GetComponent<Renderer>().enabled = true;
        enemyHealthBar.FadeBar(true, false);

        // The checkmark is a child 100 units above the enemy with z 10, reset to unit scale and no
        // rotation, and plays its single-check animation.
        GameObject checkmarkEnemy1 = Instantiate(Resources.Load("Prefabs/GUI/checkmark") as GameObject);
        checkmarkEnemy1.transform.parent = enemyObject.transform;
        checkmarkEnemy1.transform.localPosition = new Vector3(0,100, 10);
        checkmarkEnemy1.transform.localScale = new Vector3(1,1,1);
        checkmarkEnemy1.transform.localEulerAngles = Vector3.zero;
        checkmarkEnemy1.GetComponent<CheckMark>().animator.Play("checkmark_single");
        PlayCompleteTaskSound();

        // Waits until the enemy object is no longer active in the hierarchy; the checkmark is then
        // destroyed only if it still exists.
        while(enemyObject.activeInHierarchy)
            yield return new WaitForEndOfFrame();

        if(checkmarkEnemy1 != null)
            Destroy(checkmarkEnemy1);

        SetTutorial(Step.part_1_12a);
    }

    /// <summary>
    /// Three-enemy lesson: each girl must be sent to a different monster, then the enemies can be
    /// fought until only one remains.
    /// </summary>
    IEnumerator StartActionModePart5()
    {
        yield return new WaitForEndOfFrame();
        // Re-enables idle updates that StartActionModePart4 suspended, before the new enemies
        // spawn and go idle.
        IdleBehavior.ignoreUpdate = false;
        SpawnObject enemy = new SpawnObject();
        enemy.spawnType = SpawnType.Enemy;
        enemy.location = new Vector2(2,1);
        enemy.type = EnemyType.Purple;
        // Three enemies are created at (2,1), (5,4) and (2,8). Each is made unbeatable with its
        // health bar hidden, as in the single-enemy lesson.
        GameObject enemyObject1 = SpawnerManager.Create(enemy, true, true);

        EnemyActor enemyActor1 = enemyObject1.GetComponent<EnemyActor>();
        enemyActor1.health.MakeUnbeatable(true);
        HealthBar enemyHealthBar1 = enemyObject1.GetComponent<EnemyActor>().gameObject.GetComponentInChildren<HealthBar>();
        enemyHealthBar1.GetComponent<Renderer>().enabled = false;

        SpawnObject enemy2 = new SpawnObject();
        enemy2.spawnType = SpawnType.Enemy;
        enemy2.location = new Vector2(5,4);
        enemy2.type = EnemyType.Purple;
        GameObject enemyObject2 = SpawnerManager.Create(enemy2, true, true);

        EnemyActor enemyActor2 = enemyObject2.GetComponent<EnemyActor>();
        enemyActor2.health.MakeUnbeatable(true);
        HealthBar enemyHealthBar2 = enemyObject2.GetComponent<EnemyActor>().gameObject.GetComponentInChildren<HealthBar>();
        enemyHealthBar2.GetComponent<Renderer>().enabled = false;

        SpawnObject enemy3 = new SpawnObject();
        enemy3.spawnType = SpawnType.Enemy;
        enemy3.location = new Vector2(2,8);
        enemy3.type = EnemyType.Purple;
        GameObject enemyObject3 = SpawnerManager.Create(enemy3, true, true);

        EnemyActor enemyActor3 = enemyObject3.GetComponent<EnemyActor>();
        enemyActor3.health.MakeUnbeatable(true);
        HealthBar enemyHealthBar3 = enemyObject3.GetComponent<EnemyActor>().gameObject.GetComponentInChildren<HealthBar>();
        enemyHealthBar3.GetComponent<Renderer>().enabled = false;

        GameUI.instance.ShowTutorialBannerWithText("SEND_GIRL_DIFFERENT_MONSTER", false, default(Vector3));
    
        // Each enemy gets its own checkmark child, built with the same offset and scale as before
        // but left inactive until a girl targets that enemy.
        GameObject checkmarkEnemy1 = Instantiate(Resources.Load("Prefabs/GUI/checkmark") as GameObject);
        checkmarkEnemy1.transform.parent = enemyObject1.transform;
        checkmarkEnemy1.transform.localPosition = new Vector3(0,100, 10);
        checkmarkEnemy1.transform.localScale = new Vector3(1,1,1);
        checkmarkEnemy1.transform.localEulerAngles = Vector3.zero;
        checkmarkEnemy1.SetActive(false);

        GameObject checkmarkEnemy2 = Instantiate(Resources.Load("Prefabs/GUI/checkmark") as GameObject);
        checkmarkEnemy2.transform.parent = enemyObject2.transform;
        checkmarkEnemy2.transform.localPosition = new Vector3(0,100, 10);
        checkmarkEnemy2.transform.localScale = new Vector3(1,1,1);
        checkmarkEnemy2.transform.localEulerAngles = Vector3.zero;
        checkmarkEnemy2.SetActive(false);

        GameObject checkmarkEnemy3 = Instantiate(Resources.Load("Prefabs/GUI/checkmark") as GameObject);
        checkmarkEnemy3.transform.parent = enemyObject3.transform;
        checkmarkEnemy3.transform.localPosition = new Vector3(0,100, 10);
        checkmarkEnemy3.transform.localScale = new Vector3(1,1,1);
        checkmarkEnemy3.transform.localEulerAngles = Vector3.zero;
        checkmarkEnemy3.SetActive(false);

        PPGirl blossom = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Blossom);
        PPGirl bubbles = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Bubbles);
        PPGirl buttercup = SpawnerManager.instance.GetPPGirlNamed(CharacterName.Buttercup);
        bool stayInLoop = true;

        // Clearing previousTarget means only targets chosen from this point on count toward the
        // lesson.
        blossom.ppGirlController.previousTarget = null;
        bubbles.ppGirlController.previousTarget = null;
        buttercup.ppGirlController.previousTarget = null;

        // All per-frame state is declared inside the loop, so targets, shown checkmarks and
        // targeted flags are recomputed from scratch each frame.
        while(stayInLoop)
        {
            Transform blossomTarget = blossom.ppGirlController.previousTarget;
            Transform bubblesTarget = bubbles.ppGirlController.previousTarget;
            Transform buttercupTarget = buttercup.ppGirlController.previousTarget;

            // Each of these holds the checkmark that the matching girl switched on during this
            // frame. It stays null if her enemy's checkmark was already active, for example from
            // an earlier frame or from a girl checked before her in this pass.
            GameObject blossomEnemyCheckmark = null;
            GameObject bubblesEnemyCheckmark = null;
            GameObject buttercupEnemyCheckmark = null;

            bool enemy1targeted = false;
            bool enemy2targeted = false;
            bool enemy3targeted = false;

            // For each girl in turn (Blossom, then Bubbles, then Buttercup), the enemy she targets
            // is marked as targeted and its checkmark is shown with the intro animation if it was
            // hidden.
            if(blossomTarget != null)
            {
                if(blossomTarget == enemyObject1.transform)
                {
                    enemy1targeted = true;
                    if(!checkmarkEnemy1.activeSelf)
                    {
                        checkmarkEnemy1.SetActive(true);
                        checkmarkEnemy1.GetComponent<CheckMark>().animator.Play("checkmark_checked_intro");
                        blossomEnemyCheckmark = checkmarkEnemy1;
                    }
                }

                if(blossomTarget == enemyObject2.transform)
                {
                    enemy2targeted = true;
                    if(!checkmarkEnemy2.activeSelf)
                    {
                        checkmarkEnemy2.SetActive(true);
                        checkmarkEnemy2.GetComponent<CheckMark>().animator.Play("checkmark_checked_intro");
                        blossomEnemyCheckmark = checkmarkEnemy2;
                    }
                }

                if(blossomTarget == enemyObject3.transform)
                {
                    enemy3targeted = true;
                    if(!checkmarkEnemy3.activeSelf)
                    {
                        checkmarkEnemy3.SetActive(true);
                        checkmarkEnemy3.GetComponent<CheckMark>().animator.Play("checkmark_checked_intro");
                        blossomEnemyCheckmark = checkmarkEnemy3;
                    }
                }
            }

            if(bubblesTarget != null)
            {
                if(bubblesTarget == enemyObject1.transform)
                {
                    enemy1targeted = true;
                    if(!checkmarkEnemy1.activeSelf)
                    {
                        checkmarkEnemy1.SetActive(true);
                        checkmarkEnemy1.GetComponent<CheckMark>().animator.Play("checkmark_checked_intro");
                        bubblesEnemyCheckmark = checkmarkEnemy1;
                    }
                }

                if(bubblesTarget == enemyObject2.transform)
                {
                    enemy2targeted = true;
                    if(!checkmarkEnemy2.activeSelf)
                    {
                        checkmarkEnemy2.SetActive(true);
                        checkmarkEnemy2.GetComponent<CheckMark>().animator.Play("checkmark_checked_intro");
                        bubblesEnemyCheckmark = checkmarkEnemy2;
                    }
                }

                if(bubblesTarget == enemyObject3.transform)
                {
                    enemy3targeted = true;
                    if(!checkmarkEnemy3.activeSelf)
                    {
                        checkmarkEnemy3.SetActive(true);
                        checkmarkEnemy3.GetComponent<CheckMark>().animator.Play("checkmark_checked_intro");
                        bubblesEnemyCheckmark = checkmarkEnemy3;
                    }
                }
            }

            if(buttercupTarget != null)
            {
                if(buttercupTarget == enemyObject1.transform)
                {
                    enemy1targeted = true;
                    if(!checkmarkEnemy1.activeSelf)
                    {
                        checkmarkEnemy1.SetActive(true);
                        checkmarkEnemy1.GetComponent<CheckMark>().animator.Play("checkmark_checked_intro");
                        buttercupEnemyCheckmark = checkmarkEnemy1;
                    }
                }

                if(buttercupTarget == enemyObject2.transform)
                {
                    enemy2targeted = true;
                    if(!checkmarkEnemy2.activeSelf)
                    {
                        checkmarkEnemy2.SetActive(true);
                        checkmarkEnemy2.GetComponent<CheckMark>().animator.Play("checkmark_checked_intro");
                        buttercupEnemyCheckmark = checkmarkEnemy2;
                    }
                }

                if(buttercupTarget == enemyObject3.transform)
                {
                    enemy3targeted = true;
                    if(!checkmarkEnemy3.activeSelf)
                    {
                        checkmarkEnemy3.SetActive(true);
                        checkmarkEnemy3.GetComponent<CheckMark>().animator.Play("checkmark_checked_intro");
                        buttercupEnemyCheckmark = checkmarkEnemy3;
                    }
                }
            }

            // A checkmark whose enemy no girl targets this frame is hidden, which clears the mark
            // when a girl switches to another enemy.
            if(!enemy1targeted)
            {
                checkmarkEnemy1.SetActive(false);
            }

            if(!enemy2targeted)
            {
                checkmarkEnemy2.SetActive(false);
            }

            if(!enemy3targeted)
            {
                checkmarkEnemy3.SetActive(false);
            }

            //-deactivation

            if(blossomTarget != null)
            {
                // A checkmark switched on this frame is hidden again when its girl shares her
                // target with another girl. For example, if Blossom and Bubbles both pick enemy 1
                // in one frame, Blossom's pass shows checkmark 1 and records it, Bubbles sees it
                // active and records nothing, and Blossom's shared-target check hides it.
                if(blossomTarget == bubblesTarget)
                {
                    if(blossomEnemyCheckmark != null)
                        blossomEnemyCheckmark.SetActive(false);
                }

                if(blossomTarget == buttercupTarget)
                {
                    if(blossomEnemyCheckmark != null)
                        blossomEnemyCheckmark.SetActive(false);
                }
            }

            if(bubblesTarget != null)
            {
                if(bubblesTarget == blossomTarget)
                {
                    if(bubblesEnemyCheckmark != null)
                        bubblesEnemyCheckmark.SetActive(false);
                }

                if(bubblesTarget == buttercupTarget)
                {
                    if(bubblesEnemyCheckmark != null)
                        bubblesEnemyCheckmark.SetActive(false);
                }
            }

            if(buttercupTarget != null)
            {
                if(buttercupTarget == blossomTarget)
                {
                    if(buttercupEnemyCheckmark != null)
                        buttercupEnemyCheckmark.SetActive(false);
                }

                if(buttercupTarget == bubblesTarget)
                {
                    if(buttercupEnemyCheckmark != null)
                        buttercupEnemyCheckmark.SetActive(false);
                }
            }

            // The lesson ends when all three girls have a target and the three targets are
            // pairwise different.
            if(blossomTarget != null && bubblesTarget != null && buttercupTarget != null &&
                blossomTarget != bubblesTarget && blossomTarget != buttercupTarget && bubblesTarget != buttercupTarget)
            {
                stayInLoop = false;
            }

            yield return new WaitForEndOfFrame();
        }

        // After the success sound and a one-second pause, every enemy's health is set to 25 and
        // the checkmarks are removed.
        PlayCompleteTaskSound();
        yield return new WaitForSeconds(1f);

        enemyActor1.health.SetHealth(25);
        enemyActor2.health.SetHealth(25);
        enemyActor3.health.SetHealth(25);

        Destroy(checkmarkEnemy1);
        Destroy(checkmarkEnemy2);
        Destroy(checkmarkEnemy3);

        // The enemies become beatable and their health bars are shown and faded in, so the player
        // can now defeat them.
        enemyActor1.health.MakeUnbeatable(false);
        enemyActor2.health.MakeUnbeatable(false);
        enemyActor3.health.MakeUnbeatable(false);
        enemyHealthBar1.GetComponent<Renderer>().enabled = true;
        enemyHealthBar2.GetComponent<Renderer>().enabled = true;
        enemyHealthBar3.GetComponent<Renderer>().enabled = true;

        enemyHealthBar1.FadeBar(true, false);
        enemyHealthBar2.FadeBar(true, false);
        enemyHealthBar3.FadeBar(true, false);

        // Starting at 3 makes the loop run at least once. Each pass counts enemies that still
        // exist, are not dead and are active. For example, after two kills the count is 1 and the
        // loop exits, so the last enemy need not be killed.
        int aliveCount = 3;
        while(aliveCount > 1)
        {
            aliveCount = 0;
            if(enemyObject1 != null)
            {
                if(!enemyActor1.isDead && enemyObject1.activeInHierarchy)
                    aliveCount++;
            }

            if(enemyObject2 != null)
            {
                if(!enemyActor2.isDead && enemyObject2.activeInHierarchy)
                    aliveCount++;
            }

            if(enemyObject3 != null)
            {
                if(!enemyActor3.isDead && enemyObject3.activeInHierarchy)
                    aliveCount++;
            }

            yield return new WaitForEndOfFrame();
        } 
        
        // Hides the banner, plays the completion sound and moves the tutorial to part_1_13a.
        GameUI.instance.HideTutorialBanner();
        
        PlayCompleteTaskSound();
        
        SetTutorial(Step.part_1_13a);
    }
}
