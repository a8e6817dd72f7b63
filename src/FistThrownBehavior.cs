/*
 * A thrown-fist collision check that scans a 20-unit circle around the fist each time it is
 * called. It handles each collider on the Enemy and StageCollider layers. Other enemies are
 * knocked into their own Thrown behavior along the line from the fist. Stage geometry ends the
 * throw. The boss in fistActor.mojo instead bounces the fist back, takes mojoDamageInfo, and marks
 * the fist as already thrown.
 */
using UnityEngine;
using DG.Tweening;

public class FistThrownBehavior : ThrownBehavior
{
    public DamageInfo mojoDamageInfo;

    MojoFist fistActor;

    protected override void Start()
    {
        base.Start();

        fistActor = (MojoFist)actor;
    }

    protected override void CheckCollision()
    {
        Collider2D[] cols = Physics2D.OverlapCircleAll(actor.transform.position, 20f,
            LayerMask.GetMask("Enemy", "StageCollider"));

        foreach (Collider2D col in cols)
        {
            if (col != null)
            {
                // The boss, the fist itself and the fist's children are excluded here, so an
                // Enemy-layer boss falls through to the mojo branch below.
                if (col.gameObject.layer == LayerMask.NameToLayer("Enemy")
                    && col.gameObject != fistActor.mojo.gameObject
                    && col.gameObject != fistActor.gameObject
                    && !col.transform.IsChildOf( fistActor.transform )
                    )
                {
                    Actor actor = col.GetComponent<Actor>();

                    // An Enemy-layer collider without an Actor ends the whole scan for this call,
                    // and any colliders after it are not processed.
                    if (actor == null) return;

                    AIStateMachine enemySM = actor.stateMachine;

                    // Enemies that are spawning or already thrown are skipped. A hit enemy is
                    // pushed in the fist-to-enemy direction and given this throw's
                    // distanceTransfer.
                    if (actor != null && actor != this.actor && enemySM.CurrentBehaviorType != AIBehaviorType.Spawn && enemySM.CurrentBehaviorType != AIBehaviorType.Thrown)
                    {
                        Vector3 directionToOtherEnemy = (actor.transform.position - this.actor.transform.position).normalized;
                        actor.stateMachine.SwitchToBehavior(AIBehaviorType.Thrown, true, directionToOtherEnemy, distanceTransfer);
                    }
                }
                else if ( col.gameObject.layer == LayerMask.NameToLayer("StageCollider"))
                {
                    actor.stateMachine.SwitchToBehavior(exitToBehavior);
                }
                else if ( col.gameObject == fistActor.mojo.gameObject )
                {
                    Vector3 directionToMojo = (col.transform.position - this.actor.transform.position).normalized;
                    //Reverse direction vector to go backwards
                    directionToMojo.x *= -1f;
                    directionToMojo.y *= -1f;

                    fistActor.SetTargetingColliderActive(false);

                    actor.transform.DOMove(actor.transform.position + directionToMojo * 100f, 600f, false)
                        .SetSpeedBased()
                        .SetEase(Ease.OutCubic)
                        .OnComplete( () => {
                            actor.stateMachine.SwitchToBehavior(exitToBehavior);
                        });

                    fistActor.AlreadyThrown = true;
                    // This counter is static, so it tallies throws across every MojoFist instance.
                    MojoFist.timesMojoFistThrown++;

                    ReactToDamage reactDamage = col.GetComponent<ReactToDamage>();
                    if (reactDamage != null)
                    {
                        reactDamage.GetComponent<ReactToDamage>().React( mojoDamageInfo );
                    }
                }
            }
        }
    }
}
