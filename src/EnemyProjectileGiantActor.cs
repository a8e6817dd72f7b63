/*
 * Drives a giant enemy that, in action mode, either fires a projectile attack at its target when
 * close enough or walks toward it, and in puzzle mode registers move, alert and melee attack
 * states on the puzzle state machine. On enable it waits for the end of the frame, registers
 * itself with the tutorial and picks a target through PursueNewTarget. Only super-combo hits
 * interrupt it. It can never be countered and never counts as in range for a puzzle attack. On
 * death it plays its clip, spawns an explosion and one eye cube per fused enemy, then leaves the
 * big-enemy list and returns to the pool.
 */
using UnityEngine;
using System.Collections;

public class EnemyProjectileGiantActor : GiantEnemyActor {

    public float attackRange = 50f;

    protected override void Awake()
    {
        base.Awake();

        _puzzleStateMachine.AddState(PPGirlAIStateNames.MOVING, new MoveToGridPosBehavior( this ));
        // The ATTACKING state gets a melee puzzle behavior, yet InRangeToAttackPuzzle below always
        // returns false for this actor.
        _puzzleStateMachine.AddState(PPGirlAIStateNames.ALERT, new EnemyAlert_Behavior_Puzzle( this ));
        _puzzleStateMachine.AddState( PPGirlAIStateNames.ATTACKING , new MeleeAttackPuzzleBehavior( this ) );
    }

    protected override void HandleGameModeChanged(GameMode newGameMode)
    {
        // Every game mode change turns off the projectile behavior's laser, whichever mode is
        // being entered.
        stateMachine.GetBehavior<ProjectileAttackGiantOrangeBehavior>().DisableLaser();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        StartCoroutine(Initialize());
    }

    IEnumerator Initialize() {
        // Waits until the end of the current frame before touching the tutorial singleton and
        // choosing a target.
        yield return new WaitForEndOfFrame();
        Tutorial.instance.giantEnemyActor = this;
        Tutorial.instance.SetTutorial(Tutorial.Step.BigEnemy);
        PursueNewTarget();
    }

    public override bool InRangeToAttackPuzzle() {
        return false;
    }

    public bool InRangeToAttackAction(Transform target) {

        // In range means within attackRange by 3D distance and also less than 20 units apart on x.
        // Example: with attackRange 50, a target 30 left and 30 up is about 42.4 away, so the
        // first test passes, but the x gap of 30 fails the second.
        if (Vector3.Distance(target.position, transform.position) <= attackRange) {
            if (Mathf.Abs(target.position.x - transform.position.x) < 20f) {
                return true;
            }

        }
        return false;
    }

    protected override void DamageTaken(DamageInfo damageInfo) {
        // Only a super combo or its final hit switches to Hurt; any other damage type leaves the
        // current behavior running.
        if (damageInfo.damageType == DamageType.SuperCombo || damageInfo.damageType == DamageType.SuperComboFinalHit) {
            stateMachine.SwitchToBehavior(AIBehaviorType.Hurt, true, new object[] {damageInfo});
        }
    }

    public override void PursueNewTarget(Transform specificTarget = null) {

        // With no specific target, an existing target is kept and a random one is fetched only
        // when none is set. A non-null specificTarget always replaces the current target.
        if (targetPPG == null && specificTarget == null) {
            targetPPG = EnemyAIManager.instance.GetRandomPPG();
        }
        else if (specificTarget) {
            targetPPG = specificTarget;
        }

        // If no target could be found, no behavior is changed.
        if (targetPPG != null) {
            // The chosen behavior is disabled first and then switched to, with the target passed
            // as its argument.
            if (InRangeToAttackAction(targetPPG)) {
                stateMachine.GetBehavior(AIBehaviorType.ProjectileAttack).DisableBehavior();
                stateMachine.SwitchToBehavior(AIBehaviorType.ProjectileAttack, true, new object[] { targetPPG });
            }
            else {
                stateMachine.GetBehavior(AIBehaviorType.MoveToTarget).DisableBehavior();
                stateMachine.SwitchToBehavior(AIBehaviorType.MoveToTarget, true, new object[] { targetPPG});
            }
        }


    }

    public override void SetUpToTarget(Transform target) {

        // Only acts in action mode. With a target set and not spawning, hurt or dead, it moves
        // toward the given target rather than targetPPG. During Spawn it retries once spawning
        // ends; in any other case the call does nothing.
        if (GameModeManager.instance.gameMode == GameMode.Action) {

            if (targetPPG != null && stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn
                && stateMachine.CurrentBehaviorType != AIBehaviorType.Hurt && !isDead) {

                stateMachine.SwitchToBehavior(AIBehaviorType.MoveToTarget, true, new object[] { target});
            }
            else if (stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn) {
                StartCoroutine(SetUpToTargetOnceISpawn(target));
            }
        }
    }

    IEnumerator SetUpToTargetOnceISpawn(Transform target) {
        // Polls once per frame until the state machine leaves Spawn, then reruns SetUpToTarget,
        // which checks mode and state again at that moment.
        while (stateMachine.CurrentBehaviorType == AIBehaviorType.Spawn) {
            yield return null;
        }

        SetUpToTarget(target);
    }

