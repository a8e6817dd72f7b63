using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Runs a stage from its Spawner asset: lays out the grid, brings on the three heroines, counts
/// the turns and spawns each turn's enemies and collectibles, and ends the stage once the last
/// turn has come and the last enemy has fallen. In Puzzle mode a turn passes with every enemy
/// turn; in Action mode when too few enemies are left or the turn has lasted its time.
/// </summary>
public class SpawnerManager : MonoBehaviour
{
    public static SpawnerManager instance;

    /// <summary>
    /// The stage being played; it outlives scene loads so a retry plays the same stage.
    /// </summary>
    public static Stage stageID;

    #region Inspector Properties

    public Spawner spawner;
    /// <summary>
    /// Seconds a heroine takes to fly down onto her start position.
    /// </summary>
    public float arrivalDuration;
    /// <summary>
    /// Seconds an enemy sent off the stage takes to leave it.
    /// </summary>
    public float exitDuration;

    #endregion

    #region Events

    /// <summary>Fires each time a heroine lands on her start position.</summary>
    public event Action GirlArrived;
    /// <summary>Fires when the heroines have arrived and the stage starts spawning.</summary>
    public event Action Ready;
    /// <summary>Fires once when the stage is won.</summary>
    public event Action StageWon;

    #endregion

    #region Public Members

    [HideInInspector] public List<GameObject> enemies = new List<GameObject>();
    [HideInInspector] public List<GameObject> collectibles = new List<GameObject>();
    /// <summary>Blossom, Bubbles and Buttercup, in that order.</summary>
    [HideInInspector] public PPGirl[] PPGirlsObjs;

    /// <summary>
    /// While false no turn passes and nothing is spawned; tutorials clear it for their scripted
    /// parts.
    /// </summary>
    [HideInInspector] public bool finishedLoading;
    /// <summary>
    /// While false turns still pass but their spawns wait until it is set again.
    /// </summary>
    [HideInInspector] public bool allowSpawning;
    [HideInInspector] public bool isBossStage;

    [HideInInspector] public int turnNumber = 0;
    /// <summary>The turn whose spawns were last made; -1 before the first.</summary>
    [HideInInspector] public int lastTurnNumber = -1;

    [HideInInspector] public bool playedAlmostThere;
    [HideInInspector] public bool playedLastTurn;
    [HideInInspector] public bool playedLastTurnPuzzle;
    [HideInInspector] public bool playedLastEnemiesAction;
    [HideInInspector] public bool playedStageClear;

    #endregion

    private const string PPGirlPrefabPath = "Prefabs/Characters/";
    private const string EnemyPrefabPath = "Prefabs/Enemies/";
    private const string CollectiblePrefabPath = "Prefabs/Collectibles/";

    private float actionTurnTimer;

    #region Unity Functions

    /// <summary>
    /// The grid and the heroines are ready before any Start runs, so every script can find them
    /// there. spawner must already be set, and GameGrid and GameController already awake.
    /// </summary>
    void Awake()
    {
        instance = this;

        isBossStage = HasBoss(spawner.spawns) || HasBoss(spawner.spawnsAction);
        GameGrid.instance.CreateGrid(spawner.gridX, spawner.gridY);
        SpawnPPGirls();
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
        if (TurnController.instance != null)
        {
            TurnController.instance.onEnemyTurn -= HandleEnemyTurn;
        }
    }

    /// <summary>
    /// Unless the stage opens with a tutorial or dialogue, which then runs the start itself, the
    /// heroines arrive and spawning begins.
    /// </summary>
    IEnumerator Start()
    {
        ApplySpawnerSettings();
        TurnController.instance.onEnemyTurn += HandleEnemyTurn;
        foreach (PPGirl girl in PPGirlsObjs)
        {
            GameCamera.instance.AddActionCameraTarget(girl.gameObject);
        }

        // Waits a frame so every other script has run its Start before the stage begins.
        yield return null;

        if (!Tutorial.StageHasStartingTutorialOrDialogue(stageID))
        {
            yield return StartCoroutine(StartGirlArrival());
            finishedLoading = true;
            allowSpawning = true;
            if (Ready != null)
            {
                Ready();
            }
        }
    }

