/*
 * Puzzle-mode hit reaction: each Enter counts down the matches needed to kill the enemy, then
 * either switches to the state named in the first argument or plays a delayed hit animation before
 * returning to idle.
 */
using System.Collections.Generic;
using UnityEngine;

public class Match_Damaged_Behavior_Puzzle : State
{
    EnemyActor actor;
    string stateToSwitchTo;
    float delay;

    System.Collections.IEnumerator damagedCoroutine;

    public Match_Damaged_Behavior_Puzzle (EnemyActor actor)
    {
        this.actor = actor;
    }


    public override void Enter (params object [] args)
    {
        actor.CurrentMatchesToKill--;

        stateToSwitchTo = (string) args [0];

        var argsList = new List<object> (args);
        Utils.ListExtensions.Shift (argsList);
        // The optional second argument sets the delay; for example 3 at time scale 1 gives 0.15 *
        // 2 = 0.3 seconds, and no second argument gives zero.
        delay = argsList.Count == 0 ? 0 : 0.15f * ((int) argsList [0] - 1) * Time.timeScale;

        PuzzleModeController.AddNonIdleState (this);

        if (actor.CurrentMatchesToKill <= 0)
        {
            ChangeState (stateToSwitchTo, argsList.ToArray ());
        }
        else
        {
            // Stops a sequence left from an earlier hit so only one runs at a time.
            if (damagedCoroutine != null)
                GameController.instance.StopCoroutine (damagedCoroutine);

            damagedCoroutine = DamagedSequence ();
            GameController.instance.StartCoroutine (damagedCoroutine);
        }
    }

    System.Collections.IEnumerator DamagedSequence ()
    {
        yield return new WaitForSeconds (delay);

        actor.animationController.Play ("Hit1", true);
        actor.animationController.AddToQueue ("Idle");
        actor.GetComponent<FlashOnHit> ().StartFlash (1, 0.1f, 0.1f);

        // Waits until the hit clip ends or another clip replaces it.
        while (actor.animationController.animator.isPlaying && actor.animationController.currentClip.name == "Hit1")
            yield return null;
        
        ChangeState (PPGirlAIStateNames.IDLE);
    }

    public override void Exit ()
    {
        // Stopping here keeps a pending sequence from changing state after this state has been
        // left.
        if (damagedCoroutine != null)
            GameController.instance.StopCoroutine (damagedCoroutine);

        PuzzleModeController.RemoveNonIdleState (this);
    }

    public override void Update ()
    {
    }

    public override void LateUpdate ()
    {
    }
}