    public override void ChosenToAct() {
        // Can't be chosen when locked or spawning

        if (!isLockedOut &&
            stateMachine.CurrentBehaviorType != AIBehaviorType.Spawn &&
            puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN &&
            puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN_IN &&
            stateMachine.CurrentBehaviorType != AIBehaviorType.Dizzy &&
            stateMachine.CurrentBehaviorType != AIBehaviorType.Thrown) {
            base.ChosenToAct();

            // In action mode the alert starts the Attack behavior at once, so being chosen leads
            // straight into an attack.
            AlertEnemy();
        }
    }


    public override void StartMove_PuzzleMode( Vector2 gridPos ) {
        if( !isLockedOut ) {
            base.StartMove_PuzzleMode( gridPos );
            HasFinishedAllActions = false;

            puzzleStateMachine.ChangeState( PPGirlAIStateNames.MOVING , gridPos );
        }
    }

    public override void StartAttack_PuzzleMode() {
        if (!isLockedOut && stateMachine.CurrentBehaviorType != AIBehaviorType.ExitStage) {
            base.StartAttack_PuzzleMode();
            HasFinishedAllActions = false;

            puzzleStateMachine.ChangeState(PPGirlAIStateNames.ATTACKING);
        }
    }

    public override void AlertEnemy() {
        // An enemy that is leaving the stage ignores alerts.
        if (stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage) {
            return;
        }

        if (GameModeManager.instance.gameMode == GameMode.Action) {

            if (targetPPG != null) {

                stateMachine.SwitchToBehavior(AIBehaviorType.Attack, true, new object[] { targetPPG});
            }
        }
        else if (GameModeManager.instance.gameMode == GameMode.Puzzle) {

            puzzleStateMachine.ChangeState(PPGirlAIStateNames.ALERT);
        }


    }

    public override bool CanBeCountered() {
        return false;
    }

    public override void ForceIdleState() {
        // Action mode has no idle handling here; in puzzle mode it idles unless it is matching or
        // leaving the stage.
        if (GameModeManager.instance.gameMode == GameMode.Action) {

        }
        else if (GameModeManager.instance.gameMode == GameMode.Puzzle && puzzleStateMachine.activeStateName != PPGirlAIStateNames.MATCH && stateMachine.CurrentBehaviorType != AIBehaviorType.ExitStage) {
            animationController.Play("Idle");

            puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
        }
    }

    public Vector3 FindPositionNearPPG(Transform ppg) {
        Transform t = ppg;
        Vector3 pos = new Vector3();

        // Four separate random draws: a radius of 45 to 100 and an angle for each axis, so the x
        // and y offsets are independent and each at most 100 units from the target; z is flattened
        // to 0.
        pos.x = t.position.x + UnityEngine.Random.Range(45f, 100f) * Mathf.Cos(UnityEngine.Random.Range(0f, 360f));
        pos.y = t.position.y + UnityEngine.Random.Range(45f, 100f) * Mathf.Sin(UnityEngine.Random.Range(0f, 360f));
        pos.z = 0f;

        return pos;
    }

    public override Point GetMovePositionTowardTarget_Puzzle(Transform target) {

        // The world direction to the target is converted into a grid step, which is then added to
        // the actor's own grid cell.
        Vector3 targetPos = target.position - transform.position;

        Vector3 targetDir = targetPos.normalized;

        Point normalPoint = gameGrid.grid.WorldToGridDirection(targetDir);

        Point newPoint = gameGrid.grid.WorldToGridPosition(transform.position) + normalPoint;

        return newPoint;
    }

    public override void SetDangerTiles(bool isDangerous) {
    }

    protected override IEnumerator DeathAnimation() {
        animationController.Play("Death",true);
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_orangegiant_death", GFAudioManager.SFX_GROUP, string.Empty, 1);
        // Waits while the Death clip is still playing; if another clip replaces it, the loop ends
        // early.
        while (animationController.animator.isPlaying && animationController.currentClip.name.Equals("Death")) {
            yield return null;
        }

        GameObject go = ObjectPool.GetObjectFromResource("Prefabs/FX/PurpleLarge_DeathExplosion", animationController.transform.position, true);


        // Spawns one eye cube per fused enemy, coloured purple or orange to match the enemy type;
        // any other type gets no colour update.
        for (int i = 0; i < enemiesFused; i++) {
            GameObject eyeCube = ObjectPool.GetObjectFromResource("Prefabs/FX/EyeCube", animationController.transform.position, true);
            if (enemyType == EnemyType.PurpleBig) {
                eyeCube.GetComponent<EyeCubeDeath>().UpdateToColorType(EyeCube.Type.Purple);
            }
            if (enemyType == EnemyType.OrangeBig) {
                eyeCube.GetComponent<EyeCubeDeath>().UpdateToColorType(EyeCube.Type.Orange);
            }
            eyeCube.GetComponent<EyeCubeDeath>().Initialize(this.transform);
        }
        animationController.animator.sortingOrder = 0;
        // Removed from the big-enemy list before pooling, so the manager stops tracking it.
        EnemyAIManager.instance.bigEnemyList.Remove(GetComponent<GameGridObject>());
        ObjectPool.PoolObject(this.gameObject, false);
    }
}
