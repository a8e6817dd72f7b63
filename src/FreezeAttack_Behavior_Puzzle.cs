using UnityEngine;

/// <summary>
/// The blue freezer's attack in Puzzle mode: it casts its freeze aura at frame 6 of the
/// AttackOutro clip and holds the cast (AttackHold) until the aura ends, which returns it to idle
/// (EnemyBlueFreezerActor.EndedFreezeAura). Its part of the enemy turn is done once the outro has
/// played.
/// </summary>
public class FreezeAttack_Behavior_Puzzle : State
{
	private EnemyBlueFreezerActor actor;

	private bool waitingToCreateAura;
	private bool waitingToFinishAttack;

	public FreezeAttack_Behavior_Puzzle(EnemyBlueFreezerActor actor)
	{
		this.actor = actor;
	}

	public override void Enter(params object[] args)
	{
		actor.animationController.Play("AttackOutro", true);
		actor.animationController.AddToQueue("AttackHold");
		waitingToCreateAura = true;
		waitingToFinishAttack = false;
	}

	public override void Update()
	{
		AEControllerTk2d animationController = actor.animationController;
		// Both waits also end if the clip changes, so an interrupted outro never hangs here.
		bool outroPlaying = animationController.currentClip.name == "AttackOutro";
		if (waitingToCreateAura && (!outroPlaying || animationController.animator.currentFrame >= 6))
		{
			waitingToCreateAura = false;
			waitingToFinishAttack = true;
			actor.CreateFreezeAura();
		}
		else if (waitingToFinishAttack && (!outroPlaying || animationController.animator.currentFrame >= animationController.GetClipByName("AttackOutro").animation.lastFrame))
		{
			waitingToFinishAttack = false;
			actor.FinishedAllActions();
		}
	}

	public override void LateUpdate()
	{
	}

	public override void Exit()
	{
		waitingToCreateAura = false;
		waitingToFinishAttack = false;
		actor.FinishedAllActions();
	}
}
