using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

// The Thrown state represents the enemy being picked up an thrown during an action scene.

public class ThrownBehavior : AIBehavior
{
    /// <summary>
    /// Added to the position once per frame with no delta-time scaling, so the flight speed depends
    /// on frame rate.
    /// </summary>
    public float moveSpeed = 30f;
    /// <summary>
    /// Distance measured along the actual path before leaving the thrown state; a caller can
    /// override it through the second enter parameter.
    /// </summary>
    public float moveDistance = 200;
    /// <summary>
    /// Distance a struck enemy is knocked along when this one hits it.
    /// </summary>
    public float distanceTransfer = 20;
    public string thrownAnimation = "Hit_Puzzle";
    public AIBehaviorType exitToBehavior = AIBehaviorType.Dizzy;

    protected Vector3 throwDirection;
    private Vector3 previousPosition;
    protected float distanceTravelled = 0f;

    private bool isThrowPaused = false;
    private ThrowAttackData throwAttackData;

    private List<Collider2D> previouslyHit = new List<Collider2D>();

    #region AIBehavior implementations
    /// <summary>
    /// Fills throwAttackData from Resources only if nothing assigned it already; the enter and exit
    /// code reads it, so a missing asset makes them throw.
    /// </summary>
    protected override void Start(){
        base.Start ();
        if(throwAttackData == null)
        {
            throwAttackData = Resources.Load("Data/ThrowAttackData") as ThrowAttackData;
        }
    }

    /// <summary>
    /// Parameters are direction, optional distance and optional pause flag. parameters[0] is
    /// indexed without a length check, so at least one argument must be passed.
    /// </summary>
    protected override void EnterBehavior(params object[] parameters) {
        // Only disables the behaviour; the setup below still runs for a dead actor.
        if(actor.isDead)
        {
            DisableBehavior();
        }
        // Kills any running transform tweens so they do not fight the per-frame movement.
        actor.transform.DOKill();
        if(parameters[0] != null)
        {
            throwDirection = (Vector3)parameters[0];
        }
        if(parameters.Length > 1  && parameters[1] != null)
        {
            moveDistance = (float)parameters[1];
        }

        // The third parameter is true if you want the enemy to pause movement when hitting another enemy
        if(parameters.Length > 2)
        {
            // A pause passed in here is always cleared after thrownActionPauseDuration, even when
            // the flag is false.
            isThrowPaused = (bool)parameters[2];
            StartCoroutine(ReenableThrowAfterDelay(throwAttackData.thrownActionPauseDuration));
        }

        // Reset so the first LateUpdate does not count the jump from the old position as distance.
        previousPosition = actor.transform.position;
        distanceTravelled = 0f;
        actor.animationController.Play(thrownAnimation);

        // Ignore collisions once thrown. Prevents unit from getting knocked down once it stops
        // Reenabled on exit thrown behavior.
        actor.GetComponent<Collider2D>().enabled = false;
    }

    /// <summary>
    /// Damage on exit means every way out of the thrown state, whether range, stage edge or another
    /// switch, costs damageOnThrow.
    /// </summary>
    protected override void ExitBehavior() {
        // Reset distance travelled
        previousPosition = actor.transform.position;
        distanceTravelled = 0f;
        previouslyHit.Clear();

        // Reenable collider that was disable entering the thrown state
        actor.GetComponent<Collider2D>().enabled = true;

        // For most enemies, this will kill them
        actor.health.TakeDamage(throwAttackData.damageOnThrow);
    }

    protected override void UpdateBehavior() {
        // Move!
        if(!isThrowPaused)
        {
            // throwDirection is expected to be normalized, so each frame moves exactly moveSpeed
            // units.
            actor.transform.position += moveSpeed * throwDirection;
        }

        CheckCollision();
    }

    protected override void LateUpdateBehavior() {
        // Accumulates real displacement, so frames where the throw is paused add nothing and
        // extend the flight.
        distanceTravelled += Vector3.Distance(actor.transform.position, previousPosition);

        if (distanceTravelled >= moveDistance){
            distanceTravelled = 0f;
            actor.stateMachine.SwitchToBehavior(exitToBehavior);
        }

        previousPosition = actor.transform.position;
    }
    #endregion


