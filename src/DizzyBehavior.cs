using UnityEngine;
using DG.Tweening;
using System;

/// <summary>
/// Puts the behavior into a Dizzy animation state
/// </summary>
public class DizzyBehavior : AIBehavior
{
    #region Events
    
    public event Action EnteredDizzy;

    #endregion
    #region Inspector Fields
    public float dizzyDuration = 5.0f;
    public Vector3 dizzySpriteOffset = Vector3.zero;
    #endregion
    #region Private Properties

    /// <summary>
    /// This GameObject represents the dizzy clip that is overlaid over an enemy.
    /// </summary>
    private GameObject dizzyEffect;
    private bool allowToFinishAnim;
    private bool checkingTimer;
    private float dizzyTimer;
    private bool isTurtle;
    #endregion

    protected override void Start()
    {
        base.Start();
    }

    protected override void EnterBehavior(params object[] parameters)
    {
        // Tells an EnemyActor to stop attacking, if it's an EnemyActor.
        if (this.actor is EnemyActor)
        {
            ((EnemyActor)this.actor).FinishedAllActions();  // We are dizzy, so we are finished actions.

            if (this.actor is EnemyTurtleActor)
            {
                isTurtle = true;
            }
        }

        if (!isTurtle)
        {
            // Non-turtles play Transition from frame 88; UpdateBehavior loops it back there from
            // frame 135 until FinishDizzy.
            actor.animationController.PlayFromFrame("Transition", 88, true);
        }
        else
        {
            actor.animationController.Play("Dizzy", true);
        }

        bool stopTweens = true;
        if (parameters.Length > 0)
        {
            // A first parameter of false keeps running tweens and movement; it must be a bool or
            // the cast throws.
            stopTweens = (bool)parameters[0];
        }

        if (stopTweens)
        {
            this.actor.transform.DOKill(false);
            this.actor.StopPhysicsMove();
        }

		dizzyEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/DizzySprite", this.actor.transform.position, true);
		dizzyEffect.transform.parent = actor.transform;

        // Set offset
        dizzyEffect.transform.localPosition = dizzySpriteOffset;
        dizzyEffect.transform.localRotation = Quaternion.Euler(Vector3.zero);

        // Set the countdown
        dizzyTimer = Time.time + dizzyDuration;
        checkingTimer = true;
        allowToFinishAnim = false;

        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_stun", GFAudioManager.SFX_GROUP);
        
        // Notify to clear status effects
        if (this.EnteredDizzy != null)
        {
            this.EnteredDizzy();
        }
    }

    protected override void UpdateBehavior()
    {
        // turn off if enemy is vanquished
        if (this.actor.isDead)
        {
            // DisableBehavior does not return, so the timer and animation checks below still run
            // this frame.
            this.DisableBehavior();
        }

        // Wait for the timer to finish before coming out of dizzy
        if (checkingTimer && Time.time > dizzyTimer)
            FinishDizzy();

        // Adding a hack for finishing the animation fully
        if (actor.animationController.animator.currentFrame >= 135 && !allowToFinishAnim && !isTurtle)
        {
            actor.animationController.PlayFromFrame("Transition", 88, true);
        }
    }

    public void FinishDizzy()
    {
        checkingTimer = false;
        allowToFinishAnim = true;
        ObjectPool.PoolObject(dizzyEffect);

        // Get the time left on the animation
        float transitionSpeed = actor.animationController.animator.animationAsset.duration - actor.animationController.animator.currentTime;

        // Finish the animation and return to whatever behavior we should be exiting out to.
        Invoke("DizzyAnimFinish", transitionSpeed);
    }

    /// <summary>
    /// Runs by Invoke, so it still fires after the behavior has been disabled.
    /// </summary>
    void DizzyAnimFinish()
    {
        // If the enemy is dead, don't switch to idle
        if (actor.isDead == false)
        {
            // otherwise, reset animation & behavior to idle
            actor.animationController.Play("Idle");
            actor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
        }
    }

    protected override void ExitBehavior()
    {
        // safety just in case the DizzyBehavior is exited before the timer has finished
        checkingTimer = false;
        allowToFinishAnim = false;

        // Remove any lingering dizzy effects
        if (dizzyEffect != null)
        {
            ObjectPool.PoolObject(dizzyEffect);
            dizzyEffect.SetActive(false);
        }
    }

    protected override void LateUpdateBehavior()
    {
    }
}
