/*
 * Drives an enemy that attacks only along the four grid diagonals, extending EnemyActor with its
 * own puzzle states, hit rules and a flung death. In puzzle mode a single diagonal ray scan
 * decides three things: whether the enemy is in range, which living player it latches onto, and
 * which tiles are marked dangerous. GetMovePositionTowardTarget_Puzzle slides it diagonally toward
 * a target until something blocks it. In action mode it runs through stateMachine behaviors such
 * as MoveToTarget and Attack. A mode change halts both machines, plays Transition and then calls
 * BehaviorModeTransition; SetFinalDeathDirection sets the vertical sign that DeathAnimation reads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// AI Actor for yellow enemies
/// </summary>
public class EnemyYellowActor : EnemyActor
{
    public int attackRange_Puzzle = 3;
    /// <summary>
    /// The four diagonal grid steps, walked outward in this order by every scan below, so when
    /// players sit on several diagonals the upLeft one is found first.
    /// </summary>
    private Point[] diagonals = { GridDirection.upLeft, GridDirection.upRight, GridDirection.downLeft, GridDirection.downRight };
    /// <summary>
    /// Reused buffer for SetDangerTiles, cleared on each rebuild and handed to GameGrid keyed by
    /// this actor.
    /// </summary>
    private List<GameGridTileData> dangerousTiles = new List<GameGridTileData>();

    /// <summary>
    /// Vertical sign for the death fling: +1 moves the body toward higher y, -1 toward lower y; it
    /// stays 0 until SetFinalDeathDirection runs, which leaves the fling purely sideways.
    /// </summary>
    private int finalDeathDirection;


    protected override void Awake()
    {
        base.Awake();

		// Adds the puzzle states this enemy switches into by name from StartMove_PuzzleMode,
		// AlertEnemy and StartAttack_PuzzleMode.
		_puzzleStateMachine.AddState(PPGirlAIStateNames.MOVING, new MoveToGridPosBehavior(this));
        _puzzleStateMachine.AddState(PPGirlAIStateNames.ALERT, new EnemyAlert_Behavior_Puzzle(this));
        _puzzleStateMachine.AddState(PPGirlAIStateNames.ATTACKING, new LatchAttack_Behavior_Puzzle(this));
    }


    protected override void HandleGameModeChanged(GameMode newGameMode)
    {
        // StopCoroutine by name only stops coroutines that were started by name, which is why the
        // start below also passes a string; this drops any transition still pending from an
        // earlier change so only the latest mode is handled.
        StopCoroutine("DelayedGameModeChanged");

        // Unity will not start a coroutine on an inactive object, so an inactive enemy skips the
        // transition entirely.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine("DelayedGameModeChanged", newGameMode);
        }
    }


    IEnumerator DelayedGameModeChanged(GameMode newGameMode)
    {
        // Waits until the end of the frame so the checks below see state that was set during this
        // frame.
        yield return new WaitForEndOfFrame();

        // An enemy mid-fusion, or one actively exiting the stage once Action is active, keeps its
        // current behavior and only gives up its turn.
        if (InFusionProcess || (stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage && GameModeManager.instance.gameMode == GameMode.Action && stateMachine.CurrentBehavior.isActive))
        {
            CancelChosenToAct();
            yield break;
        }

        // Both machines are halted and physics movement stopped so nothing from the old mode keeps
        // running during the Transition clip.
        stateMachine.DisableAllBehavior();
        puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL);

        StopPhysicsMove();

        if (!isDead)
        {
            // A dead enemy skips the clip but still waits out its length below.
            animationController.PlayFromFrame("Transition", 0);
            animationController.AddToQueue((newGameMode == GameMode.Action) ? "Idle" : "Idle");
        }

        // Waits out the Transition clip's duration frame by frame; a 0.5 s clip at 60 fps takes
        // about 30 frames.
        float timer = 0;
        while (timer < animationController.GetClipByName("Transition").animation.duration)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        // If the puzzle machine entered a match, alert, thrown or bump state during the wait, that
        // state is left alone; otherwise the enemy is handed to BehaviorModeTransition for the new
        // mode.
        if (!_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MATCH)
            && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MATCH_BEAM)
            && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.CHECK_MATCH)
            && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.ALERT)
            && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.THROWN)
            && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.THROWN_LOOP)
            && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.BUMP))
        {
            BehaviorModeTransition();   
        }   
    }


    /// <summary>
    /// Casts a ray from this enemy's cell along each diagonal. The ray passes empty tiles and tiles
    /// whose top object is neither static nor tagged Enemy, and it stops at a null tile or at a
    /// static or Enemy object. Returns true as soon as a tile holds a Player that EnemyAIManager
    /// reports alive; dead players are passed over like any other non-blocking object.
    /// </summary>
    public override bool InRangeToAttackPuzzle()
    {
        Point checkPoint = new Point();
        Point myGridPoint = GameGrid.instance.grid.WorldToGridPosition(transform.position);

        for (int i = 0; i < diagonals.Length; i++)
        {
            checkPoint = myGridPoint + diagonals[i];

            GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(checkPoint);

            while (tileData != null
                && (tileData.topObject == null || !(tileData.topObject.isStatic || tileData.topObject.tag.Equals("Enemy"))))
            {
                if (tileData.topObject != null
                    && tileData.topObject.tag == "Player"
                    && EnemyAIManager.instance.IsPPGAlive(tileData.topObject.transform))
                {
                    return true;
                }

                checkPoint += diagonals[i];
                tileData = GameGrid.instance.GetDataAtGridPosition(checkPoint);
            }
        }

        return false;
    }


    /// <summary>
    /// Runs the same scan as InRangeToAttackPuzzle but returns the first living player's transform
    /// instead of a flag, or null; the two must stay in step so a passed range check yields a
    /// target here.
    /// </summary>
    private Transform GetTargetInRange()
    {
        Point checkPoint = new Point();
        Point myGridPoint = GameGrid.instance.grid.WorldToGridPosition(transform.position);

        for (int i = 0; i < diagonals.Length; i++)
        {
            checkPoint = myGridPoint + diagonals[i];

            GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(checkPoint);

            while (tileData != null
                && (tileData.topObject == null || !(tileData.topObject.isStatic || tileData.topObject.tag.Equals("Enemy"))))
            {
                if (tileData.topObject != null
                    && tileData.topObject.tag == "Player"
                    && EnemyAIManager.instance.IsPPGAlive(tileData.topObject.transform))
                {
                    return tileData.topObject.transform;
                }

                checkPoint += diagonals[i];
                tileData = GameGrid.instance.GetDataAtGridPosition(checkPoint);
            }
        }

        return null;
    }


    protected override void DamageTaken(DamageInfo damageInfo)
    {
        // The enemy always gives up its turn when hit, even when the hit does not interrupt it.
        CancelChosenToAct();
        // Counts as a charge hit only when the attacker is the selected PPGirl whose last charge
        // was not automatic and who is charging now or was in her previous behavior.
        var hitFromChargePPG = false;
        if (damageInfo.attacker != null) {
            PPGirl ppg = damageInfo.attacker.GetComponent<PPGirl>();
            if (ppg != null && ppg.isSelected() && !ppg.PreviousChargeWasAutoCharge) {
                if (ppg.stateMachine.CurrentBehaviorType == AIBehaviorType.Charge || ppg.stateMachine.PreviousBehaviorType == AIBehaviorType.Charge) {
                    hitFromChargePPG = true;
                }
            }    
        }
        
        // Outside Attack every hit switches to Hurt. While attacking, a hit lands only if it is a
        // charge hit, if CanBeCountered holds, or if it deals laser, smashdown or super-combo
        // damage; any other hit leaves the behavior running.
        if (stateMachine.CurrentBehaviorType != AIBehaviorType.Attack
            || hitFromChargePPG
            || CanBeCountered()
            || damageInfo.damageType == DamageType.Laser
            || damageInfo.damageType == DamageType.Smashdown
            || damageInfo.damageType == DamageType.SuperCombo
            || damageInfo.damageType == DamageType.SuperComboFinalHit)
        {
            stateMachine.SwitchToBehavior(AIBehaviorType.Hurt, true, damageInfo);
        }
    }

    /// <summary>
    /// An attacker below this enemy gives +1, and one at or above it gives -1. Without an attacker,
    /// Mathf.Sign turns the random draw into -1 for negatives and +1 for zero or positives.
    /// </summary>
    public void SetFinalDeathDirection(DamageInfo damageInfo)
    {
        if (damageInfo.attacker != null)
        {
            finalDeathDirection = (damageInfo.attacker.transform.position.y < transform.position.y)
                                    ? 1 : -1;
        }
        else
        {
            finalDeathDirection = (int)Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
        }
    }

    protected override IEnumerator DeathAnimation()
    {
        yield return new WaitForEndOfFrame();
        // Only an enemy killed while latched in Attack gets the custom fling; every other death
        // runs the base animation as a separate coroutine.
        if (stateMachine.CurrentBehaviorType == AIBehaviorType.Attack)
        {
            animationController.Play("BiteOutro", true);

            // Flings the body up to 50 units sideways and 50 to 99 units vertically, in the
            // finalDeathDirection sign, over half a second. From (0,0) with direction -1 it lands
            // somewhere in x -50..50, y -99..-50.
            var deathTween = transform.DOMove(new Vector3(Random.Range(transform.position.x - 50, transform.position.x + 50),
                                                                    transform.position.y + Random.Range(50, 100) * finalDeathDirection),
                                                                    0.5f).SetEase(Ease.Linear);


            yield return deathTween.WaitForCompletion();

            // Integer Random.Range excludes its maximum, so one of four clips with suffix 1 to 4
            // is picked.
            GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_purple_death" + Random.Range(1, 5), GFAudioManager.SFX_GROUP);

            // The explosion takes this actor's death tint, and then the enemy returns itself to
            // the pool.
            var matchParticle = ObjectPool.GetObjectFromResource("Prefabs/FX/MatchExplosion_Particle", animationController.transform.position);
            matchParticle.GetComponentInChildren<ParticleSystem>().startColor = tintColorOfDeathAnim;

            ObjectPool.PoolObject(gameObject);
        }
        else
        {
            StartCoroutine(base.DeathAnimation());
        }
    }


    public override void SetUpToTarget(Transform target)
    {
        // Acts only in Action mode. While spawning, the request is deferred until the spawn ends;
        // in Hurt, or with no targetPPG, it is dropped.
        if (GameModeManager.instance.gameMode == GameMode.Action)
        {
            if (targetPPG != null && stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn && stateMachine.CurrentBehaviorType != AIBehaviorType.Hurt)
            {
                stateMachine.SwitchToBehavior(AIBehaviorType.MoveToTarget, true, target);
            }
            else if (stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn)
            {
                StartCoroutine(SetUpToTargetOnceISpawn(target));
            }
        }
    }


    /// <summary>
    /// Polls each frame until Spawn ends, then re-runs SetUpToTarget, which applies its usual
    /// checks against whatever behavior follows.
    /// </summary>
    IEnumerator SetUpToTargetOnceISpawn(Transform target)
    {
        while (stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn)
        {
            yield return null;
        }

        SetUpToTarget(target);
    }


    public override void ChosenToAct()
    {
        // The selection is ignored by locked-out enemies, by those spawning, dizzy or thrown in
        // Action, and by those in either spawn state in Puzzle; otherwise the base selection runs
        // and the enemy is alerted at once.
        if (!isLockedOut)
        {
            GameMode gameMode = GameModeManager.instance.gameMode;
            if ((gameMode == GameMode.Action && stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn && stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy && stateMachine.CurrentBehaviorType != AIBehaviorType.Thrown) ||
                (gameMode == GameMode.Puzzle && puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN && puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN_IN))
            {
                base.ChosenToAct();

                AlertEnemy();
            }
        }
    }


    public override void AlertEnemy()
    {
        // An exiting enemy is never re-alerted. In Action it attacks targetPPG when one is set; in
        // Puzzle it enters the ALERT state added in Awake.
        if(stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage)
        {
            return;
        }
        
        if (GameModeManager.instance.gameMode == GameMode.Action)
        {
            if (targetPPG != null)
            {
                stateMachine.SwitchToBehavior(AIBehaviorType.Attack, true, targetPPG);
            }
        }
        else if (GameModeManager.instance.gameMode == GameMode.Puzzle)
        {
            puzzleStateMachine.ChangeState(PPGirlAIStateNames.ALERT);
        }
    }


	public override void StartMove_PuzzleMode(Vector2 gridPos)
	{
		if(isLockedOut){
			return;
		}

        // Base setup runs first; then the action is marked unfinished and MOVING is entered with
        // the destination cell.
        base.StartMove_PuzzleMode(gridPos);

        HasFinishedAllActions = false;
		puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, gridPos);
	}


	public override void StartAttack_PuzzleMode()
	{
		if(isLockedOut || stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage){
			return;
		}

        base.StartAttack_PuzzleMode();

        HasFinishedAllActions = false;

        // Re-scans the diagonals at the moment of attack rather than relying on an earlier range
        // check. With no living player in line, the enemy gives up its turn and idles.
        Transform target = GetTargetInRange();

        if (target != null)
        {
            puzzleStateMachine.ChangeState(PPGirlAIStateNames.ATTACKING, target);
        }
        else
        {
            Debug.Log("Yellow enemy tried to attack but found no target, switching to Idle");

            CancelChosenToAct();
            
            puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
        }
	}


    public override bool CanBeCountered()
    {
        // Counterable only while in Attack with a target set and the LatchOnAttackBehavior flag
        // raised.
        if (stateMachine.CurrentBehavior.BehaviorType == AIBehaviorType.Attack
            && stateMachine.GetBehavior<LatchOnAttackBehavior>().counterable
            && targetPPG != null)
        {
            return true;
        }

        return false;
    }


    public override void ForceIdleState()
    {
        // Only Puzzle mode forces idle here, and even then an enemy in MATCH or exiting the stage
        // is left untouched.
        if (GameModeManager.instance.gameMode == GameMode.Action)
        {
            
        }
        else if (GameModeManager.instance.gameMode == GameMode.Puzzle)
        {
            if (puzzleStateMachine.activeStateName != PPGirlAIStateNames.MATCH
                && stateMachine.CurrentBehaviorType != AIBehaviorType.ExitStage)
            {
                animationController.Play("Idle");

                puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
            }
        }
    }


    /// <summary>
    /// Offsets x and y independently, each by a distance drawn from 45 to 100 times the cosine or
    /// sine of a separately drawn angle. Each coordinate therefore lands within 100 units of the
    /// PPG, and z is zeroed.
    /// </summary>
    public Vector3 FindPositionNearPPG(Transform ppg)
    {
        Transform targetPos = ppg;
        Vector3 positionToGoTo = new Vector3();
        positionToGoTo.x = targetPos.position.x + UnityEngine.Random.Range(45f, 100f) * Mathf.Cos(UnityEngine.Random.Range(0f, 360f));
        positionToGoTo.y = targetPos.position.y + UnityEngine.Random.Range(45f, 100f) * Mathf.Sin(UnityEngine.Random.Range(0f, 360f));
        positionToGoTo.z = 0;

        return positionToGoTo;
    }


    public override Point GetMovePositionTowardTarget_Puzzle(Transform target)
    {
        Point myGridPoint = gameGrid.grid.WorldToGridPosition(transform.position);
        Point finalMovePos = myGridPoint;

        Vector3 targetDirection = (target.position - transform.position).normalized;
        Point directionToTarget = gameGrid.grid.WorldToGridDirection(targetDirection);
        // Forces the grid direction toward the target onto a diagonal: down (0,-1) becomes (1,-1),
        // up (0,1) becomes (-1,1), right (1,0) becomes (1,1) and left (-1,0) becomes (-1,-1).
        if (directionToTarget.x == 0 || directionToTarget.y == 0)
        {
            if (directionToTarget.x == 0 && directionToTarget.y < 0)
            {
                directionToTarget.x = 1;
            }
            else if (directionToTarget.x == 0 && directionToTarget.y > 0)
            {
                directionToTarget.x = -1;
            }
            else if (directionToTarget.x > 0 && directionToTarget.y == 0)
            {
                directionToTarget.y = 1;
            }
            else if (directionToTarget.x < 0 && directionToTarget.y == 0)
            {
                directionToTarget.y = -1;
            }
        }

        Point checkPoint = myGridPoint;
        GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(checkPoint);

        // Steps along the diagonal while tiles pass the range scan's rule, then backs up one step
        // to the last passable cell; a blocked first step lands back on the own cell. From (2,2)
        // moving (1,1) with a static object at (5,5), the walk stops at (5,5) and returns (4,4).
        if (tileData != null)
        {
            checkPoint += directionToTarget;
            tileData = GameGrid.instance.GetDataAtGridPosition(checkPoint);

            while (tileData != null
                && (tileData.topObject == null || !(tileData.topObject.isStatic || tileData.topObject.tag.Equals("Enemy"))))
            {
                checkPoint += directionToTarget;
                tileData = GameGrid.instance.GetDataAtGridPosition(checkPoint);
            }

            checkPoint -= directionToTarget;
            tileData = GameGrid.instance.GetDataAtGridPosition(checkPoint);

            // A null tile at the chosen cell falls back to the current cell, and a null own tile
            // returns the current cell untouched.
            if (tileData == null)
            {
                Debug.Log("Yellow Enemy's final move position is null, don't move.", gameObject);
                checkPoint = myGridPoint;
            }
        }

        return checkPoint;
    }


    /// <summary>
    /// With true, rebuilds the list from the own tile plus every tile along each diagonal ray,
    /// which here must also have a non-null tile, and registers it with GameGrid under this actor.
    /// With false, it removes whatever this actor registered.
    /// </summary>
    public override void SetDangerTiles(bool isDangerous)
    {
        if (isDangerous)
        {
            Point checkPoint = new Point();
            Point myGridPoint = GameGrid.instance.grid.WorldToGridPosition(transform.position);

            dangerousTiles.Clear();
            dangerousTiles.Add(GameGrid.instance.GetDataAtGridPosition(myGridPoint));

            for (int i = 0; i < diagonals.Length; i++)
            {
                checkPoint = myGridPoint + diagonals[i];

                GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(checkPoint);

                while (tileData != null
                    && tileData.tile != null
                    && (tileData.topObject == null || !(tileData.topObject.isStatic || tileData.topObject.tag.Equals("Enemy"))))
                {
                    dangerousTiles.Add(tileData);

                    checkPoint += diagonals[i];

                    tileData = GameGrid.instance.GetDataAtGridPosition(checkPoint);
                }
            }

            GameGrid.instance.SetTilesDangerous(this, dangerousTiles);
        }
        else
        {
            GameGrid.instance.RemoveTilesAsDangerous(this);
        }
    }
}
