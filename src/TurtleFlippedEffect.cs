/*
 * Plays a flip intro, then loops the flipped pose while the effect lasts. On removal it reports
 * the intro's length plus 0.1 s as extra time, plays the intro backwards if the actor is active,
 * and puts the actor in idle in the current mode's state machine. Any game mode change removes it.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class TurtleFlippedEffect : StatusEffect
{
    public float flipDurationTurns = 0.0f;
    private bool flipped = false;
    private float flipTurnCounter = 0.0f;
    private Vector3 originalPosition = Vector3.zero;
    private Vector3 originalRotation = Vector3.zero;

    public override void InitStatusEffect(Actor actor)
    {
        this.actor = actor;

        actor.animationController.Play("FlipIntro", true);
        actor.animationController.AddToQueue("FlipLoop");
    }

    public override void OnRemoved(out float extraTime)
    {
        extraTime = actor.animationController.GetClipByName("FlipIntro").animation.duration + 0.1f;

        if(actor.gameObject.activeInHierarchy)
            StartCoroutine(OutroSequence());

        if(GameModeManager.instance.gameMode == GameMode.Action)
        {
            actor.stateMachine.SwitchToBehavior(AIBehaviorType.Idle, true);
        }
        else
        {
            actor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
        }
    }

    IEnumerator OutroSequence()
    {
        // A time scale of -1 plays the clip in reverse from its last frame. After one intro
        // duration, scale returns to 1 and Idle plays.
        actor.animationController.timeScale = -1;
        AEClip anim = actor.animationController.GetClipByName("FlipIntro");
        actor.animationController.PlayFromFrame("FlipIntro", anim.animation.lastFrame, true);
        yield return new WaitForSeconds(anim.animation.duration);
        actor.animationController.timeScale = 1;
        actor.animationController.Play("Idle", true);
    }

    protected override void HandleGameModeChanged(GameMode gameMode)
    {
        base.HandleGameModeChanged(gameMode);
        RemoveThisEffect();
    }

    public override void NotifyLastTurn()
    {
        
    }
}
