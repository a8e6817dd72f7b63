/*
 * Drives an enemy that, in puzzle mode, threatens every tile in its own row and column and dashes
 * along that line at a living player. Awake registers the moving, alert and dash puzzle states,
 * which the other methods switch to. AlertEnemy stores the found player's position in
 * ppgPuzzleTargetPos, and StartAttack_PuzzleMode later turns that position into the dash
 * direction, so the alert should come before the attack. A game-mode change waits for the end of
 * the frame and the length of the "Transition" clip before it hands off to BehaviorModeTransition.
 * On death it awards score, combo effects and achievements, except when destroyedBySuicide is set.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class EnemyGreenActor : EnemyActor
{
    /// <summary>
    /// Stored by SpawnSetUp; no other code in this class reads it.
    /// </summary>
    public enum MoveType
    {
        None = 0,
        Up,
        Down,
        Left,
        Right,
        UpLeft,
        UpRight,
        DownLeft,
        DownRight
    }

    /// <summary>
    /// Handed to the dash puzzle behavior when Awake builds it, so it needs its value before Awake
    /// runs.
    /// </summary>
    public DamageInfo puzzleDashAttackDamageInfo;

    public MoveType moveType { get; set; }
    /// <summary>
    /// Cleared in OnEnable; when true, Die skips the combo effect, score, achievements and score
    /// popup.
    /// </summary>
    public bool destroyedBySuicide { get; set; }

    /// <summary>
    /// World position of the last player that AlertEnemy found; it starts at the origin and keeps
    /// its old value when no player is found.
    /// </summary>
    Vector3 ppgPuzzleTargetPos = new Vector3();

    /// <summary>
    /// Reused by each SetDangerTiles(true) call, which clears it first.
    /// </summary>
    List<GameGridTileData> dangerousTiles = new List<GameGridTileData>();

	protected override void Awake()
	{
		base.Awake();

		//Puzzle behaviors
		_puzzleStateMachine.AddState (PPGirlAIStateNames.MOVING, new MoveToGridPosGreenBehavior (this));
		_puzzleStateMachine.AddState (PPGirlAIStateNames.ALERT, new EnemyAlertGreen_Behavior_Puzzle (this));
		_puzzleStateMachine.AddState (PPGirlAIStateNames.ATTACKING, new DashAttack_Behavior_Puzzle (this, puzzleDashAttackDamageInfo));
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// Reset on every enable, so an enemy reused from the pool does not keep the flag from its
		// previous life.
		destroyedBySuicide = false;
	}
    //This is called when the green spawns
    public void SpawnSetUp(MoveType newMoveType)
    {
        moveType = newMoveType;
    }

    protected override void HandleGameModeChanged(GameMode newGameMode)
    {
        // Stopped by name because it is started by name; this way only the latest mode change
        // runs.
        StopCoroutine("DelayedGameModeChanged");

        // Unity cannot start a coroutine on an inactive GameObject, so an inactive enemy skips the
        // transition.
        if (gameObject.activeInHierarchy)
			StartCoroutine("DelayedGameModeChanged", newGameMode);
    }

    IEnumerator DelayedGameModeChanged(GameMode newGameMode)
    {
        //We wait for the end of this frame, otherwise we'll have a flicker effect when the AI becomes inActive
        yield return new WaitForEndOfFrame();

        // While fusing, or while an active exit behavior runs in action mode, the pending action
        // is cancelled and the current behavior is left alone.
        if(InFusionProcess || (stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage && GameModeManager.instance.gameMode == GameMode.Action && stateMachine.CurrentBehavior.isActive))
        {
            CancelChosenToAct();
            yield break;
        }

        // Both state machines and physics movement are stopped before the transition clip plays.
        stateMachine.DisableAllBehavior();
        puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL, new object[0]);

        StopPhysicsMove();

        //Play the transition animation here
        if(!isDead)
        {
            animationController.PlayFromFrame("Transition", 0, true);
            animationController.AddToQueue((newGameMode == GameMode.Puzzle)? "Idle" : "Idle");
        }

        float timer = 0.0f;
        // Counts scaled frame time until the "Transition" clip's duration has passed; for example,
        // a 0.5 s clip at 60 fps takes about 30 frames.
        while (timer < animationController.GetClipByName("Transition").animation.duration)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        // BehaviorModeTransition is skipped while the puzzle machine is in any of these seven
        // states.
        if(!_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MATCH) && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MATCH_BEAM) && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.CHECK_MATCH)
            && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.ALERT) && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.THROWN) && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.THROWN_LOOP)
            && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.BUMP))
        {
            BehaviorModeTransition();
        }
    }

    /// <summary>
    /// The actor is hurt only when it is not dizzy or thrown; during a charge attack, only
    /// Smashdown, Laser or SuperCombo damage interrupts it. CanBeCountered always returns false
    /// here, so that inner check never blocks.
    /// </summary>
    protected override void DamageTaken(DamageInfo damageInfo)
    {
        //Cancel the delayed game mode transition is it is waiting to happen
        StopCoroutine("DelayedGameModeChanged");

        if(stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy && stateMachine.CurrentBehaviorType != AIBehaviorType.Thrown)
        {
            if(stateMachine.CurrentBehaviorType != AIBehaviorType.ChargeAttack || damageInfo.damageType == DamageType.Smashdown || damageInfo.damageType == DamageType.Laser || damageInfo.damageType == DamageType.SuperCombo)
            {
                if(!CanBeCountered())
                    stateMachine.SwitchToBehavior(AIBehaviorType.Hurt, true, damageInfo);
            }
        }
    }

    //Only alert when say they're in range
    public override void ChosenToAct()
    {
        if (isLockedOut)
            return;

        GameMode gameMode = GameModeManager.instance.gameMode;

        // Action mode is ignored entirely; in puzzle mode the actor acts only once it has left its
        // spawn states.
        if (gameMode == GameMode.Puzzle && (puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN && puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN_IN))
        {
            base.ChosenToAct();

            AlertEnemy();
        }
    }

    //Only moves when in Alert state
    public override void AlertEnemy()
    {
        if (stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage)
            return;

        if(GameModeManager.instance.gameMode == GameMode.Puzzle)
        {
            // May be null; the alert state is still entered, and the target position stays as it
            // was.
            Transform targetChosen = GetTargetInRangePuzzle();

            if(targetChosen != null)
                ppgPuzzleTargetPos = targetChosen.position;

            puzzleStateMachine.ChangeState(PPGirlAIStateNames.ALERT, new object[]{
                targetChosen
            });
        }
    }

    //Moves the enemy to the given grid position
    public override void StartMove_PuzzleMode(Vector2 gridPos)
    {
        if (isLockedOut)
            return;

        base.StartMove_PuzzleMode(gridPos);

        HasFinishedAllActions = false;

        // Converted explicitly from Vector2 to Point before it is passed to the move state.
        puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[]{
            (Point)gridPos
        });
    }

    //Attack function that moves the ai toward their target during their attack phase
    public override void StartAttack_PuzzleMode()
    {
        if (isLockedOut || stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage)
            return;

        base.StartAttack_PuzzleMode();

        HasFinishedAllActions = false;

        // The dash direction comes from the stored target position, not from the player's current
        // position.
        Point dir = gameGrid.grid.WorldToGridDirection(ppgPuzzleTargetPos - transform.position);

        puzzleStateMachine.ChangeState(PPGirlAIStateNames.ATTACKING, new object[]{
            dir
        });
    }

    /// <summary>
    /// Left empty, so no action-mode target setup happens for this enemy.
    /// </summary>
    public override void SetUpToTarget(Transform target)
    {
    }

    /// <summary>
    /// Scans the whole grid and checks each cell that shares this actor's row or column, its own
    /// cell included. It returns true for any living player there, whatever stands between them.
    /// The cost is columns × rows lookups.
    /// </summary>
    public override bool InRangeToAttackPuzzle()
    {
        //loop through the grid to see if there's a player in the cross-like fashion that all grunt melee use
        Point pos = new Point();
        Point gridPos = GameGrid.instance.grid.WorldToGridPosition(transform.position);
        for (int i = 0; i < GameGrid.instance.columns; i++)
        {
            for (int j = 0; j < GameGrid.instance.rows; j++)
            {
                pos.x = i;
                pos.y = j;

                //plus sign around this AI
                if (pos.x == gridPos.x || pos.y == gridPos.y)
                {
                    GameGridObject ggo = GameGrid.instance.GetObjectAtGridPosition(pos);
                    if (ggo != null && ggo.tag == "Player" && EnemyAIManager.instance.IsPPGAlive(ggo.transform))
                        return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Walks from the actor's tile along a single axis until the grid ends or rows+2 steps are
    /// taken. It keeps the last tile that is empty or holds a non-blocking object, and a blocker
    /// does not end the walk. Example: from (2,3) heading (1,0) on a 6-column grid, it checks
    /// (3,3), (4,3), (5,3), then (6,3) returns null and the walk stops.
    /// </summary>
    public override Point GetMovePositionTowardTarget_Puzzle(Transform target)
    {
        Point gridPos = gameGrid.grid.WorldToGridPosition(transform.position), newPos = gridPos;
        Vector3 dif = target.position - transform.position;
        dif.Normalize();

        Point dir = gameGrid.grid.WorldToGridDirection(dif);

        // Keeps only the larger axis, and a tie goes to vertical; for example, (1,-1) becomes
        // (0,-1).
        if (Mathf.Abs(dir.y) < Mathf.Abs(dir.x))
            dir.y = 0;
        else
            dir.x = 0;

        Point start = gridPos;
        int count = 0;

        // The step limit comes from rows even when the movement is horizontal.
        while (count++ < (gameGrid.rows + 2))
        {
            start += dir;
            GameGridTileData gtd = gameGrid.GetDataAtGridPosition(start);
            if (gtd == null)
                break;

            if (gtd.topObject == null)
            {
                newPos = start;
            }
            else if (!gtd.topObject.tag.Equals("Enemy") && !gtd.topObject.tag.Equals("TileEffector") && !gtd.topObject.tag.Equals("Interactable") && !gtd.topObject.isStatic)
            {
                newPos = start;
            }
        }

        return newPos;
    }

    /// <summary>
    /// Never counterable, so DamageTaken never lets a counter stop the Hurt switch.
    /// </summary>
    public override bool CanBeCountered()
    {
        return false;
    }

    //Enable tiles no the four sids that can kill the player
    public override void SetDangerTiles(bool isDangerous)
    {
        if (isDangerous)
        {
            Point pos = new Point();
            Point gridPos = gameGrid.grid.WorldToGridPosition(transform.position);

            dangerousTiles.Clear();
            for (int i = 0; i < gameGrid.columns; i++)
            {
                for (int j = 0; j < gameGrid.rows; j++)
                {
                    pos.x = i;
                    pos.y = j;

                    //plus sign around this AI
                    if (pos.x == gridPos.x || pos.y == gridPos.y)
                    {
                        GameGridTileData gtd = gameGrid.GetDataAtGridPosition(pos);
                        dangerousTiles.Add(gtd);
                    }
                }
            }
            gameGrid.SetTilesDangerous(this, dangerousTiles);
        }
        else
        {
            gameGrid.RemoveTilesAsDangerous(this);
        }
    }

    //Find the closest player along the same row or column of this AI
    public Transform GetTargetInRangePuzzle()
    {
        //loop through the grid to see if there's a player in the cross-like fashion that all grunt melee use
        Point gridPos = GameGrid.instance.grid.WorldToGridPosition(transform.position);
        Point pos = new Point();

        for (int i = 0; i < GameGrid.instance.columns; i++)
        {
            for (int j = 0; j < GameGrid.instance.rows; j++)
            {
                pos.x = i;
                pos.y = j;

                //plus sign around this AI
                if (pos.x == gridPos.x || pos.y == gridPos.y)
                {
                    GameGridObject ggo = GameGrid.instance.GetObjectAtGridPosition(pos);

                    if (ggo != null && ggo.tag == "Player" && EnemyAIManager.instance.IsPPGAlive(ggo.transform))
                        return ggo.transform;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Order: play the sound, remove the enemy from the grid and the spawner, add combo effects and
    /// score, shut down both state machines, stop tweens, then animate or return to the pool.
    /// </summary>
    public override void Die(bool animateDeath = true)
    {
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_green_attacksplat", GFAudioManager.SFX_GROUP, "", 1f);

        PuzzleModeController.instance.RemoveGameGridObject(GetComponent<GameGridObject>());
        SpawnerManager.RemoveEnemy(gameObject);

        //Enable combos if its the action mode
        if (GameModeManager.instance.gameMode == GameMode.Action || forceComboParticle)
        {
            if (!destroyedBySuicide)
            {
                ComboMeter.instance.ShowComboMeter(true);

                GameObject goo = ObjectPool.GetObjectFromResource("Prefabs/FX/NPC_ComboPop_Particle", transform.position, true);
                // Maps the effect into UI-camera world space and sets z to 0, so the goo shows on
                // the UI layer where the combo meter can attract it.
                Vector3 tempV = GameCamera.instance.cameraUnity.WorldToOtherCameraWorldPoint(GameUI.instance.cameraUnity, goo.transform.position);
                tempV.z = 0.0f;
                goo.transform.position = tempV;

                ParticleSystem comboParticle = goo.GetComponentInChildren<ParticleSystem>();

                //Changes its material
                comboParticle.GetComponent<Renderer>().material = GetPopGooMaterial();

                //Gets all goo to be pulled by the combo meter effect
                comboParticle.Emit(1);
                ParticleSystem subEmitterParticle = comboParticle.transform.GetChild(0).GetComponent<ParticleSystem>();
                subEmitterParticle.GetComponent<Renderer>().material = GetPopGooSubEmitterMaterial();

                ComboMeter.instance.particleAttractor.AttractParticleSystem(comboParticle, comboParticle.transform.parent);

                //When the particles effect has fully played out, then we destroy it
                TimerManager.StartTimer(5.0f, ()=>
                {
                    ObjectPool.PoolObject(goo, false);
                });
            }
        }

        if(!destroyedBySuicide)
        {
            ScoreCounter.instance.AddToScore(scoreReward, true);

            //Gets crew achievement
            AchievementsDatabase.UnlockAchievementId("PPG_OFFTOAGOODSTART", 1);
            AchievementsDatabase.UnlockAchievementId("PPG_JUSTBEFOREBEDTIME", 1);

            GameObject scorePopUp = (Instantiate(Resources.Load("Prefabs/GUI/PointDisplay")) as GameObject);
            // The popup shows reward × combo, with a combo of at least 1; for example, reward 100
            // with combo 0 shows 100, and with combo 3 shows 300.
            scorePopUp.GetComponent<PointDisplay>().PointDisplayAmountAndWorldPos(scoreReward * Mathf.Max(ComboMeter.instance.currentComboAmount, 1),
                transform.position + new Vector3(0, 0, -65));
        }

        stateMachine.DisableAllBehavior();
        // Locks the behavior machine so nothing can switch it while the enemy dies.
        stateMachine.SetAbleToChangeState(false);
        _puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL, new object[0]);

        // Stops any DOTween tweens on the transform, so they do not keep moving the object after
        // it is pooled.
        transform.DOKill();

        targetPPG = null;

        if (tapObject != null)
            tapObject.SetActive(false);

        if(overlayObject != null)
            overlayObject.SetActive(false);

        //Only animate if requested
        if(gameObject.activeInHierarchy && animateDeath)
            StartCoroutine(DeathAnimation());
        else
            ObjectPool.PoolObject(gameObject, false);
    }
}
