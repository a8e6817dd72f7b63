/*
 * Moves an enemy to random nearby points in a loop. StartMove picks a target, plays the run
 * animation, faces the target and starts StartMoveTo, which hands the move to a PhysicsMove on the
 * parent object. When the move completes, CompleteMove plays the idle animation and starts
 * WaitToMove, which calls StartMove again after idleTime. ExitBehavior breaks the loop by stopping
 * the coroutines and the physics move.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class WanderBehavior : AIBehavior {

    /// <summary>
    /// Each axis offset is drawn between minWanderRange and maxWanderRange, so with the defaults
    /// the enemy moves 50 to 150 units per axis unless a grid edge is near.
    /// </summary>
    public float maxWanderRange = 150;
    public float minWanderRange = 50;
    public float moveSpeed;
    public string runAnimation = "Run";
    public string runStartAnimation = string.Empty;
    public string runEndAnimation = string.Empty;
    public string idleAnimation = "Idle";
    public float idleTime;

    Vector3 movePosition;
    bool moving;
    bool tweenChecked;

    GameGrid gameGrid;

    protected override void Start() {
        base.Start();

        gameGrid = GameGrid.instance;
    }

    protected override void EnterBehavior(params object[] parameters) {
        StartMove();
    }

    void StartMove() {
        // Random.Range(-1, 1) on ints gives only -1 or 0, and Mathf.Sign(0) is 1, so each axis is
        // flipped half of the time. The flip is around the enemy, not the world origin.
        movePosition = new Vector3(transform.position.x + Random.Range(minWanderRange, maxWanderRange) * Mathf.Sign(Random.Range(-1, 1)),
                                   transform.position.y + Random.Range(minWanderRange, maxWanderRange) * Mathf.Sign(Random.Range(-1, 1)),
                                   transform.position.z);

        // Keeps the target inside the grid: x runs right from the grid origin by width, and y runs
        // down from it by height. An enemy at x 100 with an offset of -150, on a grid at x 0, is
        // sent to x 0.
        movePosition.x = Mathf.Clamp(movePosition.x, gameGrid.transform.position.x, gameGrid.transform.position.x + gameGrid.width);
        movePosition.y = Mathf.Clamp(movePosition.y, gameGrid.transform.position.y - gameGrid.height, gameGrid.transform.position.y);

        Debug.DrawLine(transform.position, movePosition, Color.magenta, 4);

        if(runStartAnimation != string.Empty) {
            actor.animationController.Play(runStartAnimation, true);
            actor.animationController.AddToQueue(runAnimation);
        }
        else {
            actor.animationController.Play(runAnimation);
        }

        actor.FacePosition(movePosition);

        StartCoroutine(StartMoveTo(movePosition));
    }

    private IEnumerator StartMoveTo(Vector3 targetPosition) {
        // IMPORTANT!!! keep this yield here or you'll get a race condition with animations completed
        yield return new WaitForEndOfFrame();

        // Adds a PhysicsMove to the parent if it has none, so this needs a parent object; later
        // moves reuse the same component.
        if(transform.parent.gameObject.GetComponent<PhysicsMove>() == null) {
            transform.parent.gameObject.AddComponent<PhysicsMove>();
        }

        transform.parent.gameObject.GetComponent<PhysicsMove>().MoveToPosition(targetPosition, moveSpeed, CompleteMove);
    }

    /// <summary>
    /// The hitStageCollider flag is not read, so hitting a stage edge ends the move the same way as
    /// reaching the target.
    /// </summary>
    void CompleteMove(bool hitStageCollider) {
        moving = false;
        tweenChecked = false;

        if(runEndAnimation != string.Empty) {
            actor.animationController.Play(runEndAnimation, true);
            actor.animationController.AddToQueue(idleAnimation);
        }
        else {
            actor.animationController.Play(idleAnimation, true);
        }

        StartCoroutine(WaitToMove());
    }

    IEnumerator WaitToMove() {
        // With idleTime 0 the loop never runs, and StartMove is called straight away.
        float timer = idleTime;

        while(timer > 0) {
            timer -= Time.deltaTime;
            yield return null;
        }

        StartMove();
    }

    protected override void ExitBehavior() {
        StopAllCoroutines();
        actor.StopPhysicsMove();
    }

    protected override void UpdateBehavior() {
        //empty
    }

    protected override void LateUpdateBehavior() {
        //empty
    }
}
