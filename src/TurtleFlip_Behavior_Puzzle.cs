/*
 * Holds a flipped actor for six enemy turns. Enter plays the flip animations and subscribes to the
 * enemy-turn event; the handler counts turns, unsubscribes, then plays Idle and returns to IDLE.
 */
using UnityEngine;

public class TurtleFlip_Behavior_Puzzle : State
{
    private Actor actor;
    private int turnCounter;
    private int flipDurationTurns = 6;

    public TurtleFlip_Behavior_Puzzle(Actor actor)
    {
        this.actor = actor;
    }

    public override void Enter(params object[] args)
    {
        actor.animationController.Play("FlipIntro", true);
        actor.animationController.AddToQueue("FlipLoop");
        turnCounter = 0;
        TurnController.instance.onEnemyTurn += HandleOnEnemyTurn;
    }

    void HandleOnEnemyTurn()
    {
        // With flipDurationTurns at 6, the sixth enemy turn ends the flip.
        turnCounter++;
        if(turnCounter >= flipDurationTurns)
        {
            TurnController.instance.onEnemyTurn -= HandleOnEnemyTurn;
            FinishFlip();
        }
    }

    void FinishFlip()
    {
        actor.animationController.Play("Idle", true);
        ChangeState(PPGirlAIStateNames.IDLE);
    }

    public override void Exit() { }

    public override void Update() { }

    public override void LateUpdate() { }
}
