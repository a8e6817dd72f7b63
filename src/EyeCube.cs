/*
 * Animates pooled cubes that slide to a grid cell while their tint alpha fades during the stage
 * transition. The abstract EyeCube owns the move tween, the alpha tween and the per-frame tint
 * push, and subclasses decide what follows. EyeCubeFuseIn pools itself at a fixed time.
 * EyeCubeSpawner waits for the move to finish, creates an enemy at the cell, sets its entry state
 * and then pools itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

[System.Serializable]
/// <summary>
/// Controls the cube transition on StageTransition scene
/// </summary>
public abstract class EyeCube :  MonoBehaviour
{
    public enum Type
    {
        Purple,
        Orange,
    }

    public Renderer alphaRenderer;
    public Animator animator;
    public Type type;

    public GameObject purpleCube;
    public GameObject orangeCube;


    protected bool updatingColor;
    private float targetAlpha;
    private Color matColor;
    private Tweener moveTween;


    /// <summary>
    /// Shows only the child cube of the chosen colour and points animator at it, so a later
    /// Initialize scales that cube's animation.
    /// </summary>
    public void UpdateToColorType(EyeCube.Type colorType)
    {
        this.type = colorType;

        if (colorType == Type.Purple)
        {
            purpleCube.SetActive(true);
            orangeCube.SetActive(false);
            animator = purpleCube.GetComponent<Animator>();
        }

        if (colorType == Type.Orange)
        {
            purpleCube.SetActive(false);
            orangeCube.SetActive(true);
            animator = orangeCube.GetComponent<Animator>();
        }
    }


    public virtual void Initialize(Point targetPos, float tweenDelay, float startingAlpha, float newTargetAlpha)
    {
        Vector3 targetPosition = GameGrid.instance.grid.GridToWorldPosition(targetPos);
        float animDurration = 1.25f;

        // Both the animator and the move tween run at 1 - tweenDelay; a tweenDelay of 0.2 gives
        // 0.8 speed and stretches the 1.25 s move to about 1.56 s.
        float tweenScale = 1 - tweenDelay;
        animator.speed = tweenScale;

        //position
        moveTween = transform.DOMove(targetPosition, animDurration).OnComplete(MoveComplete);
        moveTween.timeScale = tweenScale;
        // Forcing init readies the tween now, so MoveTweenDuration can be read right after
        // Initialize.
        moveTween.ForceInit();

        //alpha
        updatingColor = true;
        matColor = Color.white;
        matColor.a = startingAlpha;
        targetAlpha = newTargetAlpha;
        UpdateTintColor();

        // This tween only changes matColor; Update copies it into the material each frame while
        // updatingColor is set. It waits 0.2 s, then runs 1.05 s at normal speed regardless of the
        // move's time scale.
        DOTween.ToAlpha(() => matColor, x => matColor = x, targetAlpha, animDurration - 0.2f).SetDelay(0.2f).SetEase(Ease.Linear);
    }


    protected abstract void MoveComplete();


    void Update()
    {
        if(updatingColor)
        {
            UpdateTintColor();
        }
    }


    private void UpdateTintColor()
    {
        alphaRenderer.material.SetColor("_TintColor", matColor);
    }


    public float MoveTweenDuration
    {
        get
        {
            if (moveTween != null)
            {
                // Real time of the move is the full duration divided by the time scale plus any
                // delay, so 1.25 / 0.8 + 0 = 1.5625 s.
                return moveTween.Duration(true) / moveTween.timeScale + moveTween.Delay();
            }
            else
            {
                return 0.0f;
            }
        }
    }
}


/// <summary>
/// Controls the cube transition on StageTransition scene
/// </summary>
public class EyeCubeFuseIn : EyeCube
{
    public override void Initialize(Point targetPos, float tweenDelay, float startingAlpha, float newTargetAlpha)
    {
        // Started before the tweens, so after 0.945 s the cube stops tinting and returns to the
        // pool, before a full-speed 1.25 s move ends; that is why MoveComplete does nothing here.
        StartCoroutine(EarlyExit());
        base.Initialize(targetPos, tweenDelay, startingAlpha, newTargetAlpha);
    }


    IEnumerator EarlyExit()
    {
        yield return new WaitForSeconds(0.945f);
        updatingColor = false;

        ObjectPool.PoolObject(gameObject);
    }


    protected override void MoveComplete() {}
}


/// <summary>
/// Controls the cube transition on StageTransition scene
/// </summary>
public class EyeCubeSpawner : EyeCube
{
    EnemyType enemyToSpawn;
    Point spawnPosition;

    public void Initialize(Point targetPos, EnemyType enemyTypeToSpawn, float tweenDelay)
    {
        enemyToSpawn = enemyTypeToSpawn;
        spawnPosition = targetPos;
        // Spawner cubes always fade from fully opaque to transparent.
        Initialize(targetPos, tweenDelay, 1.0f, 0.0f);
    }

    protected override void MoveComplete()
    {
        updatingColor = false;
        // The cube leaves the puzzle grid before the enemy is created in its cell; if creation
        // fails, the cube just returns to the pool.
        PuzzleModeController.instance.RemoveGameGridObject(GetComponent<GameGridObject>());

        SpawnObject spawnObject = new SpawnObject(enemyToSpawn, (Vector2)spawnPosition, 1);
        GameObject enemyObject = SpawnerManager.Create(spawnObject);

        if (enemyObject != null)
        {
            EnemyActor enemy = enemyObject.GetComponent<EnemyActor>();
            StartCoroutine(FinishEnemySpawning(enemy));
        }
        else
        {
            ObjectPool.PoolObject(gameObject);
        }
    }


    IEnumerator FinishEnemySpawning(EnemyActor enemy)
    {
        // Stops the enemy's delayed behavior switch, waits a frame end and then picks its entry:
        // exit at once on game over, SPAWN_IN in Puzzle, otherwise Idle, both with Transition. The
        // cube pools itself only after this, since the coroutine runs on it.
        enemy.StopDelayedBehaviorSwitch();
        yield return new WaitForEndOfFrame();
        if (GameController.instance.gameOver)
        {
            SpawnerManager.instance.ExitEnemy(enemy);
        }
        else if (GameModeManager.instance.gameMode == GameMode.Puzzle)
        {
            enemy.puzzleStateMachine.ChangeState(PPGirlAIStateNames.SPAWN_IN, "Transition");
        }
        else
        {
            enemy.stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true, "Transition");
        }

        ObjectPool.PoolObject(gameObject);
    }




}
