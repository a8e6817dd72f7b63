/*
 * Idles and checks each update whether the currently selected girl is inside the detector circle;
 * when she is, it switches to Attack.
 */
using UnityEngine;

public class Bomb_WaitToDetonate_Action : AIBehavior {
    public CircleCollider2D playerDetector;
    private Bomb bomb;
    /// <summary>
    /// Fixed buffer: only the first five overlaps found in a check are examined.
    /// </summary>
    private Collider2D[] enemyHits = new Collider2D[5];

    protected override void Start() {
        base.Start();

        bomb = actor.GetComponent<Bomb>();
    }

    protected override void EnterBehavior(params object[] parameters) {
        actor.animationController.Play("Idle");
    }

    protected override void UpdateBehavior() {
        CheckForPlayerToDetonate();
    }

    void CheckForPlayerToDetonate() {
        // OverlapCircleNonAlloc writes only the entries it finds, so stale colliders from the
        // previous check must be cleared first.
        for (int i = 0; i < enemyHits.Length; i++) {
            enemyHits[i] = null;
        }
        Physics2D.OverlapCircleNonAlloc(playerDetector.bounds.center, playerDetector.radius, enemyHits, LayerMask.GetMask("Player", "PlayerIgnore"));
        foreach (Collider2D col in enemyHits) {
            if (col != null) {
                if (col.transform == PPGirlSelector.CurrentlySelectedGirl.transform) {
                    parentStateMachine.SwitchToBehavior(AIBehaviorType.Attack, true);
                    break;
                }
            }
        }
    }

    protected override void LateUpdateBehavior() {

    }

    protected override void ExitBehavior() {

    }
}
