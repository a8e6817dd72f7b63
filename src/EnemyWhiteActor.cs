/*
 * Controls a ghost enemy that never takes a turn, attacks, aims or reacts to damage, and moves
 * only when told to. Each mode switch plays a transition clip, fades the alpha to ghostAlpha in
 * action mode or to full in puzzle mode, and then wanders after a 2.5 second pause or goes idle.
 * Entering action mode starts a lifetime timer. When that timer runs out in action mode, Update
 * fades the actor to transparent over 2 seconds and then force-kills it.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class EnemyWhiteActor : EnemyActor {

    /// <summary>
    /// Seconds the actor may spend in action mode before fading away, counted from the moment the
    /// timer starts.
    /// </summary>
    public float actionModeAliveTime;
    private bool actionModeTimerStarted;
    /// <summary>
    /// The Time.time value at which the action-mode life runs out.
    /// </summary>
    private float actionModeTimer;

    private float timeLeft;

    [Range(0, 1)]
    public float ghostAlpha = 0.6f;

    private bool isFadingAway;
    /// <summary>
    /// True from the start of the fade-out until the next enable, so other code can tell that this
    /// ghost is dying.
    /// </summary>
    public bool IsFadingAway {
        get {
            return isFadingAway;
        }
    }

    private IEnumerator wanderCoroutine;

    protected override void Awake() {
        base.Awake();
    }

    protected override void OnEnable() {
        base.OnEnable();

        isFadingAway = false;

        // On enable the mode manager can still be null, so the check is skipped there; Start runs
        // it as well.
        if (GameModeManager.instance != null) {
            CheckGhostFade();
        }

    }

    protected override void Start() {
        base.Start();

        CheckGhostFade();
    }

    protected override void HandleGameModeChanged(GameMode newGameMode)
    {

        StopCoroutine("DelayedGameModeChanged");

        if (gameObject.activeInHierarchy) {
            StartCoroutine("DelayedGameModeChanged", newGameMode);
        }

    }

    IEnumerator DelayedGameModeChanged(GameMode newGameMode) {

        // Any pending wander is cancelled before the frame delay, so it cannot fire in the new
        // mode.
        if (wanderCoroutine != null) {
            StopCoroutine(wanderCoroutine);
        }

        yield return new WaitForEndOfFrame();

        if (InFusionProcess ||
            (stateMachine.CurrentBehaviorType == AIBehaviorType.ExitStage && GameModeManager.instance.gameMode == GameMode.Action && stateMachine.CurrentBehavior.isActive)) {

            CancelChosenToAct();

            yield break;
        }

        stateMachine.DisableAllBehavior();

        puzzleStateMachine.ChangeState( PPGirlAIStateNames.NULL );

        StopPhysicsMove();

        if (!isDead) {
            // Flip
            if (newGameMode == GameMode.Action) {
                // Entering action mode plays Transition and leaving it plays Transition_Action,
                // then the matching idle clip is queued.
                animationController.Play("Transition", true);
            }
            else {
                animationController.Play("Transition_Action", true);
            }
            animationController.AddToQueue(newGameMode == GameMode.Action ? "IdleGhost" : "Idle");
            CancelChosenToAct();
        }

        if (newGameMode == GameMode.Puzzle) {
            // The flip bonus is granted on every switch into puzzle mode, even when the ghost is
            // dead.
            TriggerFlipBonus();
        }

        CheckGhostFade();

        float timer = 0f;
        // Waits the length of the Transition clip, even when Transition_Action was the one played.
        while (timer < animationController.GetClipByName("Transition").animation.duration) {
            timer += Time.deltaTime;
            yield return null;
        }

        // The ghost settles only if it was not picked to act and its puzzle state is not busy with
        // matching, alert, being thrown or being bumped: it wanders in action mode and idles in
        // puzzle mode.
        if (!IsChosenToAct &&
            !_puzzleStateMachine.activeStateName.Equals( PPGirlAIStateNames.MATCH ) &&
            !_puzzleStateMachine.activeStateName.Equals( PPGirlAIStateNames.MATCH_BEAM ) &&
            !_puzzleStateMachine.activeStateName.Equals( PPGirlAIStateNames.CHECK_MATCH ) &&
            !_puzzleStateMachine.activeStateName.Equals( PPGirlAIStateNames.ALERT ) &&
            !_puzzleStateMachine.activeStateName.Equals( PPGirlAIStateNames.THROWN ) &&
            !_puzzleStateMachine.activeStateName.Equals( PPGirlAIStateNames.THROWN_LOOP ) &&
            !_puzzleStateMachine.activeStateName.Equals( PPGirlAIStateNames.BUMP )) {

            if (newGameMode == GameMode.Action) {
                wanderCoroutine = DelayBeforeWander();
                StartCoroutine(wanderCoroutine);
            }
            else {
                puzzleStateMachine.ChangeState( PPGirlAIStateNames.IDLE );
            }
        }
    }

    IEnumerator DelayBeforeWander() {

        float timer = 0f;
        while (timer < 2.5f) {
            timer += Time.deltaTime;
            yield return null;
        }
        stateMachine.SwitchToBehavior(AIBehaviorType.Wander, true);

    }



    private void CheckGhostFade() {
        GameMode currentGameMode = GameModeManager.instance.gameMode;

        // A timer still running when puzzle mode returns is reset, so the next action mode starts
        // a full life. Example: with actionModeAliveTime 10, action at t=0 and puzzle at t=4, a
        // return to action at t=20 sets the deadline to 30. A timer that has already expired stays
        // started.
        if (actionModeTimerStarted && Time.time < actionModeTimer && currentGameMode == GameMode.Puzzle) {
            actionModeTimerStarted = false;
        }

        if (!actionModeTimerStarted && currentGameMode == GameMode.Action) {
            actionModeTimerStarted = true;
            actionModeTimer = Time.time + actionModeAliveTime;
        }

        CheckGhostAlpha_GameMode(currentGameMode);
    }

    private void CheckGhostAlpha_GameMode(GameMode gameMode) {
        if (animationController != null) {
            if (gameMode == GameMode.Action) {
                // Alpha is tweened linearly over 0.33 s; any other mode leaves the alpha
                // unchanged.
                DOTween.ToAlpha(() => animationController.animator.color, x => animationController.animator.color = x, ghostAlpha, 0.33f).SetEase(Ease.Linear);
            }
            else if (gameMode == GameMode.Puzzle) {
                DOTween.ToAlpha(() => animationController.animator.color, x => animationController.animator.color = x, 1f, 0.33f).SetEase(Ease.Linear);
            }
        }
        else {
            Debug.Log("Tried to Check Ghost Fade but animationController was NULL");
        }
    }

    protected override void Update() {
        base.Update();

        // Expiry counts only in action mode; the flag is cleared first so the fade-out starts just
        // once.
        if (actionModeTimerStarted && Time.time > actionModeTimer && _gameModeManager.gameMode == GameMode.Action) {
            actionModeTimerStarted = false;
            Disappear_ActionMode();
        }
    }

    private void Disappear_ActionMode() {
        isFadingAway = true;

        // Kills the transform's running tweens without completing them, so any motion stops during
        // the fade.
        transform.DOKill(false);

        stateMachine.SwitchToBehavior(AIBehaviorType.Idle);

        puzzleStateMachine.ChangeState( PPGirlAIStateNames.IDLE );

        StartCoroutine(Disappear());
    }

    IEnumerator Disappear() {

        yield return new WaitForSeconds(0.04f);

        // Fades the sprite alpha to zero over 2 seconds, and the coroutine waits for the tween to
        // finish before ForceDie.
        Tween disappearTween = DOTween.ToAlpha(() => animationController.animator.color, x => animationController.animator.color = x, 0f, 2f).SetEase(Ease.Linear);

        yield return disappearTween.WaitForCompletion();

        ForceDie();
    }


    public override bool CanBeCountered() {
        return false;
    }

    public override void StartAttack_PuzzleMode() {
        base.StartAttack_PuzzleMode();
    }

    public override void StartMove_PuzzleMode(Vector2 gridPos) {
        if (!isLockedOut) {
            base.StartMove_PuzzleMode(gridPos);
            HasFinishedAllActions = false;

            puzzleStateMachine.ChangeState( PPGirlAIStateNames.MOVING , gridPos );
        }

    }

    public override void ChosenToAct() {
        // Wander Ghost nothing acts
    }
    public override void AlertEnemy() {
        // Not on

    }

    public override void SetUpToTarget(Transform target) {
        // Not on

    }



    protected override void DamageTaken(DamageInfo damageInfo) {

    }


    public override void SetDangerTiles(bool isDangerous) {
        // Not on
    }

    public override bool InRangeToAttackPuzzle() {
        return false;
    }

    public override Point GetMovePositionTowardTarget_Puzzle(Transform target) {

        Vector3 targetPos = target.position - transform.position;

        Vector3 targetDir = targetPos.normalized;
        // The world direction to the target, converted to a grid step, is added to the ghost's
        // current cell.
        Point normalPoint = gameGrid.grid.WorldToGridDirection(targetDir);

        Point newPoint = gameGrid.grid.WorldToGridPosition(this.transform.position) + normalPoint;

        return newPoint;
    }

}
