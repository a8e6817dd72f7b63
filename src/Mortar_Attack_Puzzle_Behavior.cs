/*
 * Drives a mortar attack by chaining animation events. Enter takes target cells and bullseye
 * objects from args and plays the intro, and each handler unsubscribes itself and hooks the next
 * stage. The loop clip fires one mortar per pass at frame 23 until three are out, then the outro
 * and final outro play. Update calls End once both the animation chain and the last projectile's
 * callback have finished, and AbortBehavior ends the attack early if another clip replaces the
 * intro.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Mortar_Attack_Puzzle_Behavior : State {

    private EnemyActor actor;
    private GameGridObject gridObj;
   
    private List<Point> targetGridPositions = new List<Point>();
    private List<GameObject> mortarBullseye = new List<GameObject>();

    private bool finishedAnimation;
    private bool finishedFiringProjectiles;
    private int shotsFired;
    /// <summary>
    /// Both args lists need at least this many entries, since shot i reads targetGridPositions[i]
    /// and mortarBullseye[i].
    /// </summary>
    private int numOfShots = 3;
    private ProjectileInfo projectileInfo;

  

    public Mortar_Attack_Puzzle_Behavior(Actor actor){
        this.actor = (EnemyActor)actor;
        gridObj = actor.GetComponent<GameGridObject>();
        projectileInfo  = actor.GetComponentInChildren<MortarAttackBehavior>().projectileInfo;
    }

    public override void Enter(params object[] args)
    {
        // args[0] is a List<Point> of targets and args[1] a List<GameObject> of bullseye markers,
        // paired by index.
        targetGridPositions = (List<Point>)args[0];
        mortarBullseye = (List<GameObject>)args[1];
        // The integer Random.Range gives -1 or 0 here, so the actor faces left or toward its own
        // position.
        actor.FacePosition(actor.transform.position + new Vector3(UnityEngine.Random.Range(-1, 1), 0));
        projectileInfo.speed = 1500;
        shotsFired = 0;

        actor.animationController.Play("HideAttackIntro", true);
        actor.animationController.animator.AnimationComplete += HandleIntroAnimationComplete;
        // AbortBehavior is attached only during the intro; HandleIntroAnimationComplete detaches
        // it before the loop starts.
        actor.animationController.AnimationChanged += AbortBehavior;
    }

    void  HandleIntroAnimationComplete (AEAnimator obj)
    {
        actor.animationController.animator.AnimationComplete -= HandleIntroAnimationComplete;
        actor.animationController.AnimationChanged -= AbortBehavior;
        actor.animationController.Play("HideAttackLoop", true);
        actor.animationController.animator.EnterFrame += AttackLoopEnterFrame;
        actor.animationController.animator.LoopComplete += HandleAttackLoopComplete;
    }

    void  AttackLoopEnterFrame (int currentFrame)
    {
        // Frame 23 of each loop pass fires the next shot, and shotsFired is the index into the
        // target lists.
        if (currentFrame == 23)
        {
            FireProjectile(shotsFired);
            shotsFired++;
        }
    }

    void  HandleAttackLoopComplete ()
    {
        // Loop completions keep the clip running until three shots are out, then the outro starts.
        if (shotsFired >= numOfShots)
        {
            actor.animationController.animator.EnterFrame -= AttackLoopEnterFrame;
            actor.animationController.animator.LoopComplete -= HandleAttackLoopComplete;
     
      
            actor.animationController.Play("HideAttackOutro", true);
            actor.animationController.animator.AnimationComplete += HandleOutroAnimComplete;
        }
    }

    void  HandleOutroAnimComplete (AEAnimator obj)
    {
        actor.animationController.animator.AnimationComplete -= HandleOutroAnimComplete;
        actor.animationController.Play("HideOutro");
        actor.animationController.animator.AnimationComplete += HandleFinalOutroAnimComplete;
    }

    void  HandleFinalOutroAnimComplete (AEAnimator obj)
    {
        actor.animationController.animator.AnimationComplete -= HandleFinalOutroAnimComplete;
        finishedAnimation = true;

        actor.animationController.Play("Idle", true);
    }

    private void FireProjectile(int mortarIndex)
    {
        Transform projectileSpawnLocation = actor.animationController.transform.FindChild("ProjectileSpawnLocation");
        // Falls back to the actor position when the spawn child is missing, and also when the
        // projectile direction rounds to zero on x.
        Vector3 spawnPos = projectileSpawnLocation != null ? projectileSpawnLocation.position : actor.transform.position;
        if (Mathf.Round(projectileInfo.direction.x) == 0)
        {
            spawnPos = actor.transform.position;
        }
        GameObject temp = ObjectPool.GetObjectFromResource("Prefabs/Enemies/Mortar", spawnPos);
        Action finishFiringCallback = null;
        // Only the last shot, fired while shotsFired is still 2, passes FinishedFiring to the
        // projectile.
        if (shotsFired == numOfShots - 1)
        {
            finishFiringCallback = FinishedFiring;
        }

        Point gridTargetPosition = targetGridPositions[mortarIndex];
        BullseyeTarget bullseyeTarget = mortarBullseye[mortarIndex].GetComponent<BullseyeTarget>();
        temp.GetComponent<MortarProjectile>().InitializeProjectile(projectileInfo, gridTargetPosition, 0, finishFiringCallback, bullseyeTarget.DestroyBullseyeCallback);
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_orangeshell_fireshoot", GFAudioManager.SFX_GROUP, string.Empty, 1);
    }

    private void FinishedFiring()
    {
        finishedFiringProjectiles = true;
    }

    public override void Update()
    {
        // Both flags are needed: the animation chain can finish before the last projectile calls
        // back, or after it.
        if (finishedAnimation && finishedFiringProjectiles)
        {
            End();
        }
    }

    private void End()
    {
        actor.FinishedAllActions();
        actor.animationController.Play("Idle", true);
        ChangeState(PPGirlAIStateNames.IDLE);
    }

    /// <summary>
    /// Exit resets both flags for the next entry and casts the actor to EnemyTurtleActor.
    /// </summary>
    public override void Exit()
    {
        finishedAnimation = false;
        finishedFiringProjectiles = false;
        ((EnemyTurtleActor)actor).RemovePuzzleMortarPositionsFromGlobal();
        actor.FinishedAllActions();
    }

    /// <summary>
    /// Detaches the handlers and ends the attack at once, sending the actor to IDLE.
    /// </summary>
    private void AbortBehavior(AEController obj)
    {
        actor.animationController.animator.EnterFrame -= AttackLoopEnterFrame;
        actor.animationController.animator.AnimationComplete -= HandleIntroAnimationComplete;
        actor.animationController.AnimationChanged -= AbortBehavior;
        End();
    }

    public override void LateUpdate()
    {
       
    }
}
