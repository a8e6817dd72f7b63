/*
 * Drives every enemy's turn-taking in two game modes, switching between them when GameModeManager
 * raises GameModeChanged. In puzzle mode, each enemy turn from TurnController runs
 * PuzzleModeSequence. One turn picks and marks enemies, and the next turn makes them attack or
 * step one grid cell toward the nearest PPG. In action mode, a looping coroutine rebuilds the
 * enemy set, gives targets to enemies without a living one, and releases random attackers in
 * staggered waves. Entering action mode fuses neighbouring enemy groups into giant enemies, and
 * entering puzzle mode or game over splits them again; fusedEnemyLists and bigEnemyList carry that
 * state between the two steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Behavior of all enemies.
/// </summary>
public class EnemyAIManager : MonoBehaviour
{
    private GameGrid gameGrid;
    /// <summary>
    /// Enemies eligible this round, rebuilt each round: puzzle mode maps each enemy to the grid
    /// cell it was found in; action mode stores -1,-1 because positions are not used there.
    /// </summary>
    private Dictionary<EnemyActor, Vector2> activeEnemies = new Dictionary<EnemyActor, Vector2>();
    /// <summary>
    /// Puzzle-mode phase flag: false means the next enemy turn picks enemies, true means the next
    /// enemy turn carries out the picks stored in enemiesChosenToAtk.
    /// </summary>
    private bool enemiesQueuedForAttack;
    /// <summary>
    /// Puzzle mode keeps this list between the picking turn and the acting turn; action mode holds
    /// the current wave here.
    /// </summary>
    private List<EnemyActor> enemiesChosenToAtk = new List<EnemyActor>();

    public static EnemyAIManager instance;
    public bool debugActionMode = false;
    [SerializeField]
    private float minSecondsToAttackGroups = 2f;
    [SerializeField]
    private float maxSecondsToAttackGroups = 5f;
    [SerializeField]
    public float minSecondsBetweenAttackers = .33f;
    /// <summary>
    /// Upper bound of the random delay between consecutive attackers in a wave; see
    /// QueueEnemyAttacks for when the delay is skipped.
    /// </summary>
    [SerializeField]
    private float maxSecondsBetweenAttackers = .6f;
    
    /// <summary>
    /// Compared against Random.value only on puzzle-mode picking turns; at 1 the roll always
    /// passes, and at 0 it passes only when Random.value returns exactly 0.
    /// </summary>
    [Range(0f,1f)]
    [SerializeField]
    private float chanceForEnemiesToAttack = 1f;

    /// <summary>
    /// Target sizes of one pick; PickRandomEnemies subtracts enemies already marked as chosen, so a
    /// pick may add fewer.
    /// </summary>
    public int numOfEnemiesToAttack_Puzzle = 2;
    public int numOfEnemiesToAttack_Action = 5;
    public int minNumberOfEnemiesForNextTurn_Action = 3;
    public int maxNumberOfEnemiesPuzzleToAction = 6;
    private float turnCounter = 0;

    private bool allowEnemyFusing = true;
    /// <summary>
    /// Groups of small enemies that were fused into giants; the giants themselves are kept in
    /// bigEnemyList, and both lists are handed together to the FuseEnemies helpers.
    /// </summary>
    private List<List<GameGridObject>> fusedEnemyLists = new List<List<GameGridObject>>();
    public List<GameGridObject> bigEnemyList = new List<GameGridObject>();
    /// <summary>
    /// Smallest group size passed to FuseEnemies.GetFuseGroups, and the default cap on giants
    /// created by one fusion pass, unless the spawner overrides it.
    /// </summary>
    public int minFuseGroupSize = 2;
    public int maxGiantFusedEnemies = 1;

    public bool allowPuzzleModeUpdate = true;

    private bool _allowActionModeUpdate = true;
    IEnumerator actionModeUpdateCoroutine;

    /// <summary>
    /// Setting this to false stops the running action mode coroutine; setting it to true restarts it.
    /// </summary>
    public bool allowActionModeUpdate
    {
        get { return _allowActionModeUpdate; }
        set  
        {
            // The field is stored before the coroutine is touched, because ActionModeUpdate tests
            // _allowActionModeUpdate at the top of every loop pass.
            _allowActionModeUpdate = value;
            if (!_allowActionModeUpdate)
            {
                if (actionModeUpdateCoroutine != null)
                {
                    StopCoroutine(actionModeUpdateCoroutine);
                }
            }
            else
            {
                // Any running loop is stopped before a fresh one starts, so setting true twice
                // never leaves two action loops running at once.
                if (actionModeUpdateCoroutine != null)
                {
                    StopCoroutine(actionModeUpdateCoroutine);
                }
                actionModeUpdateCoroutine = ActionModeUpdate();
                StartCoroutine(actionModeUpdateCoroutine);
            }  
        }
    }

    private void Awake()
    {
        // The last EnemyAIManager to wake becomes the shared instance.
        instance = this;
    }

    void OnDestroy()
    {
        // The static reference is cleared only if it still points to this object, so a newer
        // manager that has replaced it is left alone.
        if (instance != null && instance == this)
        {
            instance = null;
        }

        if (GameModeManager.instance != null)
        {
            GameModeManager.instance.GameModeChanged -= HandleGameModeChanged;
        }
        if (GameController.instance != null)
        {
            GameController.instance.GameOver -= HandleGameOver;
        }
    }

    IEnumerator Start()
    {
        // Start runs as a coroutine; the grid is cached at once, but the mode and game-over
        // subscriptions are made only after a 0.1 s wait.
        gameGrid = GameGrid.instance;

        yield return new WaitForSeconds(.1f);

        GameModeManager.instance.GameModeChanged += HandleGameModeChanged;
        // The handler is called once directly, so the current mode gets set up even though no
        // change event has fired yet.
        HandleGameModeChanged(GameModeManager.instance.gameMode);

        GameController.instance.GameOver += HandleGameOver;
    }

    void HandleGameModeChanged(GameMode gameMode)
    {
        if (gameMode == GameMode.Puzzle)
        {
            TurnController.instance.onEnemyTurn += PuzzleTurnStart;
            PuzzleModeInitialize();
        }
        else if (gameMode == GameMode.Action)
        {
            // An enemy turn left open from puzzle mode is closed first, so TurnController does not
            // stay waiting for a puzzle sequence that will no longer run.
            if (TurnController.isEnemyTurn)
            {
                Debug.Log("Is enemy turn in action mode, exit it");
                TurnController.ForceEnemyTurnTaken();
            }

            // Unsubscribing stops further puzzle turns from starting PuzzleModeSequence while the
            // action loop runs.
            TurnController.instance.onEnemyTurn -= PuzzleTurnStart;
            StartCoroutine(ActionModeInitialize());
        }
    }

    void HandleGameOver()
    {
        // At game over, any fused giants are split back into their members in the same way as when
        // puzzle mode starts.
        if (allowEnemyFusing)
        {
            StartCoroutine(DelayStartDefuse());
        }
    }
    #region Puzzle Mode

    protected void PuzzleModeInitialize()
    {
        // Stops every coroutine on this component, including the action loop and any pending giant
        // activation, before defusing starts.
        StopAllCoroutines();
        if (allowEnemyFusing)
        {
            StartCoroutine(DelayStartDefuse());
        }
    }

    protected virtual void PuzzleTurnStart()
    {
        // The string overloads are used so that a sequence still running from an earlier turn is
        // stopped before a new one starts.
        StopCoroutine("PuzzleModeSequence");
        StartCoroutine("PuzzleModeSequence");
    }

    protected virtual IEnumerator PuzzleModeSequence()
    {
        // Enemy turns alternate: a picking turn marks enemies with ChosenToAct, and the following
        // turn makes each one either attack if in range or try to move.
        yield return new WaitForSeconds(.1f);

        // In puzzle mode the candidates are whatever enemies sit on grid cells right now.
        RefreshEnemyDictionaryPuzzle();
        // Handle selecting enemies to attack
        if (!enemiesQueuedForAttack && allowPuzzleModeUpdate)
        {
            // if random roll
            if (Random.value <= chanceForEnemiesToAttack)
            {
                // If the pick comes back empty, the flag stays false, so the next enemy turn tries
                // picking again instead of acting.
                enemiesChosenToAtk = PickRandomEnemies(numOfEnemiesToAttack_Puzzle);
                foreach (EnemyActor enemy in enemiesChosenToAtk)
                {
                    enemy.ChosenToAct();
                }

                if (enemiesChosenToAtk.Count > 0)
                {
                    enemiesQueuedForAttack = true;
                }
            }
            else
            {
                Debug.Log("Your lucky enough to not have any enemies act this turn");
            }
        }
        else if (enemiesQueuedForAttack && allowPuzzleModeUpdate)
        {
            List<EnemyActor> enemyActorsThatMove = new List<EnemyActor>();
            // Enemies that have been matched, bumped, caught, thrown or are still spawning since
            // being picked drop out before acting.
            enemiesChosenToAtk = RemoveInvalidChosenEnemies(enemiesChosenToAtk);
            foreach (EnemyActor enemy in enemiesChosenToAtk)
            {
                if (enemy == null)
                {
                    continue;
                }
                
                if (enemy.IsChosenToAct)
                {
                    if (enemy.InRangeToAttackPuzzle() && enemy.HasAnAttack)
                    {
                        enemy.StartAttack_PuzzleMode();
                    }
                    else
                    {
                        enemyActorsThatMove.Add(enemy);
                    }
                }
                else if (enemy.puzzleStateMachine.activeStateName != PPGirlAIStateNames.DIZZY)
                {
                    enemy.ForceIdleState();
                }
            }

            List<EnemyActor> rejectedEnemies;
            // Enemies whose destination cell is occupied are in neither returned list; they fall
            // through to the ALERT check below.
            List<KeyValuePair<EnemyActor, Point>> chosenToMoveList = FindMovePositionsFor(enemyActorsThatMove, out rejectedEnemies);

            for (int i = 0; i < chosenToMoveList.Count; i++)
            {
                Grid2D gridCorners = gameGrid.grid;
                // The grid swap runs before the move animation starts, so the grid already holds
                // the enemy at its destination while it is still moving.
                Point chosenEnemyGridPosition = gridCorners.WorldToGridPosition(chosenToMoveList[i].Key.transform.position);
                gameGrid.SwapObjects(chosenEnemyGridPosition, chosenToMoveList[i].Value);
                chosenToMoveList[i].Key.StartMove_PuzzleMode((Vector2)chosenToMoveList[i].Value);
            }

            foreach (EnemyActor enemy in rejectedEnemies)
            {
                if (enemy == null)
                {
                    continue;
                }
                enemy.CancelChosenToAct();
                enemy.ForceIdleState();
            }

            // Any picked enemy still in ALERT after the attack and move steps did not act this
            // turn, so it is released and idled.
            foreach (EnemyActor enemy in enemiesChosenToAtk)
            {
                if (enemy.puzzleStateMachine.activeStateName == PPGirlAIStateNames.ALERT)
                {
                    enemy.CancelChosenToAct();
                    enemy.ForceIdleState();
                }
            }

            enemiesQueuedForAttack = false;
            enemiesChosenToAtk.Clear();
        }

        // The turn is handed back only after every spawned enemy reports its actions done; this
        // wait also runs when allowPuzzleModeUpdate is false.
        while (!AllEnemiesFinishedActions())
        {
            yield return null;
        }

        TurnController.ForceEnemyTurnTaken();
    }

    private List<KeyValuePair<EnemyActor, Point>> FindMovePositionsFor(List<EnemyActor> chosenToMove, out List<EnemyActor> rejectedEnemies)
    {
        // Each enemy aims one step toward its nearest living PPG, and only steps into empty cells
        // are kept as candidates.
        List<KeyValuePair<EnemyActor, Point>> enemyMoveDestPairs = new List<KeyValuePair<EnemyActor, Point>>();
        rejectedEnemies = new List<EnemyActor>();

        foreach (EnemyActor enemy in chosenToMove)
        {
            Transform targettingPPG = FindNearestPPGTo(enemy.transform);
            Point moveDest = enemy.GetMovePositionTowardTarget_Puzzle(targettingPPG);

            // If there is no object where the enemy wants to move, add to accepted list
            if (gameGrid.GetObjectAtGridPosition(moveDest) == null)
            {
                enemyMoveDestPairs.Add(new KeyValuePair<EnemyActor, Point>(enemy, moveDest));
            }
        }

        //If there are enemies that want to move to the same destination, deny one of them
        for (int outterIndex = 0; outterIndex < enemyMoveDestPairs.Count; outterIndex++)
        {
            for (int innerIndex = 0; innerIndex < enemyMoveDestPairs.Count; innerIndex++)
            {
                if (enemyMoveDestPairs[outterIndex].Value == enemyMoveDestPairs[innerIndex].Value)
                {
                    if (enemyMoveDestPairs[outterIndex].Key != enemyMoveDestPairs[innerIndex].Key) //Makes sure it doesn't compare with itself
                    {
                        enemyMoveDestPairs[outterIndex] = new KeyValuePair<EnemyActor, Point>(enemyMoveDestPairs[outterIndex].Key, Point.zero);
                    }
                }
            }
        }

        // The walk runs backwards so RemoveAt does not shift pairs that are still to be checked.
        for (int i = enemyMoveDestPairs.Count - 1; i >= 0; i--)
        {
            if (enemyMoveDestPairs[i].Value == Point.zero)
            {
                Debug.Log("Enemy removed from movement due to having dulplicate destinations.", enemyMoveDestPairs[i].Key.gameObject);
                rejectedEnemies.Add(enemyMoveDestPairs[i].Key);
                enemyMoveDestPairs.RemoveAt(i);
            }
        }

        return enemyMoveDestPairs;
    }

    public bool AllEnemiesFinishedActions()
    {
        // Every spawned enemy is checked, not only the ones chosen this turn; a single unfinished
        // one makes the result false.
        bool finishedActions = true;

        foreach (GameObject enemyObj in SpawnerManager.instance.enemies)
        {
            EnemyActor enemy = enemyObj.GetComponent<EnemyActor>();
            if (!enemy.HasFinishedAllActions)
            {
                finishedActions = false;
            }
        }

        return finishedActions;
    }

    private List<EnemyActor> RemoveInvalidChosenEnemies(List<EnemyActor> enemyList)
    {
        // Works on a copy, so the caller's list is left untouched and the result can replace it.
        List<EnemyActor> currentEnemyList = new List<EnemyActor> (enemyList);

        for (int i = currentEnemyList.Count-1; i >= 0; i--)
        {
            string enemyState = currentEnemyList[i].puzzleStateMachine.activeStateName;
            if (enemyState == PPGirlAIStateNames.NULL
                || enemyState == PPGirlAIStateNames.MATCH
                || enemyState == PPGirlAIStateNames.MATCH_BEAM
                || enemyState == PPGirlAIStateNames.BUMP
                || enemyState == PPGirlAIStateNames.CAUGHT
                || enemyState == PPGirlAIStateNames.THROWN
                || enemyState == PPGirlAIStateNames.SPAWN
                ||enemyState == PPGirlAIStateNames.SPAWN_IN)
            {
                currentEnemyList.RemoveAt(i);
            }
        }

        return currentEnemyList;
    }
    #endregion Puzzle Mode

    #region Action Mode

    private IEnumerator ActionModeInitialize()
    {
        // Picks from puzzle mode do not carry into the action loop.
        enemiesChosenToAtk.Clear();

        if (allowEnemyFusing)
        {
            StartFuseEnemies();
            // The 2.5 s pause gives fused groups time to gather before the first action round
            // begins.
            yield return new WaitForSeconds(2.5f);
        }

        if (actionModeUpdateCoroutine != null)
        {
            StopCoroutine(actionModeUpdateCoroutine);
        }
        actionModeUpdateCoroutine = ActionModeUpdate();
        StartCoroutine(actionModeUpdateCoroutine);
    }

    private IEnumerator ActionModeUpdate()
    {

        // Runs once per loop start, before the first round.
        SpawnerManager.instance.CheckMaxEnemiesAllowedPuzzleToAction();

        while (_allowActionModeUpdate)
        {
            // In swipe testing mode the loop only yields a frame per pass, so no enemy is picked
            // or retargeted.
            if (!GameSettings.instance.swipeTestingMode)
            {
                if (debugActionMode)
                {
                    Debug.Log("------------------------------");
                }
                if (debugActionMode)
                {
                    Debug.Log("1. ---Start Action Update Loop");
                }

                // A one-second pause follows any round that produced attackers; a round that found
                // none goes straight to the next refresh.
                if (enemiesChosenToAtk.Count > 0 )
                {
                    yield return new WaitForSeconds(1f);
                }

                RefreshEnemyDictionaryAction();

                if (debugActionMode)
                {
                    Debug.Log("2. Initialize Horde");
                }

                InitializeHordeActionMode();

                if (debugActionMode)
                {
                    Debug.Log("3. Waiting to Select Attackers");
                }

                yield return new WaitForSeconds(Random.Range(minSecondsToAttackGroups, maxSecondsToAttackGroups));

                // check for and split up fused enemies that have missing members
                if (fusedEnemyLists.Count > 0)
                {
                    // Giants whose member group lost an enemy during the wait are broken up before
                    // new attackers are picked.
                    FuseEnemies.DestroyGroupsWithMissingMembers(fusedEnemyLists, bigEnemyList);
                }

                if (activeEnemies.Count > 0)
                {
                    if (debugActionMode)
                    {
                        Debug.Log("4. Pick Enemies to Attack");
                    }

                    // The previous wave is dropped here; enemies from it still marked
                    // IsChosenToAct count against the new pick in PickRandomEnemies.
                    enemiesChosenToAtk.Clear();
                    foreach (EnemyActor enemy in PickRandomEnemies(numOfEnemiesToAttack_Action))
                    {
                        if ( !enemiesChosenToAtk.Contains(enemy) && enemy.HasAnAttack )
                        {
                            enemiesChosenToAtk.Add(enemy);
                        }

                        
                    }

                    if (debugActionMode)
                    {
                        Debug.Log("5. Wait for enemy attack queues");
                    }

                    // The loop waits until every attacker in the wave has been released before
                    // ending the round.
                    yield return StartCoroutine(QueueEnemyAttacks(enemiesChosenToAtk));

                    if (debugActionMode)
                    {
                        Debug.Log("    5A. Finish Enemy attack queues");
                    }
                }

                if (debugActionMode)
                {
                    Debug.Log("6. ---Finish Action Update Loop");
                }

                if (debugActionMode)
                {
                    Debug.Log("*******************************");
                }
            }
            else
            {
                yield return null;
            }
        }
    }

    public void InitializeHordeActionMode()
    {

        // The dictionary keys are copied into a local list with the same name as the field, and
        // the loop walks that copy.
        List<EnemyActor> activeEnemies = new List<EnemyActor>(this.activeEnemies.Keys);
        foreach (EnemyActor enemy in activeEnemies)
        {
            if (!CanEnemyBeChosen(enemy))
            {
                continue;
            }
            // Only enemies without a living target and able to attack are retargeted, so existing
            // live targets are kept.
            if (enemy.TargetPPG == null || !IsPPGAlive(enemy.TargetPPG))
            {
                if (enemy.HasAnAttack)
                {
                    Transform targettingPPG = GetRandomPPG();
                    enemy.SetTarget(targettingPPG);
                    enemy.SetUpToTarget(targettingPPG);
                }
            }
        }
    }

    private IEnumerator QueueEnemyAttacks(List<EnemyActor> enemies)
    {
        // Every released attacker is followed by a random delay, except that every fourth active
        // attacker resets the counter and skips the delay. Example: five active enemies wait after
        // the 1st, 2nd, 3rd and 5th, but not after the 4th; an inactive enemy is not released but
        // still causes a delay.
        int numToLetThroughAtOnce = 4;
        int numLetThrough = 0;

        for (int i = 0; i < enemies.Count; i++)
        {
            if (enemies[i].gameObject.activeInHierarchy)
            {
                // An attacker with no target gets a random living PPG just before release.
                if (enemies[i].TargetPPG == null)
                {
                    enemies[i].SetTarget(GetRandomPPG());
                }

                enemies[i].ChosenToAct();
                numLetThrough++;
            }

            if (numLetThrough >= numToLetThroughAtOnce)
            {
                numLetThrough = 0;
            }
            else
            {
                yield return new WaitForSeconds(Random.Range(minSecondsBetweenAttackers, maxSecondsBetweenAttackers));
            }
        }
    }

    private void PrintChosenEnemies()
    {
        Debug.Log("----Printing Chosen Enemies List---- Time: " + Time.time);
        
        // Debug helper that logs only chosen entries that are still present, active and marked as
        // chosen.
        if (enemiesChosenToAtk.Count > 0)
        {
            foreach (EnemyActor actor in enemiesChosenToAtk)
            {
                if (actor != null && actor.gameObject.activeInHierarchy && actor.IsChosenToAct)
                {
                    Debug.Log("        Chosen Enemy: " + actor.gameObject.name, actor.gameObject);
                }
            }
        }
        else if (enemiesChosenToAtk.Count <= 0)
        {
            Debug.Log("        There are no chosen enemies");
        }
    }

    private List<EnemyActor> PickRandomEnemies(int amountToPick)
    {
        List<EnemyActor> enemies = new List<EnemyActor>();
        List<EnemyActor> allActiveEnemies = new List<EnemyActor>(activeEnemies.Keys);

        int chosenEnemiesCurrently = 0;

        if (debugActionMode)
        {
            Debug.Log("All Active Enemies: " + allActiveEnemies.Count);
            for (int i = 0; i < allActiveEnemies.Count; i++)
            {
                Debug.Log("    ----" + allActiveEnemies[i], allActiveEnemies[i].gameObject);
            }
        }

        // The walk runs backwards so RemoveAt is safe. Enemies already marked as chosen fail
        // CanEnemyBeChosen and are removed, but they are still counted so the new pick only tops
        // the total up.
        for (int index = allActiveEnemies.Count - 1; index >= 0; index--)
        {
            EnemyActor enemyActor = allActiveEnemies[index];
            bool hasAnAtk = true;
            if (GameModeManager.instance.gameMode == GameMode.Puzzle)
            {
                // In puzzle mode, an enemy qualifies only if it can attack from where it stands or
                // its next step toward the nearest PPG lands on an empty cell.
                hasAnAtk =  ((enemyActor.InRangeToAttackPuzzle() && enemyActor.HasAnAttack) || 
                    GameGrid.instance.GetObjectAtGridPosition(enemyActor.GetMovePositionTowardTarget_Puzzle(this.FindNearestPPGTo(enemyActor.transform))) == null);
               
            }

            if (!CanEnemyBeChosen(enemyActor) || !hasAnAtk)
            {
                allActiveEnemies.RemoveAt(index);
            }

            if (enemyActor.IsChosenToAct)
            {
                chosenEnemiesCurrently++;
            }
        }

        if (debugActionMode)
        {
            Debug.Log("All Active Enemies after Clean up: " + allActiveEnemies.Count);
            for (int i = 0; i < allActiveEnemies.Count; i++)
            {
                Debug.Log("    ----" + allActiveEnemies[i], allActiveEnemies[i].gameObject);
            }

            Debug.Log("Amount to Pick Final: " + (amountToPick - chosenEnemiesCurrently));
        }

        // Each pass draws one random index, and a draw that fails the checks still uses up the
        // pass. Example: amountToPick 5 with 2 already chosen gives at most 3 picks, and fewer if
        // the pool runs out.
        for (int i = 0; i < Mathf.Max(0, amountToPick - chosenEnemiesCurrently); i++)
        {
            if (allActiveEnemies.Count <= 0)
            {
                break;
            }
            int randomIndex = Random.Range(0, allActiveEnemies.Count);

            if (CanEnemyBeChosen(allActiveEnemies[randomIndex]) && !enemies.Contains(allActiveEnemies[randomIndex]) && allActiveEnemies[randomIndex].gameObject.activeInHierarchy)
            {
                enemies.Add(allActiveEnemies[randomIndex]);
                // The picked enemy is removed from the pool, so it cannot be drawn twice.
                allActiveEnemies.RemoveAt(randomIndex);
            }
        }

        if(debugActionMode)
        {
            Debug.Log("Chosen Enemies: " + enemies.Count);
            foreach (EnemyActor enemy in enemies)
            {
                Debug.Log("    ----" + enemy, enemy.gameObject);
            }
        }

        return enemies;
    }

    private bool CanEnemyBeChosen(EnemyActor actor)
    {
        
        // Enemies are excluded if already chosen, if they are a giant or White type, or if they
        // have the TurtleFlip effect. After that, the result depends on the current mode's state
        // machine.
        if (!actor.IsChosenToAct
             && actor.enemyType != EnemyType.PurpleBig && actor.enemyType != EnemyType.OrangeBig && actor.enemyType != EnemyType.White
             && !actor.HasStatusEffect(StatusEffectType.TurtleFlip))
        {
            if ((GameModeManager.instance.gameMode == GameMode.Action 
                    && actor.stateMachine.CurrentBehavior.BehaviorType != AIBehaviorType.Spawn 
                    && actor.stateMachine.CurrentBehavior.BehaviorType != AIBehaviorType.FuseSpawn
                    && (actor.stateMachine.CurrentBehavior.BehaviorType != AIBehaviorType.Hurt || actor.beingAutoAttacked)
                    && actor.stateMachine.CurrentBehavior.BehaviorType != AIBehaviorType.Faint
                    && actor.stateMachine.CurrentBehavior.BehaviorType != AIBehaviorType.Defend
                    && actor.stateMachine.CurrentBehavior.BehaviorType != AIBehaviorType.Dizzy
                    && actor.stateMachine.CurrentBehavior.BehaviorType != AIBehaviorType.Thrown
                    && actor.stateMachine.CurrentBehavior.BehaviorType != AIBehaviorType.ExitStage)
                    
                ||  
                (GameModeManager.instance.gameMode == GameMode.Puzzle 
                    && actor.puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN
                    && actor.puzzleStateMachine.activeStateName != PPGirlAIStateNames.SPAWN_IN
                    && actor.puzzleStateMachine.activeStateName != PPGirlAIStateNames.MATCH
                    && actor.puzzleStateMachine.activeStateName != PPGirlAIStateNames.MATCH_BEAM
                    && actor.puzzleStateMachine.activeStateName != PPGirlAIStateNames.FAINT
                    && actor.puzzleStateMachine.activeStateName != PPGirlAIStateNames.DIZZY)
                )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns a random PPG that is not fainted, not dead and active
    /// </summary>
    public Transform GetRandomPPG()
    {
        List<Transform> possibleTargets = new List<Transform>();

        foreach (PPGirl ppg in SpawnerManager.instance.PPGirlsObjs)
        {
            // A PPG qualifies only if neither state machine reports it fainted, it is not dead,
            // and both it and its animation controller object are active. With no qualifying PPG
            // the method returns null.
            if (ppg.stateMachine.CurrentBehaviorType != AIBehaviorType.Faint && 
                ppg.puzzleStateMachine.activeStateName != PPGirlAIStateNames.FAINT && 
                !ppg.isDead && ppg.gameObject.activeInHierarchy && ppg.animationController.gameObject.activeInHierarchy)
            {
                possibleTargets.Add(ppg.transform);
            }

        }

        if (possibleTargets.Count > 0)
        {
            return possibleTargets[Random.Range(0, possibleTargets.Count)];
        }
        else
        {

            return null;
        }
    }

    public bool IsPPGAlive(Transform ppg)
    {
        if (ppg == null)
        {
            return false;
        }

        // The transform is matched against the spawner's PPG array; a transform not in that array
        // counts as not alive.
        for (int i = 0; i < SpawnerManager.instance.PPGirlsObjs.Length; i++)
        {
            if (SpawnerManager.instance.PPGirlsObjs[i].transform == ppg)
            {
                if (SpawnerManager.instance.PPGirlsObjs[i].GetComponent<Health>().IsAlive)
                {
                    return true;
                }
                return false;
            }
        }

        return false;
    }

    public Transform FindNearestPPGTo(Transform obj)
    {
        float distanceToClosest = float.MaxValue;
        GameObject closestPPG = null;
        for (int i = 0; i < SpawnerManager.instance.PPGirlsObjs.Length; i++)
        {
            if (!IsPPGAlive(SpawnerManager.instance.PPGirlsObjs[i].transform))
            {
                continue;
            }

            float distance = Vector3.Distance(SpawnerManager.instance.PPGirlsObjs[i].transform.position, obj.position);
            // Strict less-than means that on equal distances the PPG earlier in the array wins;
            // the result is null when no PPG is alive.
            if (distance < distanceToClosest)
            {
                distanceToClosest = distance;
                closestPPG = SpawnerManager.instance.PPGirlsObjs[i].gameObject;
            }
        }
        if (closestPPG != null)
        {
            return closestPPG.transform;
        }
        else
        {
            return null;
        }
    }

    private void RefreshEnemyDictionaryPuzzle()
    {
        activeEnemies.Clear();

        // Scans every cell, columns by rows, and keeps grid objects that are enemies other than
        // BigBuddyActor.
        for (int x = 0; x < gameGrid.columns; x++)
        {
            for (int y = 0; y < gameGrid.rows; y++)
            {
                Point searchPoint = new Point(x, y);
                GameGridObject objAtSearch = gameGrid.GetObjectAtGridPosition(searchPoint);

                if (objAtSearch != null)
                {
                    EnemyActor enemy = objAtSearch.GetComponent<EnemyActor>();
                    if (enemy != null && !(enemy is BigBuddyActor))
                    {
                        activeEnemies.Add(enemy, searchPoint);
                    }
                }
            }
        }
    }

    private void RefreshEnemyDictionaryAction()
    {
        activeEnemies.Clear();

        foreach (GameObject enemyObj in SpawnerManager.instance.enemies)
        {
            EnemyActor actor = enemyObj.GetComponent<EnemyActor>();
            // Inactive, dead and currently hurt enemies are left out of this round's candidates.
            if (!activeEnemies.ContainsKey(actor) && actor.gameObject.activeInHierarchy && actor.health.IsAlive
                && actor.stateMachine.CurrentBehavior.BehaviorType != AIBehaviorType.Hurt)
            {
                activeEnemies.Add(actor, -Vector2.one);
            }
        }
    }
    #endregion Action Mode

    #region Fuse Enemies
    private void StartFuseEnemies()
    {

        // No fusing while the EN attack is running or ready to fire.
        if (GameUI.instance.enBar.ENAttackIsActive || GameUI.instance.enBar.readyToActivate)
        {
            return;
        }

        int maxBigs = this.maxGiantFusedEnemies;
        if (SpawnerManager.instance.spawner.overrideNumOfMaxGiantsFused)
        {
            maxBigs = SpawnerManager.instance.spawner.maxNumOfGiantsFused;
        }


        // The full group list is stored, including groups skipped below for size or the giant cap,
        // and later defuse and cleanup passes all receive it.
        fusedEnemyLists = FuseEnemies.GetFuseGroups(minFuseGroupSize, maxBigs);
        bigEnemyList.Clear();

        int numOfBigEnemies = 0;
        foreach (List<GameGridObject> fusedEnemies in fusedEnemyLists)
        {
            // A group of one cannot fuse, and once maxBigs giants exist, the remaining groups stay
            // unfused.
            if (fusedEnemies.Count <= 1)
            {
                continue;
            }

            if (numOfBigEnemies >= maxBigs)
            {
                //Don't push "big" fused enemies past a specific amount
                continue;
            }

            // A random member becomes the core: it stays in place, and the others are sent to its
            // transform. The giant spawns at the core's grid position.
            int randomEnemy = Random.Range(0, fusedEnemies.Count);
            Point gridPos = fusedEnemies[randomEnemy].gridPosition;

            EnemyActor coreEnemyActor = fusedEnemies[randomEnemy].GetComponent<EnemyActor>();
            coreEnemyActor.ChosenAsFuseTarget();

            foreach (GameGridObject enemy in fusedEnemies)
            {
                if (enemy == fusedEnemies[randomEnemy])
                {
                    continue;
                }

                EnemyActor enemyActor = enemy.GetComponent<EnemyActor>();
                enemyActor.ChosenToMoveToFuse(fusedEnemies[randomEnemy].transform);
                
            }

            SpawnObject spawnObj = new SpawnObject(EnemyType.PurpleBig, gridPos, 1);
            // The giant is PurpleBig unless the core enemy is orange, in which case it is
            // OrangeBig.
            if (coreEnemyActor.colorType == EnemyColor.Orange)
            {
                spawnObj.type = EnemyType.OrangeBig;
            }
            GameObject giantEnemyObj = SpawnerManager.Create(spawnObj, true, false);
            GiantEnemyActor giantEnemyActor = giantEnemyObj.GetComponent<GiantEnemyActor>();
           
            giantEnemyActor.SpawnedByFusion(fusedEnemies[randomEnemy], fusedEnemies.Count);

            bigEnemyList.Add(giantEnemyObj.GetComponent<GameGridObject>());

            // The giant is created hidden and only appears after DelayedGiantEnemiesForFusion,
            // giving the members time to reach the core.
            giantEnemyObj.SetActive(false);
            giantEnemyActor.spawnedByFusion = true;
            StartCoroutine(DelayedGiantEnemiesForFusion(giantEnemyObj));

            numOfBigEnemies++;
        }
    }

    private IEnumerator DelayedGiantEnemiesForFusion(GameObject bigEnemyObj)
    {
        yield return new WaitForSeconds(0.9667f);

        bigEnemyObj.SetActive(true);

        yield return new WaitForEndOfFrame();
        // The fuse-spawn behaviour is switched on one frame-end after activation, once the
        // reactivated object has run its enable logic.
        bigEnemyObj.GetComponent<GiantEnemyActor>().stateMachine.SwitchToBehavior(AIBehaviorType.FuseSpawn, initializeBehavior: true);
    }

    private IEnumerator DelayStartDefuse()
    {
        // Each giant is told to unfuse first, and then the groups are defused on the grid.
        yield return new WaitForEndOfFrame();
        float unfuseDuration = 0;
        
        foreach (GameGridObject gridObj in bigEnemyList)
        {

            GiantEnemyActor bigEnemy = gridObj.GetComponent<GiantEnemyActor>();
            unfuseDuration = bigEnemy.Unfuse();
        }

        StartDefuseEnemies();
    }

    private void StartDefuseEnemies()
    {
        for (int outterIndex = fusedEnemyLists.Count - 1; outterIndex >= 0; outterIndex--)
        {
            // Any group with a destroyed member is emptied, so the helpers below treat it as
            // incomplete.
            for (int innerIndex = fusedEnemyLists[outterIndex].Count - 1; innerIndex >= 0; innerIndex--)
            {
                if (fusedEnemyLists[outterIndex][innerIndex] == null)
                {
                    fusedEnemyLists[outterIndex].Clear();
                    break;
                }
            }
        }

        FuseEnemies.DestroyGroupsWithMissingMembers(fusedEnemyLists, bigEnemyList);

        FuseEnemies.DefuseAndPositionIndividualsOnGrid(fusedEnemyLists, bigEnemyList);

        FuseEnemies.SetFuseTargetsToUnfused(fusedEnemyLists);

        // Fused groups are forgotten once defused; bigEnemyList is left to the helper calls above.
        fusedEnemyLists.Clear();
    }

    public void AddGiantEnemyToFusionList(GiantEnemyActor giantEnemy, int defaultAmountOfFusedEnemies)
    {
        // A giant that is already registered is ignored, so calling this twice adds no second
        // group.
        if (bigEnemyList.Contains(giantEnemy.GetComponent<GameGridObject>()))
        {
            return;
        }

        List<GameGridObject> smallEnemyList = new List<GameGridObject>();

        // The small enemies take the giant's colour; any colour not listed logs an error and falls
        // back to Black.
        EnemyType enemyType = EnemyType.Black;
        switch (giantEnemy.colorType)
        {
            case EnemyColor.Purple:
                {
                    enemyType = EnemyType.Purple;
                    break;
                }
            case EnemyColor.Orange:
                {
                    enemyType = EnemyType.Orange;
                    break;
                }
            case EnemyColor.Yellow:
                {
                    enemyType = EnemyType.Yellow;
                    break;
                }
            default:
                {
                    Debug.LogError("Target Enemy Type Not Found for Giant Enemy");
                    break;
                }
        }
        for (int i = 0; i < defaultAmountOfFusedEnemies; i++)
        {
            // Each member is spawned at -2,-2, then taken off the grid and spawner lists and
            // pooled at once, so it exists only as a stored group member until defusing.
            SpawnObject spawnObj = new SpawnObject(enemyType, Vector2.one * -2, 1);
            GameObject obj = SpawnerManager.Create(spawnObj, true, false);
            GameGridObject iceLump = obj.GetComponent<GameGridObject>();
            smallEnemyList.Add(iceLump);

            //Immediately hide and remove it from the enemy spawner spawned list
            PuzzleModeController.instance.RemoveGameGridObject(iceLump);
            SpawnerManager.RemoveEnemy(obj);
            ObjectPool.PoolObject(obj);
        }

       
        fusedEnemyLists.Add(smallEnemyList);
        // The first member becomes the giant's core and is flagged as fused.
        giantEnemy.ConnectedCoreEnemy = smallEnemyList[0];

        smallEnemyList[0].GetComponent<EnemyActor>().IsFused = true;
        bigEnemyList.Add(giantEnemy.GetComponent<GameGridObject>());
    }

    #endregion Fuse Enemies

   
}
