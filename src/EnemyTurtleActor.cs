/*
 * Runs a turtle enemy that fires mortars. In action mode it attacks through a mortar behavior
 * gated by a cooldown. In puzzle mode, an alert picks random grid cells and marks each with a
 * bullseye, and the attack state later fires at them. A game mode change flips the turtle after a
 * frame: entering action mode clears the bullseyes, while entering puzzle mode adds a flip status
 * effect. Chosen cells go into a per-turtle list and into a static list shared by all turtles,
 * which RemovePuzzleMortarPositionsFromGlobal trims afterwards. Each hit retargets the turtle to
 * its attacker and, after a delay, clears the being-attacked flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyTurtleActor : EnemyActor {

    /// <summary>
    /// Captured in Awake and restored on each enable, so a pooled turtle starts with its sprite
    /// back at its starting local offset.
    /// </summary>
    private Vector3 originalAnimControllerLocalPos;

    /// <summary>
    /// Holds the running ResetBeingAttack coroutine so that a new hit can restart it and an alert
    /// can cancel it.
    /// </summary>
    private IEnumerator beingAttackCoroutine;

    public int puzzleAttackRange = 3;
    /// <summary>
    /// Number of distinct cells picked for each puzzle alert.
    /// </summary>
    public int puzzleMortarNumOfShots = 3;
    
    /// <summary>
    /// Static, so it is shared by every turtle; each shot adds one entry, and entries are removed
    /// by value.
    /// </summary>
    private static List<Point> puzzleAllMortarTargetPositions = new List<Point>();
    private List<Point> puzzleMortarTargetPositions = new List<Point>();
    private List<GameObject> puzzleMortarBullseye = new List<GameObject>();

    protected override void Awake() {
        base.Awake();

        _puzzleStateMachine.AddState( PPGirlAIStateNames.MOVING, new MoveToGridPosBehavior( this ) );
        _puzzleStateMachine.AddState( PPGirlAIStateNames.ALERT, new EnemyAlertTurtle_Behavior_Puzzle( this ) );
        _puzzleStateMachine.AddState( PPGirlAIStateNames.ATTACKING, new Mortar_Attack_Puzzle_Behavior( this ) );
        _puzzleStateMachine.AddState( PPGirlAIStateNames.FAINT, new TurtleFlip_Behavior_Puzzle( this ) );

        gameGridObject = GetComponent<GameGridObject>();

        originalAnimControllerLocalPos = animationController.transform.localPosition;
    }

    protected override void OnEnable() {
        base.OnEnable();

        ResetAnimationControllerRotation();

        animationController.transform.localPosition = originalAnimControllerLocalPos;
        // A turtle comes back from the pool non-static on the grid; it is set static only from a
        // puzzle alert until it attacks or moves.
        gameGridObject.isStatic = false;

    }

    protected override void HandleGameModeChanged(GameMode newGameMode)
    {
        // Stopping the coroutine by name before restarting it means only the latest mode change is
        // handled. An inactive object skips this, because a coroutine cannot start on it.
        StopCoroutine("DelayedGameModeChanged");

        if (gameObject.activeInHierarchy) {
            StartCoroutine("DelayedGameModeChanged", newGameMode);
        }
       
    }

    IEnumerator DelayedGameModeChanged(GameMode newGameMode)
    {
        yield return new WaitForEndOfFrame();

        // While fusing, or while an active exit is running in action mode, the turtle only gives
        // up its turn and keeps its current behavior.
        if (InFusionProcess || 
            (stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage && GameModeManager.instance.gameMode == GameMode.Action && stateMachine.CurrentBehavior.isActive)) {

            CancelChosenToAct();

            yield break;
        }

        stateMachine.DisableAllBehavior();

        StopPhysicsMove();

        if (!isDead) {
            StopPhysicsMove();

			GFAudioManager.instance.PlayClipFromResources( "Audio/Sound/sfx_npc_orangeshell_flipontoback" , GFAudioManager.SFX_GROUP , string.Empty , 1 );

            // Flip
            if( newGameMode == GameMode.Action ) {
                // Entering action mode puts the turtle in Faint, cancels any alert pending from
                // puzzle mode, parks the puzzle machine in NULL and destroys every bullseye.
                stateMachine.SwitchToBehavior( AIBehaviorType.Faint );

                if( puzzleStateMachine.activeStateName == PPGirlAIStateNames.ALERT ) {
                    CancelChosenToAct();
                }
                puzzleStateMachine.ChangeState( PPGirlAIStateNames.NULL );


                // Iterating from the end keeps the remaining indices valid while items are
                // removed.
                for( int i = puzzleMortarBullseye.Count - 1 ; i >= 0 ; i-- ) {
                    Destroy( puzzleMortarBullseye[i] );
                    puzzleMortarBullseye.RemoveAt( i );
                }
            }
            else {
                // Entering puzzle mode records the flip as a status effect instead; DamageTaken
                // checks that effect and skips Hurt while it is present.
                AddStatusEffect(StatusEffectType.TurtleFlip);
                puzzleStateMachine.ChangeState( PPGirlAIStateNames.IDLE );
                CancelChosenToAct();
            }


            gameGridObject.isStatic = false;

            TriggerFlipBonus();
        }
    }

    protected override void DamageTaken(DamageInfo damageInfo) {
        // The turtle switches to its attacker only when a target is already set, so an untargeted
        // turtle stays untargeted.
        if (targetPPG != null && damageInfo.attacker != null) {
            targetPPG = damageInfo.attacker.transform;
        }

        CheckAttackHitBy(damageInfo);

        // Each hit restarts the reset timer, so the flags clear only 1.5 s after the last hit and
        // once no Attack or Hurt is running.
        if (beingAttackCoroutine != null) {
            StopCoroutine(beingAttackCoroutine);
        }

        beingAttackCoroutine = ResetBeingAttack();
        StartCoroutine(beingAttackCoroutine);

        CancelChosenToAct();

        // Hurt is skipped while the turtle is dizzy, thrown, fainted, defending or flipped, so
        // those states are not interrupted by hits.
        if (stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy && 
            stateMachine.CurrentBehaviorType != AIBehaviorType.Thrown && 
            stateMachine.CurrentBehaviorType != AIBehaviorType.Faint && 
            stateMachine.CurrentBehaviorType != AIBehaviorType.Defend &&
            !HasStatusEffect(StatusEffectType.TurtleFlip)) {
            
            stateMachine.SwitchToBehavior(AIBehaviorType.Hurt, true, new object[] { damageInfo });
        }
    }

    private IEnumerator ResetBeingAttack() {
        yield return new WaitForSeconds(1.5f);

        while (stateMachine.CurrentBehaviorType == AIBehaviorType.Attack || stateMachine.CurrentBehaviorType == AIBehaviorType.Hurt) {
            yield return null;
        }

        beingAutoAttacked = false;
        beingManualAttacked = false;
    }

    public override void ChosenToAct() {
        if (!isLockedOut) {
            GameMode gameMode = GameModeManager.instance.gameMode;
            // In action mode the turtle must not be spawning, dizzy or thrown. In puzzle mode it
            // must not be in either spawn state. Because && binds tighter than ||, the puzzle
            // clause forms its own group.
            if ((gameMode == GameMode.Action &&
                stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn &&
                stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy &&
                stateMachine.CurrentBehaviorType != AIBehaviorType.Thrown) ||
                gameMode == GameMode.Puzzle && 
                puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN && 
                puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN_IN) {
                base.ChosenToAct();

                AlertEnemy();
            }
        }
    }

    public override void AlertEnemy() {
        if (stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage) {
            return;
        }

        if (GameModeManager.instance.gameMode == GameMode.Action) {

            if (targetPPG != null) {
                // An alert cancels the pending flag reset, so the being-attacked flags keep their
                // current values.
                if (beingAttackCoroutine != null) {
                    StopCoroutine(beingAttackCoroutine);
                }

                // While the mortar is cooling down, the turtle ends its turn at once instead of
                // attacking.
                if (!stateMachine.GetBehavior<MortarAttackBehavior>().OnCooldown) {
                    stateMachine.SwitchToBehavior(AIBehaviorType.Attack, true, new object[] { targetPPG});
                }
                else {
                    FinishedAllActions();
                }
                

            }
        }
        else if (GameModeManager.instance.gameMode == GameMode.Puzzle) {
            // Marked static on the grid from this alert until StartAttack_PuzzleMode or
            // StartMove_PuzzleMode clears the flag.
            gameGridObject.isStatic = true;

            puzzleMortarTargetPositions.Clear();
            puzzleMortarBullseye.Clear();
            
            for (int i = 0; i < puzzleMortarNumOfShots; i++) {
                // Each shot picks a random cell within the grid's initial column and row counts.
                Point randomTarget = new Point( UnityEngine.Random.Range( 0 , GameGrid.instance.initialColumns - 1 ) , UnityEngine.Random.Range( 0 , GameGrid.instance.initialRows - 1 ) );
               
                // The loop retries while the point is already in this turtle's list. The shared list
                // is not checked: a turtle that dies or is stunned before firing never takes its
                // points out of it, so they pile up and could leave no point free.
                while (puzzleMortarTargetPositions.Contains( randomTarget )) {
                    randomTarget = new Point( UnityEngine.Random.Range( 0 , GameGrid.instance.initialColumns - 1 ) , UnityEngine.Random.Range( 0 , GameGrid.instance.initialRows - 1 ) );
                }

                // Each cell goes into both lists and gets a bullseye placed at its world position,
                // so the bullseye list stays in the same order as the target list.
                puzzleMortarTargetPositions.Add( randomTarget );
                puzzleAllMortarTargetPositions.Add(randomTarget);

                puzzleMortarBullseye.Add( ObjectPool.GetObjectFromResource( "Prefabs/GUI/MortarTarget" , GameGrid.instance.grid.GridToWorldPosition( randomTarget ), true ));
            }


            puzzleStateMachine.ChangeState( PPGirlAIStateNames.ALERT );
        }


    }

    public override void StartAttack_PuzzleMode() {
        if (!isLockedOut && stateMachine.CurrentBehaviorType != AIBehaviorType.ExitStage) {
            base.StartAttack_PuzzleMode();
            HasFinishedAllActions = false;

            // Both lists are handed to the attack state, which receives the cells together with
            // their markers.
            puzzleStateMachine.ChangeState( PPGirlAIStateNames.ATTACKING , puzzleMortarTargetPositions , puzzleMortarBullseye );

            gameGridObject.isStatic = false;
        }
    }



    public override void StartMove_PuzzleMode(Vector2 gridPos) {
        if (!isLockedOut) {
            base.StartMove_PuzzleMode(gridPos);
            HasFinishedAllActions = false;

            puzzleStateMachine.ChangeState( PPGirlAIStateNames.MOVING , gridPos );

            gameGridObject.isStatic = false;
        }

    }

    public override void SetUpToTarget(Transform target) {

        if (GameModeManager.instance.gameMode == GameMode.Action) {
            // Moves toward the target only when the mortar is ready. On cooldown, while hurt or
            // with no target it stays put; during Spawn it retries once spawning ends.
            if (targetPPG != null && stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn
                && stateMachine.CurrentBehaviorType != AIBehaviorType.Hurt && !stateMachine.GetBehavior<MortarAttackBehavior>().OnCooldown) {

                stateMachine.SwitchToBehavior(AIBehaviorType.MoveToTarget, true, new object[] { target});
            }
            else if (stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn) {
                StartCoroutine(SetUpToTargetOnceISpawn(target));
            }
        }
    }

    IEnumerator SetUpToTargetOnceISpawn(Transform target) {
        while (stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn) {
            yield return null;
        }

        SetUpToTarget(target);
    }

    public override bool CanBeCountered() {
        if (stateMachine.CurrentBehavior.BehaviorType == AIBehaviorType.Attack) {
            // Counterable only during an Attack whose mortar behavior marks itself counterable and
            // only while a target exists. The cast requires the current Attack behavior to be a
            // MortarAttackBehavior.
            if (((MortarAttackBehavior)stateMachine.CurrentBehavior).counterable && targetPPG != null) {
                return true;
            }
        }
        return false;
    }

    public override bool InRangeToAttackPuzzle() {
        // Always true, so the turtle may attack in puzzle mode wherever it stands, which suits its
        // randomly chosen target cells.
        return true;
    }

    public Vector3 FindPositionNearPPG(Transform ppg) {
        Transform t = ppg;
        Vector3 pos = new Vector3();

        // Same sampling as the giant's: independent random radius and angle per axis, 45 to 100
        // units from the target on each, with z fixed at 0.
        pos.x = t.position.x + UnityEngine.Random.Range(45f, 100f) * Mathf.Cos(UnityEngine.Random.Range(0f, 360f));
        pos.y = t.position.y + UnityEngine.Random.Range(45f, 100f) * Mathf.Sin(UnityEngine.Random.Range(0f, 360f));
        pos.z = 0f;

        return pos;
    }

    public override Point GetMovePositionTowardTarget_Puzzle( Transform target ) {

        Vector3 targetPos = target.position - transform.position;
        Vector3 targetDir = targetPos.normalized;

        Point normalPoint = gameGrid.grid.WorldToGridDirection( targetDir );

        // The world direction to the target, converted to a grid step, is added to the turtle's
        // current cell.
        Point newPoint = gameGrid.grid.WorldToGridPosition(transform.position) + normalPoint;
        
        return newPoint;
    }

    public override void SetDangerTiles(bool isDangerous) {
        
    }

    /// <summary>
    /// Call after turtle has finished attacking to remove the individual shot locations from global list
    /// </summary>
    public void RemovePuzzleMortarPositionsFromGlobal() {
        for (int i = 0; i < puzzleMortarTargetPositions.Count; i++) {
            // List.Remove takes out one matching entry per call, so when two turtles chose the
            // same cell, each call removes a single copy.
            puzzleAllMortarTargetPositions.Remove(puzzleMortarTargetPositions[i]);
        }
    }

    public void DestroyAllMortarBullseye() {
        for (int i = puzzleMortarBullseye.Count - 1; i >= 0; i--) {
            Destroy(puzzleMortarBullseye[i]);
            puzzleMortarBullseye.RemoveAt(i);
        }
    }

    public override void Die(bool animateDeath) {
        base.Die(animateDeath);

        // After base death handling, any remaining bullseye markers are destroyed and the list is
        // emptied.
        DestroyAllMortarBullseye();
    }

}
