/*
 * Drives a basic melee enemy across both game modes. In action mode it chases and attacks
 * targetPPG through the behavior state machine; in puzzle mode it threatens the 3×3 block around
 * itself and steps one tile toward a target. DamageTaken adds up damage and restarts a timer that
 * clears the being-attacked flags once hits and attacks stop. Swipe-testing mode freezes the enemy
 * in Idle and heals back incoming damage. Game-mode changes follow the same delayed coroutine:
 * wait for the end of the frame, play the "Transition" clip, then call BehaviorModeTransition.
 */
using UnityEngine;
using System.Collections;

public class EnemyMeleeBasicActor : EnemyActor
{
    /// <summary>
    /// Sum of all damage that reaches the accumulation step in DamageTaken; reset to 0 in OnEnable.
    /// </summary>
    public float damageTaken;

    [Range(0.0f, 1.0f)]
    [Tooltip("Percent chance to be dizzed by normal combat")]
    public float percentChanceToDizzy = 0.20f;

    [Range(0.0f, 1.0f)]
    [Tooltip("The enemy must be below this percentage of health before they can be dizzied by normal combat")]
    public float healthPercentBeforeAllowedToBeDizzy = 0.75f;

    public float damageTakenBeforeKnockback = 15f;

    /// <summary>
    /// When true, LateUpdate logs the Rigidbody2D velocity every frame.
    /// </summary>
    public bool printVelocity;

    protected override void Awake()
	{
		base.Awake();

		_puzzleStateMachine.AddState (PPGirlAIStateNames.MOVING, new MoveToGridPosBehavior (this));
		_puzzleStateMachine.AddState (PPGirlAIStateNames.ALERT, new EnemyAlert_Behavior_Puzzle (this));
		_puzzleStateMachine.AddState (PPGirlAIStateNames.ATTACKING, new MeleeAttackPuzzleBehavior (this));
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		damageTaken = 0.0f;
	}

    protected override void Start()
    {
        base.Start();

        StartCoroutine(SwipeTesting());
    }

    /// <summary>
    /// Waits 0.05 s after Start. In swipe-testing mode it then forces Idle and locks the behavior
    /// machine so no other behavior can take over.
    /// </summary>
    IEnumerator SwipeTesting()
    {
        yield return new WaitForSeconds(0.05f);

        if (GameSettings.instance.swipeTestingMode)
        {
            animationController.Play("Idle", true);
            stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
            stateMachine.SetAbleToChangeState(false);
        }
    }

    protected override void HandleGameModeChanged(GameMode newGameMode)
    {
        //Cancel the delayed game mode transition is it is waiting to happen
        StopCoroutine("DelayedGameModeChanged");

        // Skipped on inactive objects, because a coroutine cannot start there.
        if (gameObject.activeInHierarchy)
            StartCoroutine("DelayedGameModeChanged", newGameMode);
    }

    IEnumerator DelayedGameModeChanged(GameMode newGameMode)
    {
        //We wait for the end of this frame, otherwise we'll have a flicker effect when the AI becomes inActive
        yield return new WaitForEndOfFrame();

        // Same bail-out as the transition path: fusing, or an active exit in action mode, cancels
        // the pending action and ends the coroutine.
        if (InFusionProcess || (stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage && GameModeManager.instance.gameMode == GameMode.Action && stateMachine.CurrentBehavior.isActive))
        {
            CancelChosenToAct();
            yield break;
        }

        stateMachine.DisableAllBehavior();
        puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL, new object[0]);

        StopPhysicsMove();

        //Play the transition animation here
        if (!isDead)
        {
            animationController.PlayFromFrame("Transition", 0, true);
            animationController.AddToQueue((newGameMode == GameMode.Puzzle) ? "Idle" : "Idle");
        }

        float timer = 0.0f;
        // Waits the clip's duration in scaled time before the handoff below.
        while (timer < animationController.GetClipByName("Transition").animation.duration)
        {
            timer += Time.deltaTime;
            yield return null;
        }

