/*
 * A State that tweens the enemy in one second to the grid cell passed as a Vector2, playing Run
 * and a move sound on entry. When the tween completes, it finishes the actor's actions, plays Idle
 * and changes to the IDLE state.
 */
using UnityEngine;
using DG.Tweening;

public class MoveToGridPosBehavior : State
{
    private Vector2 targetGridPosition;
    private EnemyActor actor;
    private GameGridObject gridObject;

    public MoveToGridPosBehavior(EnemyActor actor)
    {
        this.actor = actor;
        gridObject = actor.GetComponent<GameGridObject>();
    }

    public override void Enter(params object[] args)
    {
        targetGridPosition = (Vector2)args[0];

        actor.animationController.Play("Run");
        // The destination is the cell's world position plus the grid object's offset, scaled by
        // the grid's offsetMultiplier.
        Vector3 targetMovePos = GameGrid.instance.grid.GridToWorldPosition(targetGridPosition) +
            new Vector3(
            gridObject.positionOffset.x * GameGrid.instance.offsetMultiplier.x,
            gridObject.positionOffset.y * GameGrid.instance.offsetMultiplier.y);

        actor.FacePosition(targetMovePos);
        // The duration is fixed at one second, whatever the distance.
        actor.transform.DOMove(targetMovePos, 1f).OnComplete(MoveComplete);
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_purple_puzzlemove", GFAudioManager.SFX_GROUP, string.Empty, 1f);
    }

    private void MoveComplete()
    {
        actor.FinishedAllActions();

        actor.animationController.Play("Idle");
        ChangeState(PPGirlAIStateNames.IDLE);
    }

    public override void Exit()
    {
        actor.FinishedAllActions();
    }

    public override void LateUpdate()
    {
    }

    public override void Update()
    {

    }
}