    /// <summary>
    /// Scans a fixed 20-unit radius on the Enemy and StageCollider layers each frame; the own
    /// collider is disabled while thrown, so it is not found.
    /// </summary>
    protected virtual void CheckCollision() {
        // Get all hits within influence area of thrown attack
        Collider2D[] hits = Physics2D.OverlapCircleAll(actor.transform.position, 20f, LayerMask.GetMask("Enemy", "StageCollider"));

        // Determine if action target hit an enemy or stage collider
        foreach(Collider2D hit in hits) {
            // Branches on the layer of the hit, not on its components.
            if(hit != null)
            {
                // Branch if hitting an enemy or hitting the side of the stage
                if(hit.gameObject.layer == LayerMask.NameToLayer("Enemy"))
                {
                    // Damage and transfer direction applied on hit
                    Actor collidedActor = hit.GetComponent<Actor>();
                    if(collidedActor != null)
                    {
                        AIStateMachine collidedStateMachine = collidedActor.stateMachine;
                        // Only trigger once per thrown overlap, prevents multiple stuns
                        if (collidedActor != null && collidedActor != actor && !(collidedActor is BigBuddyActor) && collidedStateMachine.CurrentBehaviorType != AIBehaviorType.Spawn && collidedStateMachine.CurrentBehaviorType != AIBehaviorType.Thrown && !previouslyHit.Contains(hit))
                        {
                            // Sets up the dynamics for "hitting" one enemy into another
                            previouslyHit.Add(hit);

                            // Pushes the struck enemy directly away from this one, for example
                            // (10,0,0) relative gives (1,0,0).
                            Vector3 transferDirection = (collidedActor.transform.position - actor.transform.position).normalized;
                            // The trailing true is the pause flag, so the struck enemy starts its
                            // own flight paused for thrownActionPauseDuration.
                            collidedActor.stateMachine.SwitchToBehavior(AIBehaviorType.Thrown, true, transferDirection, distanceTransfer, true);

                            // Damage explosion which shows HP damage
                            collidedActor.health.TakeDamage(throwAttackData.damageOnThrow);

                            Vector3 position = (actor.transform.position + collidedActor.transform.position);
                            // Midpoint in x and z shifted 14 units right, at the struck enemy's
                            // height; for x values 0 and 40 the effect sits at x = 34.
                            position = new Vector3(position.x / 2f + 14, collidedActor.transform.position.y, position.z / 2f);
                            GameObject itemPopFX = ObjectPool.GetObjectFromResource("Prefabs/FX/EN_itemCollected_particle_action", position);
                            // Links the effect to the camera holder so it moves with the camera.
                            itemPopFX.GetComponent<TransformLink>().linkTo = GameController.instance.cameraHolder.transform;

                            actor.GetComponent<FlashOnHit>().StartFlash();
                            collidedActor.GetComponent<FlashOnHit>().StartFlash();

                            // Ensures that swinging a thrown enemy does not pause the dynamics for 0.5 seconds after each enemy it is thrown at
                            if(!isThrowPaused)
                            {
                                isThrowPaused = true;
                                StartCoroutine(ReenableThrowAfterDelay(throwAttackData.thrownActionPauseDuration));
                            }
                        }

                        // Uses previouslyHit as well, so Big Buddy is hit only once per thrown overlap.
                        if (collidedActor is BigBuddyActor && !previouslyHit.Contains(hit))
                        {
                            BigBuddyActor bigBuddy = (BigBuddyActor)collidedActor;

                            // Bounce back and stun objects which can hurt Big Buddy
                            if (bigBuddy.stateMachine.CurrentBehaviorType != AIBehaviorType.Attack || bigBuddy.jumpAttackStage <= BigBuddyActor.JumpAttackStage.COROUNDING)
                            {
                                previouslyHit.Add(hit);

                                // Pop the enemy "towards" the camera, ie attempt to avoid overlap with Big Buddy once the true seperation direction is calculated by the Repulsed state
                                Vector3 normalizedDirection = (hit.transform.position - actor.transform.position).normalized;
                                // The y sign flip sends the enemy away in y along the opposite
                                // side, as the comment above says.
                                normalizedDirection.y *= -1;
                                throwDirection = normalizedDirection;

                                isThrowPaused = true;
                                // A short 0.05 second stop before moving in the new direction.
                                StartCoroutine(ReenableThrowAfterDelay(0.05f));

                                // Stuns while TimesStunned is at most MaxTimesStunned, so one stun
                                // more than the max is allowed.
                                if (bigBuddy.TimesStunned <= bigBuddy.MaxTimesStunned)
                                {
                                    collidedActor.stateMachine.SwitchToBehavior(AIBehaviorType.Dizzy);
                                }
                                else
                                {
                                    Debug.Log("Big Buddy Action was stunned too many times, igonring Dizzy state");
                                }

                                // React to damage without switching to hurt
                                ReactToDamage reactToDamage = hit.GetComponent<ReactToDamage>();
                                if (reactToDamage != null)
                                {
                                    reactToDamage.GetComponent<ReactToDamage>().React(new DamageInfo(bigBuddy.damageTakenByThrownEnemy, actor.gameObject, DamageType.Thrown));
                                }


                            }

                        }
                    }

                // Collide with the sides of the stage: Stop thrown state and fall back into idle or wander
                } else if(hit.gameObject.layer == LayerMask.NameToLayer("StageCollider")) {
                    // Hitting the stage edge ends the throw at once, whatever distance is left.
                    actor.stateMachine.SwitchToBehavior(exitToBehavior);
                }
            }
        }
    }

    // Revert back to regular throwing now that pause has elapsed
    private IEnumerator ReenableThrowAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Several of these coroutines can overlap; the first to finish resumes movement for all of
        // them.
        isThrowPaused = false;
    }
}
