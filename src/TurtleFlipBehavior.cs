/*
 * Plays a flip animation for a fixed time, then reverses out of it to Idle. EnterBehavior plays
 * FlipIntro and queues FlipLoop. FinishFlip then sums frame deltas until flipDuration passes and
 * starts OutroSequence. OutroSequence plays FlipIntro backwards from its last frame by setting
 * timeScale to -1, waits for the clip's duration and switches to Idle.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class TurtleFlipBehavior : AIBehavior {

    public float flipDuration = 3;

    protected override void Start() {
        base.Start ();
    }

    protected override void EnterBehavior(params object[] parameters) {
        actor.animationController.Play("FlipIntro", true);
        actor.animationController.AddToQueue("FlipLoop");

        StartCoroutine(FinishFlip());
    }

    IEnumerator FinishFlip() {
        float timer = 0;

        while(timer < flipDuration) {
            timer += Time.deltaTime;
            yield return null;
        }

        StartCoroutine(OutroSequence());
    }

    IEnumerator OutroSequence() {
        actor.animationController.timeScale = -1;
        AEClip flipIntroAnim = actor.animationController.GetClipByName("FlipIntro");
        actor.animationController.PlayFromFrame("FlipIntro", flipIntroAnim.animation.lastFrame, true);

        yield return new WaitForSeconds(flipIntroAnim.animation.duration);

        actor.animationController.timeScale = 1;
        actor.animationController.Play("Idle", true);

        parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle);
    }

    protected override void ExitBehavior() {
        // Stopping the coroutines and restoring timeScale keeps an interrupted outro from leaving
        // the controller reversed or later forcing Idle.
        StopAllCoroutines();
        actor.animationController.timeScale = 1;
    }

    protected override void UpdateBehavior() {
        //empty
    }

    protected override void LateUpdateBehavior() {
        //empty
    }
}
