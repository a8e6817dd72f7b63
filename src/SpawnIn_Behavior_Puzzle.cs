/*
 * Plays an enemy's spawn-outro clip and then puts it into idle. If a different grid object already
 * occupies the actor's cell, the actor dies and nothing else happens. When the clip completes, the
 * state changes to IDLE, plays the idle clip, disables all behaviors and sets up the match shield.
 */
using UnityEngine;

public class SpawnIn_Behavior_Puzzle : State
{
	private EnemyActor _actor;
	private GameGridObject _gridObject;
	private string spawnOutroAnimation;
	private string idleAnimation;
    

	public SpawnIn_Behavior_Puzzle(EnemyActor actor, string spawnOutroName = "SpawnOutro", string idleName = "Idle")
	{
		_actor = actor;
		_gridObject = _actor.GetComponent<GameGridObject>();
		spawnOutroAnimation = spawnOutroName;
		idleAnimation = idleName;
	}

	public override void Enter(params object[] args)
	{
		GameGrid grid = GameGrid.instance;
		GameGridObject g = grid.GetObjectAtGridPosition(grid.grid.WorldToGridPosition(_actor.transform.position));

		// Returns before the non-idle registration and the animation subscription, so none of them
		// happen for an actor that dies here.
		if(g != null && g != _gridObject)
		{
			_actor.Die(true);
			return;
		}

		PuzzleModeController.AddNonIdleState(this);

		// The "Transition" argument is also used as the clip name, and that clip starts at frame
		// 60.
		if(args.Length > 0 && (string)args[0] == "Transition")
		{
			_actor.animationController.PlayFromFrame((string)args[0], 60, true);
		}
		else
		{
			_actor.animationController.Play(spawnOutroAnimation, true);
		}

		_actor.animationController.animator.AnimationComplete += HandleAnimationComplete;

		string[] spawnSfx = _actor.behaviorContainer.GetComponent<SpawnBehavior>().spawnSfx;
		// Random.Range with ints excludes the maximum, so any index from 0 to Length-1 can be
		// picked. spawnSfx must not be empty.
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/" + spawnSfx[Random.Range(0, spawnSfx.Length)], GFAudioManager.SFX_GROUP);
	}

	private void HandleAnimationComplete (AEAnimator animator)
	{
		_actor.animationController.animator.AnimationComplete -= HandleAnimationComplete;

		ChangeState(PPGirlAIStateNames.IDLE);

		_actor.animationController.Play(idleAnimation);
		_actor.stateMachine.DisableAllBehavior();

		_actor.SetUpMatchShield();
	}

	public override void Update()
	{

	}

	public override void LateUpdate()
	{

	}

	public override void Exit()
	{
		PuzzleModeController.RemoveNonIdleState(this);
		// Unsubscribes again in case the state is left before the clip completes.
		_actor.animationController.animator.AnimationComplete -= HandleAnimationComplete;
	}

}