    void Update()
    {
        if (!finishedLoading)
        {
            return;
        }

        if (allowSpawning)
        {
            CheckSpawns();

            // Once this turn's spawns are out, Action mode moves on when too few enemies are left
            // or the turn has lasted targetDensityTurnsPerSecond seconds.
            if (GameModeManager.instance.gameMode == GameMode.Action)
            {
                actionTurnTimer += Time.deltaTime;
                if (enemies.Count < EnemyAIManager.instance.minNumberOfEnemiesForNextTurn_Action || actionTurnTimer >= spawner.targetDensityTurnsPerSecond)
                {
                    NextTurn();
                }
            }
        }

        if (!playedLastEnemiesAction && playedLastTurn && GameModeManager.instance.gameMode == GameMode.Action
            && enemies.Count > 0 && enemies.Count < EnemyAIManager.instance.minNumberOfEnemiesForNextTurn_Action)
        {
            playedLastEnemiesAction = true;
            GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_narrator_lastenemies", GFAudioManager.SFX_GROUP);
        }

        if (!playedStageClear && !GameController.instance.gameOver && turnNumber >= spawner.targetDensityTurns
            && lastTurnNumber == turnNumber && enemies.Count == 0)
        {
            StartStageWon();
        }
    }

    #endregion

    #region Stage Setup

