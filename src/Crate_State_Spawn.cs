/*
 * Drops a crate from z -1400 to z 0 with a bouncing tween after a half-second delay, keeping
 * puzzle mode non-idle until it lands and then switching to idle. From 35% of the fall, any
 * EnemyBlackActor in the crate's cell is removed from the grid and dealt its full max health, with
 * a camera shake. After 0.1 s the mesh moves to the Default layer when such an enemy shares the
 * cell, and Exit moves it to AlwaysBelow a second later; both timers skip the change if the game
 * mode has changed meanwhile.
 */
using UnityEngine;
using DG.Tweening;

public class Crate_State_Spawn : State {
    private Crate actor;
    private GameGridObject gridObject;
    private Tweener moveTween;
    private MeshRenderer meshRenderer;

    public Crate_State_Spawn(Crate actor) {
        this.actor = actor;
        this.gridObject = actor.GetComponent<GameGridObject>();
        meshRenderer = actor.GetComponentInChildren<MeshRenderer>();
    }

    public override void Enter(params object[] args) {
        PuzzleModeController.AddNonIdleState(this);

        Vector3 originalPosition = actor.transform.position;
        originalPosition.z = 0;
        Vector3 spawningPosition = actor.transform.position;
        spawningPosition.z = -1400;

        actor.transform.position = spawningPosition;

        // One second of fall after a 0.5 s delay; OnUpdate drives the mid-fall hit check and
        // OnComplete hands off to idle.
        moveTween = actor.transform.DOMove(originalPosition, 1).SetEase(Ease.OutBounce).SetDelay(0.5f).OnComplete(OnTweenComplete).OnUpdate(OnTweenUpdate);
        GameMode currentGameMode = GameModeManager.instance.gameMode;
        TimerManager.StartTimer(0.1f, () => DelayedLayerChange("Default", currentGameMode));
    }

    private void DelayedLayerChange(string layerName, GameMode startingGameMode) {
        // Game mode captured in Enter; if it changed during the 0.1 s wait, the layer is left
        // alone.
        if(startingGameMode != GameModeManager.instance.gameMode) {
            return;
        }

        GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(gridObject.gridPosition);
        if(tileData != null) {
            for(int i = 0; i < tileData.gridObjects.Count; i++) {
                EnemyBlackActor enemyBlack = tileData.gridObjects[i].GetComponent<EnemyBlackActor>();
                if(enemyBlack != null) {
                    meshRenderer.gameObject.layer = LayerMask.NameToLayer(layerName);
                }
            }
        }
    }

    private void OnTweenComplete() {
        PuzzleModeController.RemoveNonIdleState(this);

        actor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
    }

    private void OnTweenUpdate() {
        // Runs on the first update at or past 35% of the tween, then clears the update callback so
        // the hit check fires once.
        if(moveTween.IsPlaying() && moveTween.ElapsedPercentage(true) >= 0.35f) {
            GameGridTileData tileData = GameGrid.instance.GetDataAtGridPosition(gridObject.gridPosition);
            if(tileData != null) {
                for(int i = 0; i < tileData.gridObjects.Count; i++) {
                    EnemyBlackActor enemyBlack = tileData.gridObjects[i].GetComponent<EnemyBlackActor>();
                    if(enemyBlack != null) {
                        GameGrid.instance.RemoveFromGrid(tileData.gridObjects[i]);
                        enemyBlack.health.TakeDamage(enemyBlack.health.MaxHealth);
                        CameraShake.instance.SetPositionIntensity(12, 12, 12, 0.9f);
                    }
                }
            }
            moveTween.OnUpdate(null);
        }
    }

    public override void Update () {}

    public override void LateUpdate() {}

    public override void Exit() {
        // Also cleared here in case the state is left before OnTweenComplete runs.
        PuzzleModeController.RemoveNonIdleState(this);
        GameMode currentGameMode = GameModeManager.instance.gameMode;
        TimerManager.StartTimer(1, () => {
            if(currentGameMode == GameModeManager.instance.gameMode)
                meshRenderer.gameObject.layer = LayerMask.NameToLayer("AlwaysBelow");
            else
                Debug.Log("This crate is not changing its layer back to Always Below due to Game Mode change.", actor.gameObject);
        });
    }
}
