/*
 * Holds a girl while a yellow enemy is latched on. Initialisation blocks state changes, input and
 * selection, and OnRemoved restores all three and grants YellowImmunity. CheckForFinalRemoval
 * removes the effect after the animation's duration when the girl is the only one left; otherwise
 * it resumes animation, queues idle_action and removes the effect at once.
 */
using UnityEngine;
using System.Collections;

public class YellowEnemyLatchEffect : StatusEffect
{
    private PPGirl ppGirl = null;
    private EnemyYellowActor enemyAttached;

    public EnemyYellowActor EnemyAttached
    {
        get { return enemyAttached; }
        set { enemyAttached = value; }
    }

    public override void InitStatusEffect(Actor actor)
    {
        this.actor = actor;

        if(actor is PPGirl == false)
        {
            RemoveThisEffect();
        }

        actor.stateMachine.SetAbleToChangeState(false);
        (((PPGirl)actor)).ppGirlController.allowInput = false;
        actor.GetComponent<PPGirlSelector>().CanBeSelected = false;
    }

    /// <summary>
    /// Any game mode change ends the latch.
    /// </summary>
    protected override void HandleGameModeChanged(GameMode gameMode)
    {
        RemoveThisEffect();
    }

    public void CheckForFinalRemoval(bool onlyGirlLeft, float durationOfAnimation)
    {
        if (onlyGirlLeft)
        {
            StartCoroutine(FinalDelay(durationOfAnimation));
        }
        else
        {
            actor.animationController.Play();
            actor.animationController.AddToQueue("idle_action");
            RemoveThisEffect();
        }
    }

    

    IEnumerator FinalDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        RemoveThisEffect();
    }

    public override void OnRemoved(out float extraTime)
    {
        extraTime = 0.0f;
        actor.stateMachine.SetAbleToChangeState(true);
        (((PPGirl)actor)).ppGirlController.allowInput = true;
        actor.GetComponent<PPGirlSelector>().CanBeSelected = true;
        actor.AddStatusEffect(StatusEffectType.YellowImmunity);
    }

    public override void NotifyLastTurn()
    {
        
    }
}