    private static bool HasBoss(List<Spawn> spawns)
    {
        foreach (Spawn spawn in spawns)
        {
            foreach (SpawnObject spawnObject in spawn.objects)
            {
                if (spawnObject.spawnType == SpawnType.Enemy && (spawnObject.type == EnemyType.MojoMech || spawnObject.type == EnemyType.BigBuddy))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Each heroine is made standing on her start cell, which is also where she later arrives.
    /// </summary>
    private void SpawnPPGirls()
    {
        Vector2[] startCells = new Vector2[] { spawner.blossomStartPos, spawner.bubblesStartPos, spawner.buttercupStartPos };
        PPGirlsObjs = new PPGirl[startCells.Length];

        for (int i = 0; i < startCells.Length; i++)
        {
            Point cell = (Point)startCells[i];
            Vector3 startPosition = GameGrid.instance.grid.GridToWorldPosition(cell);

            GameObject girlObject = (GameObject)Instantiate(Resources.Load(PPGirlPrefabPath + (CharacterName)i), startPosition, Quaternion.identity);
            // Named after her, as her ability buttons find her by name.
            girlObject.name = ((CharacterName)i).ToString();
            girlObject.GetComponent<PPGirlController>().startPos = startPosition;
            GameGrid.instance.AddToGrid(girlObject.GetComponent<GameGridObject>(), cell);

            PPGirlsObjs[i] = girlObject.GetComponent<PPGirl>();
            PPGirlsObjs[i].AddPhoneStickers();
        }

        GameController.instance.ppGirls = PPGirlsObjs;

        // The abilities on each heroine's phone, as the sticker screen saved them; the HUD draws
        // their buttons when it starts.
        SpecialAbilityEquip.EquipAllCharacters(EquippedAbilities(CharacterName.Blossom), EquippedAbilities(CharacterName.Bubbles), EquippedAbilities(CharacterName.Buttercup));
    }

    private static CharacterAbilities EquippedAbilities(CharacterName name)
    {
        return new CharacterAbilities(name, Player.instance.GetSugarAbilityForPPGirl(name), Player.instance.GetSpiceAbilityForPPGirl(name));
    }

    /// <summary>
    /// The Spawner's overrides replace the enemy AI's own numbers for this stage.
    /// </summary>
    private void ApplySpawnerSettings()
    {
        EnemyAIManager enemyAIManager = EnemyAIManager.instance;
        if (spawner.overrideNumOfEnemiesToAttackPuzzle)
        {
            enemyAIManager.numOfEnemiesToAttack_Puzzle = spawner.numOfEnemiesToAttackPuzzle;
        }
        if (spawner.overrideNumOfEnemiesToAttackAction)
        {
            enemyAIManager.numOfEnemiesToAttack_Action = spawner.numOfEnemiesToAttackAction;
        }
        if (spawner.overrideNumOfMinEnemiesNextTurnAction)
        {
            enemyAIManager.minNumberOfEnemiesForNextTurn_Action = spawner.numOfMinEnemiesNextTurnAction;
        }
        if (spawner.overrideNumOfMaxEnemiesPuzzleToAction)
        {
            enemyAIManager.maxNumberOfEnemiesPuzzleToAction = spawner.maxNumOfEnemiesPuzzleToAction;
        }
    }

    #endregion

    #region Heroines

    public PPGirl GetPPGirlNamed(CharacterName characterName)
    {
        foreach (PPGirl girl in PPGirlsObjs)
        {
            if (girl.characterName == characterName)
            {
                return girl;
            }
        }
        return null;
    }

    public void StartArrival()
    {
        StartCoroutine(StartGirlArrival());
    }

    /// <summary>
    /// All three heroines fly in together, each taking her place on the grid; ends when the last
    /// has landed.
    /// </summary>
    public IEnumerator StartGirlArrival()
    {
        Coroutine[] arrivals = new Coroutine[PPGirlsObjs.Length];
        for (int i = 0; i < PPGirlsObjs.Length; i++)
        {
            arrivals[i] = StartCoroutine(GirlArrival(PPGirlsObjs[i], true));
        }
        for (int i = 0; i < arrivals.Length; i++)
        {
            yield return arrivals[i];
        }
    }

    /// <summary>
    /// One heroine flies in to her controller's startPos. With addToGrid she takes the cell there
    /// at once; without, her grid record is left for the caller to set.
    /// </summary>
    public void StartSingleGirlArrival(CharacterName characterName, bool addToGrid)
    {
        StartCoroutine(GirlArrival(GetPPGirlNamed(characterName), addToGrid));
    }

    /// <summary>
    /// She comes down from one grid height above her start position.
    /// </summary>
    private IEnumerator GirlArrival(PPGirl girl, bool addToGrid)
    {
        Vector3 target = girl.GetComponent<PPGirlController>().startPos;
        if (addToGrid)
        {
            GameGrid.instance.AddToGrid(girl.GetComponent<GameGridObject>(), GameGrid.instance.grid.WorldToGridPosition(target));
        }

        girl.gameObject.SetActive(true);
        Vector3 from = target + new Vector3(0f, GameGrid.instance.height, 0f);
        float elapsed = 0f;
        while (elapsed < arrivalDuration)
        {
            girl.transform.position = Vector3.Lerp(from, target, elapsed / arrivalDuration);
            elapsed += Time.deltaTime;
            yield return null;
        }
        girl.transform.position = target;

        if (GirlArrived != null)
        {
            GirlArrived();
        }
    }

    #endregion

    #region Turns and Spawning

    private void HandleEnemyTurn()
    {
        if (finishedLoading)
        {
            NextTurn();
        }
    }

    /// <summary>
    /// Turns stop counting at the Spawner's targetDensityTurns, the stage's last turn.
    /// </summary>
    private void NextTurn()
    {
        actionTurnTimer = 0f;
        if (turnNumber >= spawner.targetDensityTurns)
        {
            return;
        }
        turnNumber++;

        if (!playedAlmostThere && turnNumber * 4 >= spawner.targetDensityTurns * 3 && turnNumber < spawner.targetDensityTurns)
        {
            playedAlmostThere = true;
            GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_narrator_almostthere", GFAudioManager.SFX_GROUP);
        }

        if (turnNumber == spawner.targetDensityTurns)
        {
            if (GameModeManager.instance.gameMode == GameMode.Puzzle && !playedLastTurnPuzzle)
            {
                playedLastTurnPuzzle = true;
                GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_narrator_lastturn", GFAudioManager.SFX_GROUP);
            }
            else if (GameModeManager.instance.gameMode == GameMode.Action && !playedLastTurn)
            {
                playedLastTurn = true;
                GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_narrator_lastturn", GFAudioManager.SFX_GROUP);
            }
        }
    }

    /// <summary>
    /// Spawns the current turn's objects once per turn: the Spawner's entry for the turn in the
    /// current mode's list, or past the end of that list a random entry until the last turn.
    /// </summary>
    public void CheckSpawns()
    {
        if (turnNumber == lastTurnNumber)
        {
            return;
        }
        lastTurnNumber = turnNumber;

        bool puzzle = GameModeManager.instance.gameMode == GameMode.Puzzle;
        List<Spawn> spawns = puzzle ? spawner.spawns : spawner.spawnsAction;
        List<Spawn> randomSpawns = puzzle ? spawner.spawnsRandom : spawner.spawnsRandomAction;

        if (turnNumber < spawns.Count)
        {
            CreateSpawn(spawns[turnNumber]);
        }
        else if (turnNumber < spawner.targetDensityTurns && randomSpawns.Count > 0)
        {
            CreateSpawn(randomSpawns[UnityEngine.Random.Range(0, randomSpawns.Count)]);
        }
    }

    private void CreateSpawn(Spawn spawn)
    {
        foreach (SpawnObject spawnObject in spawn.objects)
        {
            CreateSpawnObject(spawnObject);
        }

        foreach (SpawnGroup group in spawn.groups)
        {
            if (group.spawnPatterns.Count == 0)
            {
                continue;
            }
            string guid = group.spawnPatterns[UnityEngine.Random.Range(0, group.spawnPatterns.Count)].guid;
            foreach (SpawnPatternList pattern in spawner.spawnPatternAsset.patterns)
            {
                if (pattern.guid == guid)
                {
                    CreateSpawnPattern(pattern);
                    break;
                }
            }
        }
    }

    public static void CreateSpawnPattern(SpawnPatternList pattern)
    {
        foreach (SpawnObject spawnObject in pattern.objects)
        {
            CreateSpawnObject(spawnObject);
        }
    }

    /// <summary>
    /// Makes count copies, each on the free cell nearest the object's location. The Spawner's
    /// invalid spots never get a spawn.
    /// </summary>
    private static void CreateSpawnObject(SpawnObject spawnObject)
    {
        if (instance.spawner.invalidSpots.Contains(spawnObject.location))
        {
            return;
        }

        GameGrid gameGrid = GameGrid.instance;
        for (int i = 0; i < spawnObject.count; i++)
        {
            Point cell = PuzzleModeController.instance.SpiralSearch((int)spawnObject.location.x, (int)spawnObject.location.y, gameGrid.columns * 2 - 1, gameGrid.rows * 2 - 1);
            SpawnObject copy = new SpawnObject();
            copy.spawnType = spawnObject.spawnType;
            copy.type = spawnObject.type;
            copy.collectible = spawnObject.collectible;
            copy.location = cell;
            Create(copy);
        }
    }

    /// <summary>
    /// Makes one enemy or collectible at its location from Resources
    /// (Prefabs/Enemies/{EnemyType} or Prefabs/Collectibles/{CollectibleType}) and adds it to
    /// enemies or collectibles. With addToGrid it also takes its cell on the grid, standing at its
    /// home there; without, it is only placed at the cell's centre. With checkAvailability
    /// nothing is made, and null returned, when something already stands on the cell (a heroine
    /// only in Puzzle mode). Null also when there is no prefab, and for portals, which are no
    /// spawnable objects.
    /// </summary>
    public static GameObject Create(SpawnObject spawnObject, bool addToGrid = true, bool checkAvailability = true)
    {
        if (spawnObject.spawnType == SpawnType.Portal)
        {
            return null;
        }

        GameGrid gameGrid = GameGrid.instance;
        Point cell = (Point)spawnObject.location;
        GameGridObject occupant = gameGrid.GetObjectAtGridPosition(cell);
        // A heroine's cell is kept only in Puzzle mode; in Action mode she has flown from it.
        if (checkAvailability && occupant != null && (occupant.GetComponent<PPGirl>() == null || GameModeManager.instance.gameMode == GameMode.Puzzle))
        {
            return null;
        }

        bool isEnemy = spawnObject.spawnType == SpawnType.Enemy;
        string path = isEnemy ? EnemyPrefabPath + spawnObject.type : CollectiblePrefabPath + spawnObject.collectible;
        GameObject obj = ObjectPool.GetObjectFromResource(path, gameGrid.grid.GridToWorldPosition(cell), true);
        if (obj == null)
        {
            return null;
        }

        // The freezer takes its aura radii and circuit from its spawner; the Spawner asset holds
        // no settings per enemy, so it gets SpawnSetUp's own defaults.
        EnemyBlueFreezerActor blueFreezer = obj.GetComponent<EnemyBlueFreezerActor>();
        if (blueFreezer != null)
        {
            blueFreezer.SpawnSetUp(0f, 0, EnemyBlueFreezerActor.MoveType.None);
        }

        if (addToGrid)
        {
            gameGrid.AddToGrid(obj.GetComponent<GameGridObject>(), cell, true, true);
        }

        if (isEnemy)
        {
            instance.enemies.Add(obj);
        }
        else
        {
            instance.collectibles.Add(obj);
        }
        return obj;
    }

    public static void RemoveEnemy(GameObject enemy)
    {
        instance.enemies.Remove(enemy);
    }

    public static void RemoveCollectible(GameObject collectible)
    {
        instance.collectibles.Remove(collectible);
    }

    /// <summary>
    /// An index into weights, each picked in proportion to its weight: {80, 20} gives 1 one time
    /// in five.
    /// </summary>
    public static int BiasedRandom(int[] weights)
    {
        int total = 0;
        foreach (int weight in weights)
        {
            total += weight;
        }

        int roll = UnityEngine.Random.Range(0, total);
        for (int i = 0; i < weights.Length; i++)
        {
            if (roll < weights[i])
            {
                return i;
            }
            roll -= weights[i];
        }
        return weights.Length - 1;
    }

    /// <summary>
    /// Action mode holds fewer enemies than the puzzle grid can: coming from Puzzle mode, the
    /// newest enemies beyond the enemy AI's maximum leave the stage.
    /// </summary>
    public void CheckMaxEnemiesAllowedPuzzleToAction()
    {
        int maxEnemies = EnemyAIManager.instance.maxNumberOfEnemiesPuzzleToAction;
        for (int i = enemies.Count - 1; i >= 0 && enemies.Count > maxEnemies; i--)
        {
            ExitEnemy(enemies[i].GetComponent<EnemyActor>());
        }
    }

    #endregion

    #region End of Stage

    public bool LevelWonOrLost()
    {
        return playedStageClear || GameController.instance.gameOver;
    }

    /// <summary>
    /// Wins the stage once: spawning stops, the stage-clear call plays, the in-game items that
    /// make way for the win move off and StageWon fires.
    /// </summary>
    public void StartStageWon()
    {
        if (playedStageClear)
        {
            return;
        }
        playedStageClear = true;
        allowSpawning = false;

        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_narrator_stageclear", GFAudioManager.SFX_GROUP);

        if (StageWon != null)
        {
            StageWon();
        }

        GameUI.instance.MoveGameWonHideItems();
    }

    public void KillAllEnemies()
    {
        foreach (GameObject enemy in new List<GameObject>(enemies))
        {
            enemy.GetComponent<EnemyActor>().ForceDie();
        }
    }

    /// <summary>
    /// Giants stay: they leave the stage only by unfusing.
    /// </summary>
    public void ExitEnemies(List<GameObject> enemiesToExit)
    {
        foreach (GameObject enemy in new List<GameObject>(enemiesToExit))
        {
            if (enemy.GetComponent<GiantEnemyActor>() == null)
            {
                ExitEnemy(enemy.GetComponent<EnemyActor>());
            }
        }
    }

    /// <summary>
    /// The enemy stops fighting, leaves the grid and the enemy list, walks off the nearer side of
    /// the stage and is pooled.
    /// </summary>
    public void ExitEnemy(EnemyActor enemy)
    {
        RemoveEnemy(enemy.gameObject);
        enemy.GetComponent<GameGridObject>().RemoveFromGrid();
        enemy.stateMachine.DisableAllBehavior();
        enemy.puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL);

        GameGrid gameGrid = GameGrid.instance;
        Vector3 exitPosition = enemy.transform.position;
        float centreX = gameGrid.transform.position.x + gameGrid.width / 2f;
        exitPosition.x = (exitPosition.x < centreX)
            ? gameGrid.transform.position.x - gameGrid.tileSize.x * 2f
            : gameGrid.transform.position.x + gameGrid.width + gameGrid.tileSize.x * 2f;

        GameObject enemyObject = enemy.gameObject;
        enemy.transform.DOMove(exitPosition, exitDuration).OnComplete(() => ObjectPool.PoolObject(enemyObject));
    }

    #endregion
}
