/*
 * Runs a puzzle-mode special ability that flies the actor between random points over the grid
 * while regrouping every enemy by type into consecutive grid cells. Enter starts the intro
 * animation and cooldown, or drops straight back to idle if the ability is still cooling down.
 * When the intro finishes, its handler builds the flight tween and starts the enemy shuffle. The
 * tween's last callback stops the looping sound, restores danger tiles and the selector, then
 * plays a transition whose completion returns the actor to idle. While flying, Update tilts the
 * sprite toward its direction of travel using previousPosition, which Enter seeds.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using System.Linq;

public class OrganizerSpecialAttack_Puzzle : StateSpecialAbility {

	Actor actor;
	bool flying = false;
	AudioSource loopingSound;
    Vector3 previousPosition;
    /// <summary>
    /// Overwritten with steps * timePerMove (40 * 0.1 = 4 seconds) before any enemy is scheduled,
    /// so the initial 3 is not used by SendEnemiesToPos.
    /// </summary>
    float organizerDuration = 3f;
	List<EnemyActor> enemiesList = new List<EnemyActor>();
	List<EnemyType> colorList = new List<EnemyType>();

	public OrganizerSpecialAttack_Puzzle(Actor actor) {
		this.actor = actor;
		cooldownTurns = 5;
		cooldownDuration = 30f;
	}

	public override void Enter(params object[] args) {

		// args[0] must be the SpecialAbilityButton that triggered the ability.
		if (!onCooldown) {
			button = (SpecialAbilityButton)args[0];
			PuzzleModeController.AddNonIdleState (this);

            actor.animationController.Play("organizer_intro", true);
            // The handler unsubscribes itself on its first call, so it runs once per use.
            actor.animationController.animator.AnimationComplete += HandleTransitionComplete;

            previousPosition = actor.transform.position;

            GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_blossom_organizer", GFAudioManager.SFX_GROUP);

            // Recomputed on every use from the player's data, replacing the constructor's 5, and
            // set before StartCooldown is called.
            cooldownTurns = Player.instance.GetAdjustedCooldownTurnsForPPGirlAbility(((PPGirl)actor).characterName, SpecialAbilityType.Organizer);
            StartCooldown () ;
			PuzzleModeController.instance.HideDottedLines ();

            PPGirlSelector.SetSelectorLocked(true);
            PPGirlSelector.SetSelectorVisible(false);
		} else {
            actor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
        }
	}

    private void HandleTransitionComplete(AEAnimator obj) {
        actor.animationController.animator.AnimationComplete -= HandleTransitionComplete;

        actor.animationController.Play("organizer_anticipation", true);

        // Danger tiles are all cleared here and put back only for alerted enemies in
        // FinishOrganizeAnimation.
        GameGrid.instance.RemoveAllTilesAsDangerous(true);

        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_blossom_organizer_intro", GFAudioManager.SFX_GROUP);

        flying = true;
        int steps = 40;
        float timePerMove = 0.1f;
        organizerDuration = steps * timePerMove;

        GameGrid grid = GameGrid.instance;

        Vector2[] randomPositions = new Vector2[steps];
        for(int i = 0; i < randomPositions.Length; i++) {
            // x spans from the grid origin to origin plus width; y runs from the origin down to
            // origin minus height.
            randomPositions[i] = new Vector2(UnityEngine.Random.Range(grid.transform.position.x, grid.transform.position.x + grid.width), UnityEngine.Random.Range(grid.transform.position.y, grid.transform.position.y - grid.height));
        }        

        Sequence sequence = DOTween.Sequence();

        for (int i = 0; i < randomPositions.Length; i++) {
            sequence.Append(actor.transform.DOMove(randomPositions[i], timePerMove));
        }

        // A final leg back to homePosition makes the whole flight 41 moves, about 4.1 seconds.
        sequence.Append(actor.transform.DOMove(actor.GetComponent<GameGridObject>().homePosition, timePerMove));
        sequence.AppendCallback(FinishOrganizeAnimation);
        
        // Runs right after the sequence is built, so enemies move while the actor is still flying.
        StartEnemyOrganize();
    }

    private void StartEnemyOrganize() {
        enemiesList.Clear();
        colorList.Clear();

        foreach (var enemyObj in SpawnerManager.instance.enemies) {
            var enemy = enemyObj.GetComponent<EnemyActor>();
            if (enemy != null) {
                enemiesList.Add(enemy);
            }
        }

        foreach (EnemyActor enemy in enemiesList) {
            if (!colorList.Contains(enemy.enemyType)) {
                colorList.Add(enemy.enemyType);
            }
        }

        // Walking colorList in first-seen order groups enemies by type and keeps spawn order
        // within each type, e.g. types A, B, A become A, A, B.
        List <EnemyActor> sortedEnemies = colorList.SelectMany(enemyType => enemiesList.Where(m => m.enemyType == enemyType)).ToList();
        SendEnemiesToPos(sortedEnemies);
    }

    private void SendEnemiesToPos (List<EnemyActor> enemyList) {
        int x = 0; //col
        int y = 0; //row
        int whileCount = 0;

        // In Portrait, filling starts at (0,0) and walks right, wrapping after column 5. In
        // PortraitUpsideDown, it starts at (5,8), walks left and moves up one row on each wrap. In
        // any other orientation x and y never advance, so every enemy targets (0,0).
        DeviceOrientation currentOrientation = ScreenOrientationManager.instance.curOrientation;
        if (currentOrientation == DeviceOrientation.PortraitUpsideDown) {
            x = 5;
            y = 8;
        }

        loopingSound = GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_blossom_organizer_loop", GFAudioManager.SFX_GROUP);
        if (loopingSound != null) {
            loopingSound.loop = true;
        }

        // Staggers departures over the flight, e.g. 4 seconds across 8 enemies gives 0.5 seconds
        // each. With no enemies the loop body never runs.
        float timePerEnemy = organizerDuration / (float)enemyList.Count;

        for (int i = 0; i < enemyList.Count; i++) {
            Point nextPos = new Point(x, y);
            GameGridObject foundAtGridPosition = GameGrid.instance.GetObjectAtGridPosition(nextPos);

            // A cell is used if it is empty or holds another enemy, which the swap exchanges. Any
            // other occupant blocks it.
            if (foundAtGridPosition == null || (foundAtGridPosition != null && foundAtGridPosition.GetComponent<EnemyActor>() != null)) {
                var gameGridObject = enemyList[i].GetComponent<GameGridObject>();

                GameGrid.instance.SwapObjects(gameGridObject.gridPosition, nextPos);

                // Reads homePosition after the swap, so the enemy tweens toward its new cell.
                gameGridObject.transform.DOMove(gameGridObject.homePosition, 0.75f).SetDelay(i * timePerEnemy);
                whileCount = 0;
            } else {
                // On a blocked cell, i-- retries the same enemy at the next cell. After nine
                // consecutive blocked cells, the tenth skips the enemy and leaves it in place.
                whileCount++;
                if (whileCount < 10) {
                    i--;
                }
            }

            // The cursor advances after both placed and blocked attempts.
            if (currentOrientation == DeviceOrientation.Portrait) {
                x++;
                if (x >= 6) {
                    x = 0;
                    y++;
                }
            } else if (currentOrientation == DeviceOrientation.PortraitUpsideDown) {
                x--;
                if (x < 0) {
                    x = 5;
                    y--;
                }
            }
        }
    }

    private void FinishOrganizeAnimation() {
        // Playback may have returned no source, so the sound is stopped only if one exists.
        if (loopingSound != null) {
            loopingSound.loop = false;
            loopingSound.Stop();
        }

        flying = false;

        actor.ResetAnimationControllerRotation ();

        actor.animationController.Play("transition", true);
        actor.animationController.animator.AnimationComplete += HandleFinalAnimationComplete;
        
        // Both kinds of alert state get their danger tiles back after the earlier clear.
        for(int i = 0; i < SpawnerManager.instance.enemies.Count; i++) {
            EnemyActor enemyActor = SpawnerManager.instance.enemies[i].GetComponent<EnemyActor>();
            if(enemyActor.puzzleStateMachine.activeState is EnemyAlert_Behavior_Puzzle) {
                enemyActor.SetDangerTiles(true);
            }

            if (enemyActor.puzzleStateMachine.activeState is EnemyAlertGreen_Behavior_Puzzle) {
                enemyActor.SetDangerTiles(true);
            }
        }

        PuzzleModeController.instance.ShowDottedLinesOnSelectedPPG();

        PPGirlSelector.SetSelectorLocked(false);
        PPGirlSelector.SetSelectorVisible(true);
    }

    private void HandleFinalAnimationComplete(AEAnimator obj) {
        // This is a one-shot subscription, like the intro handler.
        actor.animationController.animator.AnimationComplete -= HandleFinalAnimationComplete;

        actor.animationController.Play("idle_puzzle", true);
        actor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
    }

    public override void Exit() {
        flying = false;
        // Pairs with the AddNonIdleState call in Enter.
        PuzzleModeController.RemoveNonIdleState (this);
    }

	public override void Update() {
        if (flying && previousPosition != actor.transform.position) {

            Vector3 lookVector = actor.transform.position - previousPosition;
            // Atan2 measures the angle from +x, and subtracting 90 aims an upward-facing sprite
            // along the motion. For example, moving right gives -90.
            float rotation = Mathf.Atan2(lookVector.y, lookVector.x) * Mathf.Rad2Deg - 90;
            // The current y rotation is kept, and only z is set.
            actor.animationController.transform.localRotation = Quaternion.Euler(0f, actor.animationController.transform.localRotation.eulerAngles.y, rotation);
            // Updated every frame, so the tilt follows each frame's step rather than the whole
            // path.
            previousPosition = actor.transform.position;
        }
    }
	public override void LateUpdate() {}


}