        if (!_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MATCH) && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.MATCH_BEAM) && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.CHECK_MATCH)
            && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.ALERT) && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.THROWN) && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.THROWN_LOOP)
            && !_puzzleStateMachine.activeStateName.Equals(PPGirlAIStateNames.BUMP))
        {
            BehaviorModeTransition();
        }
    }


    /// <summary>
    /// Checks the 3×3 block centred on the actor, diagonals and its own tile included, for a living
    /// player.
    /// </summary>
    public override bool InRangeToAttackPuzzle()
    {
        Point gridPos = GameGrid.instance.grid.WorldToGridPosition(transform.position);
        for (int i = gridPos.x - 1; i <= gridPos.x + 1; i++)
        {
            for (int j = gridPos.y - 1; j <= gridPos.y + 1; j++)
            {
                GameGridObject ggo = GameGrid.instance.GetObjectAtGridPosition(new Point(i, j));
                if (ggo != null && ggo.tag == "Player" && EnemyAIManager.instance.IsPPGAlive(ggo.transform))
                    return true;
            }
        }

        return false;
    }

    //This is the function that handles any kind of damage that isn't a Smashdown
    protected override void DamageTaken(DamageInfo damageInfo)
    {
        if (GameSettings.instance.swipeTestingMode)
        {
            // Restores as much health as the incoming damage amount.
            health.Heal(damageInfo.damage);
        }

        //If the enemy is locked in the execution phase and the damage isn't a Smashdown type, just ignore this damage
        if (stateMachine.CurrentBehaviorType == AIBehaviorType.Attack && damageInfo.damageType != DamageType.Smashdown && damageInfo.damageType != DamageType.Laser)
        {
            MeleeAttackBehavior mab = (MeleeAttackBehavior)stateMachine.GetBehavior(AIBehaviorType.Attack);
            if (mab.attackStarted && mab.cannotBeInterrupted)
                return;
        }

        //Cancel the delayed game mode transition is it is waiting to happen
        StopCoroutine("DelayedGameModeChanged");

        // Switches to the attacker only when a target already exists.
        if (targetPPG != null && damageInfo.attacker != null)
            targetPPG = damageInfo.attacker.transform;

        CheckAttackHitBy(damageInfo);

        // Restarts the timer, so the flags clear 1.5 s after the latest hit rather than the first.
        if (beingAttackCoroutine != null)
        {
            StopCoroutine(beingAttackCoroutine);
        }

        beingAttackCoroutine = ResetBeingAttack();
        StartCoroutine(beingAttackCoroutine);

        CancelChosenToAct(); // no waiting to attack after being hit, unless there was a recent attack

        damageTaken += damageInfo.damage;

        if (health.CurrentHealth < health.MaxHealth * healthPercentBeforeAllowedToBeDizzy && Random.value < percentChanceToDizzy && stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy)
        {
        }

        // Hurt unless dizzy or thrown; CanBeCountered blocks it only during a counterable attack
        // that has a target.
        if (stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy && stateMachine.CurrentBehaviorType != AIBehaviorType.Thrown)
        {
            if (!CanBeCountered())
            {
                stateMachine.SwitchToBehavior(AIBehaviorType.Hurt, true, damageInfo);
            }
        }

    }

    IEnumerator beingAttackCoroutine;

    /// <summary>
    /// After 1.5 s, it also waits until the actor is neither attacking nor hurt before it clears
    /// both flags.
    /// </summary>
    IEnumerator ResetBeingAttack()
    {
        yield return new WaitForSeconds(1.5f);

        //If the AI is in the middle of an attack, wait for the attack to end
        while (stateMachine.CurrentBehaviorType == AIBehaviorType.Attack || stateMachine.CurrentBehaviorType == AIBehaviorType.Hurt)
        {
            yield return null;
        }
        beingAutoAttacked = false;
        beingManualAttacked = false;
    }

    public override void SetUpToTarget(Transform target)
    {
        if (GameSettings.instance.swipeTestingMode)
        {
            return;
        }

        // Only action mode does anything here. During spawn the setup is retried once the spawn
        // ends, and any other state without a target is ignored.
        if (GameModeManager.instance.gameMode == GameMode.Action)
        {
            if (targetPPG != null && stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn && stateMachine.CurrentBehaviorType != AIBehaviorType.Hurt && !isDead)
            {
                stateMachine.SwitchToBehavior(AIBehaviorType.MoveToTarget, true, target);
            }
            else if (stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn)
            {
                StartCoroutine(SetUpToTargetOnceISpawn(target));
            }
        }
    }

    IEnumerator SetUpToTargetOnceISpawn(Transform target)
    {
        // Polls every frame until spawn ends; the recursive call then re-runs every check with the
        // same target.
        while (stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn)
        {
            yield return null;
        }

        SetUpToTarget(target);
    }


    //Only alert when say they're in range
    public override void ChosenToAct()
    {
        if (isLockedOut)
        {
            return;
        }

        GameMode gameMode = GameModeManager.instance.gameMode;

        // && binds tighter than ||, so the actor acts either in action mode outside spawn, dizzy
        // and thrown, or in puzzle mode outside the spawn states.
        if (gameMode == GameMode.Action && stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn && stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy && stateMachine.CurrentBehaviorType != AIBehaviorType.Thrown ||
            gameMode == GameMode.Puzzle && (puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN && puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN_IN))
        {
            base.ChosenToAct();

            AlertEnemy();
        }
    }

    //Moves the enemy to the given grid position
    public override void StartMove_PuzzleMode(Vector2 gridPos)
    {
        if (isLockedOut)
            return;

        base.StartMove_PuzzleMode(gridPos);

        HasFinishedAllActions = false;

        // Passes the Vector2 as it is, where the green enemy converts it to a Point first.
        puzzleStateMachine.ChangeState(PPGirlAIStateNames.MOVING, new object[]{
            gridPos
        });
    }

    //Attack function that moves the ai toward their target during their attack phase
    public override void StartAttack_PuzzleMode()
    {
        if (isLockedOut || stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage)
            return;

        base.StartAttack_PuzzleMode();

        HasFinishedAllActions = false;

        // Called without arguments; the attack state works out its own target.
        puzzleStateMachine.ChangeState(PPGirlAIStateNames.ATTACKING);
    }

    public override void AlertEnemy()
    {
        if (stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage)
            return;

        if (GameModeManager.instance.gameMode == GameMode.Action)
        {
            if (targetPPG != null)
            {
                //Makes sure it doesn't cut the hit animation short in the case of the character being interupted before the previous attack
                if (stateMachine.CurrentBehaviorType != AIBehaviorType.Hurt || beingAutoAttacked)
                {
                    //Only attack if alive and it has received an order willing and able to attack
                    if (!isDead && AllowAttack)
                    {
                        if (beingAttackCoroutine != null)
                        {
                            // Stops the reset timer, so the being-attacked flags stay set while
                            // the attack runs.
                            StopCoroutine(beingAttackCoroutine);
                        }

                        stateMachine.SwitchToBehavior(AIBehaviorType.Attack, true, targetPPG);
                    }
                }
            }
        }
        else if (GameModeManager.instance.gameMode == GameMode.Puzzle)
        {
            puzzleStateMachine.ChangeState(PPGirlAIStateNames.ALERT);
        }
    }

    /// <summary>
    /// True builds a new list of the 3×3 tiles around the actor and registers them as dangerous
    /// under this actor; false removes them.
    /// </summary>
    public override void SetDangerTiles(bool isDangerous)
    {
        if (isDangerous)
        {
            Point pos = new Point();
            Point gridPos = GameGrid.instance.grid.WorldToGridPosition(transform.position);

            System.Collections.Generic.List<GameGridTileData> danger = new System.Collections.Generic.List<GameGridTileData>();

            for (int i = gridPos.x - 1; i <= gridPos.x + 1; i++)
            {
                for (int j = gridPos.y - 1; j <= gridPos.y + 1; j++)
                {
                    pos.x = i;
                    pos.y = j;

                    GameGridTileData gtd = GameGrid.instance.GetDataAtGridPosition(pos);
                    danger.Add(gtd);
                }
            }
            GameGrid.instance.SetTilesDangerous(this, danger);
        }
        else
        {
            GameGrid.instance.RemoveTilesAsDangerous(this);
        }
    }

    /// <summary>
    /// Counterable only while the current Attack behavior is flagged counterable and a target
    /// exists.
    /// </summary>
    public override bool CanBeCountered()
    {
        if (stateMachine.CurrentBehavior.BehaviorType == AIBehaviorType.Attack)
        {
            var attackBehavior = (MeleeAttackBehavior)stateMachine.CurrentBehavior;
            if (attackBehavior.counterable && targetPPG != null)
            {
                return true;
            }
        }

        return false;
    }

    public override void ForceIdleState()
    {
        // The action-mode branch does nothing; puzzle mode idles unless the actor is matching or
        // exiting.
        if (GameModeManager.instance.gameMode == GameMode.Action)
        {

        }
        else if (GameModeManager.instance.gameMode == GameMode.Puzzle && puzzleStateMachine.activeStateName != PPGirlAIStateNames.MATCH && stateMachine.CurrentBehaviorType != AIBehaviorType.ExitStage)
        {
            animationController.Play("Idle");
            puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
        }
    }

    /// <summary>
    /// X and y each draw their own radius (45–100) and angle, so each offset lies within ±100 on
    /// its axis; z is fixed at 0.
    /// </summary>
    public Vector3 FindPositionNearPPG(Transform ppg)
    {
        Transform target = ppg;

        Vector3 newPos = new Vector3();
        newPos.x = target.position.x + Random.Range(45.0f, 100.0f) * Mathf.Cos(Random.Range(0.0f, 360.0f));
        newPos.y = target.position.y + Random.Range(45.0f, 100.0f) * Mathf.Sin(Random.Range(0.0f, 360.0f));
        newPos.z = 0.0f;

        return newPos;
    }

    /// <summary>
    /// Returns the adjacent tile in the grid direction of the target, which may be diagonal,
    /// without checking whether it is occupied or on the grid.
    /// </summary>
    public override Point GetMovePositionTowardTarget_Puzzle(Transform target)
    {
        Vector3 dif = target.position - transform.position;
        dif.Normalize();

        Point dir = gameGrid.grid.WorldToGridDirection(dif);
        Point newPos = gameGrid.grid.WorldToGridPosition(transform.position) + dir;

        return newPos;
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        if (printVelocity)
        {
            Debug.Log(gameObject.name + " Velocity: " + rigidbody2d.velocity);
        }
    }
}
