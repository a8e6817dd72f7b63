/*
 * Freezes an actor: it halts movement, locks the state machine, tints and stops the animation,
 * makes the collider a trigger, then deals damage once. Release takes one of two paths.
 * StartRemovingEffect plays the break effects, waits one second and then asks the actor to remove
 * the effect. A direct removal runs the same unfreezing inside OnRemoved instead.
 * removeEffectSequenceStarted keeps that unfreezing from running twice, and any game mode change
 * ends the freeze at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IceBreathEffect : StatusEffect {
    public Color frozenColorTint = new Color(0.251f, 0.635f, 11);
	public float damage;
    private GameObject tapObj;
    private GameObject frozenEffect;

    private GameModeManager gameModeManager;

    private bool removeEffectSequenceStarted;

    public IceBreathEffect()
    {
    }

	public override void InitStatusEffect(Actor actor)
	{
        this.actor = actor;
        // A dead actor is not frozen: removal is requested and all setup is skipped.
        if (actor.isDead)
        {
            RemoveThisEffect();
            return;
        }
        removeEffectSequenceStarted = false;
        if (gameModeManager == null)
        {
            gameModeManager = GameModeManager.instance;
        }
        actor.StopPhysicsMove();
        actor.stateMachine.SetAbleToChangeState(false);
        if (gameModeManager.gameMode == GameMode.Puzzle)
        {
            actor.ResetAnimationControllerRotation();
        }
        actor.animationController.animator.SetColor(frozenColorTint);
        actor.animationController.animator.Stop();
        actor.animationController.animator.enabled = false;
        actor.animationController.enabled = false;
        actor.GetComponent<Collider2D>().isTrigger = true;

        // Damage comes after the freeze setup and is dealt once per InitStatusEffect call.
        actor.health.TakeDamage(damage);
	}

    protected override void HandleGameModeChanged(GameMode gameMode)
    {
        base.HandleGameModeChanged(gameMode);
        // The base converts the timer first, then the freeze ends whatever the new mode is.
        RemoveThisEffect();
    }

    public void StartRemovingEffect()
    {
        removeEffectSequenceStarted = true;
        StartCoroutine(RemoveEffectSequence());
    }

    private IEnumerator RemoveEffectSequence()
    {
        PreRemovalSetUp();
        yield return new WaitForSeconds(1f);
        RemoveThisEffect();
    }

    //Fx Spawn here otherwise the position gets confused when the GameMode switches
    private void PreRemovalSetUp()
    {
        if (actor == null)
        {
            return;
        }
        GameObject explosion = ObjectPool.GetObjectFromResource("Prefabs/FX/ExplosionGeneric", transform.position);
        // Parenting to the actor places the effect 35 units above it, with the animation's
        // rotation and scale. Unparenting then leaves it fixed in the world instead of following
        // the actor.
        explosion.transform.parent = actor.transform;
        explosion.transform.localPosition = new Vector3(0, 35, 0);
        explosion.transform.localRotation = actor.animationController.transform.localRotation;
        explosion.transform.localScale = actor.animationController.transform.localScale;
        explosion.transform.parent = null;

        GameObject frozenEffectObj = ObjectPool.GetObjectFromResource("Prefabs/FX/FrozenBreakEffect", transform.position);
        frozenEffectObj.transform.parent = actor.transform;
        frozenEffectObj.transform.localPosition = new Vector3(0, 35, 0);
        frozenEffectObj.transform.localRotation = actor.animationController.transform.localRotation;
        frozenEffectObj.transform.localScale = actor.animationController.transform.localScale;
        frozenEffectObj.transform.parent = null;

        // Undoes the animation changes made in InitStatusEffect: the animator and controller are
        // re-enabled and the tint is cleared to white.
        actor.animationController.animator.enabled = true;
        actor.animationController.enabled = true;
        actor.animationController.animator.SetColor(Color.white);
        actor.animationController.animator.Play();
    }

    public override void OnRemoved(out float extraTime){
        extraTime = 0;
        if (!removeEffectSequenceStarted)
        {
            PreRemovalSetUp();
        }

	    if(actor != null)
        {
            // The collider stays a trigger only in Puzzle mode and becomes solid in other modes;
            // the state machine is then unlocked and reset to Idle.
            actor.GetComponent<Collider2D>().isTrigger = GameModeManager.instance.gameMode == GameMode.Puzzle;
            actor.stateMachine.SetAbleToChangeState(true);
            actor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle);
        }
	}

    public override void NotifyLastTurn()
    {
    }
}
