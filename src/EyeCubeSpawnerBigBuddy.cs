/*
 * Eye cube that, once its move completes, turns into the enemy described by its SpawnObject, or
 * vanishes in a magenta burst if CancelSpawning was called first. While pending it is listed in
 * bbActor.activeEyeCubes; it removes itself from that list when cancelled or after its enemy's
 * states are set, then returns to the pool.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class EyeCubeSpawnerBigBuddy : EyeCube {

    private SpawnObject spawnObject;
    private BigBuddyActor bbActor;
    private bool allowSpawning = true;

    public void Initialize(SpawnObject spawnObj, float tweenDelay, BigBuddyActor bigBuddy) {
        spawnObject = spawnObj;
        allowSpawning = true;
        bbActor = bigBuddy;
        // The Contains check keeps a reused pooled cube from being listed twice.
        if (!bbActor.activeEyeCubes.Contains(this)) {
            bbActor.activeEyeCubes.Add(this);
        }

        Initialize((Point)spawnObject.location, tweenDelay, 1f, 0f);
        // Orange and OrangeTurtleHelmet enemies get an orange cube; every other type gets purple.
        if (spawnObj.type == EnemyType.Orange || spawnObj.type == EnemyType.OrangeTurtleHelmet) {
            UpdateToColorType(EyeCube.Type.Orange);
        } else {
            UpdateToColorType(EyeCube.Type.Purple);
        }
    }

    public void CancelSpawning() {
        allowSpawning = false;
    }

    protected override void MoveComplete() {
        updatingColor = false;
        PuzzleModeController.instance.RemoveGameGridObject(GetComponent<GameGridObject>());
        // A cancelled cube creates no enemy.
        if (!allowSpawning) {
            if (bbActor.activeEyeCubes.Contains(this)) {
                bbActor.activeEyeCubes.Remove(this);
            }
            GameObject poof = ObjectPool.GetObjectFromResource("Prefabs/FX/MatchExplosion_Particle", transform.position);
            poof.GetComponentInChildren<ParticleSystem>().startColor = Color.magenta;
            ObjectPool.PoolObject(gameObject);
            return;
        }
        GameObject go = SpawnerManager.Create(spawnObject);
        // If SpawnerManager.Create returns null, the cube is pooled and nothing spawns.
        if (go == null) {
            Debug.LogError("Eye Cube Spawner could not spawn its enemy. Position: " + transform.position);
            ObjectPool.PoolObject(gameObject);
            return;
        }
        EnemyActor enemy = go.GetComponent<EnemyActor>();
        StartCoroutine(FinishEnemySpawning(enemy));
    }

    private IEnumerator FinishEnemySpawning(EnemyActor enemy) {
        // Waits until the end of the frame in which the enemy was created before changing its
        // states. In both modes the puzzle state machine is first forced to NULL and all behaviors
        // are disabled, then the spawn-in for the current mode starts.
        yield return new WaitForEndOfFrame();
        if (GameModeManager.instance.gameMode == GameMode.Puzzle) {
            enemy.puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL);
            enemy.stateMachine.DisableAllBehavior();
            enemy.puzzleStateMachine.ChangeState(PPGirlAIStateNames.SPAWN_IN);
        } else {
            enemy.puzzleStateMachine.ChangeState(PPGirlAIStateNames.NULL);
            enemy.stateMachine.DisableAllBehavior();
            enemy.stateMachine.SwitchToBehavior(AIBehaviorType.Spawn, true, true);
        }
        if (bbActor.activeEyeCubes.Contains(this)) {
            bbActor.activeEyeCubes.Remove(this);
        }
        ObjectPool.PoolObject(gameObject);
    }
}
