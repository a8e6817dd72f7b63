/*
 * Plays the Spawn animation on entry and switches the actor to Idle once that animation completes.
 */
using UnityEngine;

public class Bomb_SpawnBehavior_Action : AIBehavior {

    protected override void Start() {
        base.Start();
    }

    protected override void EnterBehavior(params object[] parameters) {
        actor.animationController.Play("Spawn", true);
        actor.animationController.animator.AnimationComplete += HandleAnimationComplete;
    }

    void HandleAnimationComplete(AEAnimator obj) {
        // Unsubscribing first makes the handler fire once per entry instead of piling up across
        // repeated spawns.
        actor.animationController.animator.AnimationComplete -= HandleAnimationComplete;
        actor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle);
    }

    protected override void ExitBehavior() {

    }

    protected override void UpdateBehavior() {

    }

    protected override void LateUpdateBehavior() {

    }
}
