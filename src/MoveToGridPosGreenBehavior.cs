/*
 * A State that dashes the enemy to a grid cell. Entry plays a direction-specific intro, and a
 * Timer waits out that intro's length. The enemy then tweens in one second to the cell and, on
 * completion, plays Idle and changes to the IDLE state. The Timer only advances while the state
 * machine calls Update.
 */
using UnityEngine;
using DG.Tweening;

public class MoveToGridPosGreenBehavior : State
{
    private Point targetGridPosition;
    private EnemyActor actor;
    private GameGridObject gridObject;
    private Timer delayTimer;

    public MoveToGridPosGreenBehavior(EnemyActor actor)
    {
        this.actor = actor;
        gridObject = actor.GetComponent<GameGridObject>();
    }

    public override void Enter(params object[] args)
    {
        Point targetGridPos = (Point)args[0];

        string direction = "DashForwardIntro";
        string animationName = "DashForwardIntroLoop";

        // Direction is measured from the grid object's previous cell, not from its world position.
        Point dir = (targetGridPos - gridObject.prevGridPosition);
        
        // Only straight steps pick a specific clip; a diagonal or zero step keeps the forward
        // defaults. Negative y counts as up, and only the horizontal case faces the target here.
        if(dir.x != 0 && dir.y == 0) { // Horizontal
            actor.FacePosition(GameGrid.instance.grid.GridToWorldPosition(targetGridPos));
            direction = "DashForwardIntro";
            animationName = "DashForwardIntroLoop";
        } else if(dir.x == 0 && dir.y < 0) { // Up
            direction = "DashUpIntro";
            animationName = "DashUpIntroLoop";
        } else if(dir.x == 0 && dir.y > 0) { // Down
            direction = "DashDownIntro";
            animationName = "DashDownIntroLoop";
        }

        // The intro is not replayed when it or its loop is already showing, so consecutive dashes
        // in one direction do not restart the animation.
        if(actor.animationController.currentClip.name != direction && actor.animationController.currentClip.name != animationName) {
            actor.animationController.Play(direction, true);
            actor.animationController.AddToQueue(animationName);
        }

        AEClip anim = actor.animationController.GetClipByName(direction);

        float delayTime = 0;
        if(anim != null) {
            delayTime = anim.animation.duration * 1f;
            delayTimer = new Timer(delayTime, () => {
                this.StartMove(targetGridPos);
            });
        } else {
            // Falls back to a one-second delay when the intro clip is missing.
            delayTimer = new Timer(1f, () => {
                this.StartMove(targetGridPos);
            });
        }
    }

    private void StartMove(Point targetGridPos) {
        this.targetGridPosition = targetGridPos;
        
        actor.animationController.Play("Run", true);
        Vector3 targetMovePos = GameGrid.instance.grid.GridToWorldPosition(targetGridPosition) +
            new Vector3(
            gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
            gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);

        actor.FacePosition(targetMovePos);
        actor.transform.DOMove(targetMovePos, 1f).OnComplete(MoveComplete);
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_purple_puzzlemove", GFAudioManager.SFX_GROUP, string.Empty, 1f);
    }

    private void MoveComplete()
    {
        actor.FinishedAllActions();

        actor.animationController.Play("Idle");
        ChangeState(PPGirlAIStateNames.IDLE);
    }

    public override void Update()
    {
        if (delayTimer != null)
        {
            // Uses scaled time, so the delay stretches or stops with Time.timeScale.
            delayTimer.UpdateTimer(Time.deltaTime);
        }
    }

    public override void Exit()
    {
        actor.FinishedAllActions();
    }

    public override void LateUpdate()
    {
    }
}
