/*
 * Drops a crate in from z -1400 to z 0 with a bouncing tween that starts after 0.5 s and lasts 1
 * s. The collider stays off during the drop and is turned back on at the end, when the crate
 * switches to Idle.
 */
using UnityEngine;
using DG.Tweening;

public class Crate_Spawn_Behavior : AIBehavior {
    protected override void EnterBehavior(params object[] parameters) {
        Vector3 pos = actor.transform.position;
        pos.z = 0;
        Vector3 offpos = actor.transform.position;
        offpos.z = -1400;
        actor.transform.position = offpos;
        actor.transform.DOMove(pos, 1.0f).SetEase(Ease.OutBounce).SetDelay(0.5f).OnComplete(OnTweenComplete);
        // With the collider off, overlap checks and collisions ignore the crate until
        // OnTweenComplete turns it back on.
        actor.GetComponent<Collider2D>().enabled = false;
    }

    void OnTweenComplete() {
        actor.GetComponent<Collider2D>().enabled = true;
        parentStateMachine.SwitchToBehavior(AIBehaviorType.Idle);
    }

    protected override void ExitBehavior() {

    }

    protected override void UpdateBehavior() {

    }

    protected override void LateUpdateBehavior() {

    }
}
