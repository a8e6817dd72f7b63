/*
 * Stuns an enemy for a number of enemy turns. Enter raises EnteredDizzy, cancels the actor's
 * chosen action and starts the dizzy animation. For a turtle it also removes its mortar bullseyes
 * and makes its grid object non-static. Each enemy turn counts down through a subscription to
 * onEnemyTurn, which Exit removes, and at zero the state changes to idle.
 */
using UnityEngine;

/// <summary>
/// Base dizzy behavior
///  - Play Dizzy/stun animation
///  - Stay dizzy for a number of enemy turns (2 by default)
///  - Go back to idle
/// </summary>
public class Dizzy_Behavior_Puzzle : State
{
	private EnemyActor _actor;
	private bool isTurtle;

	public event System.Action EnteredDizzy;

	private int turnsRemaining;

	public Dizzy_Behavior_Puzzle(EnemyActor actor)
	{
		_actor = actor;
		isTurtle = _actor is EnemyTurtleActor;
	}

	public override void Enter(params object[] args)
	{
		if (EnteredDizzy != null)
		{
			EnteredDizzy();
		}
		_actor.CancelChosenToAct();
		if (isTurtle)
		{
			_actor.animationController.Play("Dizzy", true);
			((EnemyTurtleActor)_actor).DestroyAllMortarBullseye();
			_actor.GetComponent<GameGridObject>().isStatic = false;
		}
		else
		{
			if (_actor.animationController.GetClipByName("Transition") != null)
				_actor.animationController.PlayFromFrame("Transition", 88, true);
		}

		TurnController.instance.onEnemyTurn += HandleOnEnemyTurn;
		// The first argument gives the turn count, with 2 as the default; a value of 1, 0 or less
		// returns the actor to idle on the first enemy turn.
		turnsRemaining = (args.Length > 0) ? ((int)args[0]) : 2;

	}

	public override void Update()
	{
		if (isTurtle)
		{
			return;
		}
		// Non-turtle enemies loop the Transition clip by restarting at frame 88 each time playback
		// reaches frame 135.
		if (_actor.animationController.animator.currentFrame >= 135 && _actor.animationController.GetClipByName("Transition") != null)
		{
			_actor.animationController.PlayFromFrame("Transition", 88, true);
		}
	}
	public override void LateUpdate()
	{
	}

	public override void Exit()
	{
		TurnController.instance.onEnemyTurn -= HandleOnEnemyTurn;
	}

	private void HandleOnEnemyTurn()
	{
		turnsRemaining--;
		if (turnsRemaining <= 0)
		{
			ChangeState(PPGirlAIStateNames.IDLE);

			if (isTurtle)
			{
				_actor.animationController.Play("Idle");
			}
			else
			{
				_actor.animationController.AddToQueue("Idle"); //the entire anim starts at idle - this means nothing fancy happening
			}
		}
	}
}
