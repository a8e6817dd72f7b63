/*
 * Runs an enemy's spawn puddle: an intro clip followed by a looping clip, until the enemy spawns
 * in. After turn 1 it waits for the next enemy turn, and SpawnIn then switches to the SPAWN_IN
 * state unless the actor is exiting the stage. On turn 1 outside Action mode, forceIdle makes
 * Update play the outro once the loop clip is current, queue idle, set up the match shield and
 * switch to IDLE after one second. Exit removes the turn handler, clears forceIdle and stops the
 * pending coroutine.
 */
using UnityEngine;
using System.Collections;

public class Spawn_Behavior_Puzzle : State
{
	private EnemyActor _actor;

	public string spawnIntroAnimation;
	public string spawnLoopAnimation;
	public string spawnOutroAnimation;
	public string spawnIdleAnimation;

	/// <summary>
	/// Holds the running DelayIdle so Exit can stop it. It is null when nothing is pending.
	/// </summary>
	private IEnumerator delayIdleCoroutine;

	public Spawn_Behavior_Puzzle(EnemyActor actor, string spawnAnimName = "SpawnIntro", string spawnLoopAnimName = "SpawnLoop", string spawnOutroAnimName = "SpawnOutro", string idleAnimName = "Idle")
	{
		_actor = actor;
		spawnIntroAnimation = spawnAnimName;
		spawnLoopAnimation = spawnLoopAnimName;
		spawnOutroAnimation = spawnOutroAnimName;
		spawnIdleAnimation = idleAnimName;
	}

	public override void Enter(params object[] args)
	{
		_actor.CancelChosenToAct();

		// After turn 1 the puddle waits for the next enemy turn before spawning in. On turn 1
		// in Puzzle mode, forceIdle lets Update finish the spawn straight away. On turn 1 in
		// Action mode no clip is played.
		if(SpawnerManager.instance.turnNumber > 1)
		{
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_purple_puddleappear", GFAudioManager.SFX_GROUP);

			// An empty clip name skips that clip.
			if(spawnIntroAnimation!=string.Empty)
			{_actor.animationController.PlayFromFrame(spawnIntroAnimation, 0, true);}
			
			if(spawnLoopAnimation!=string.Empty)
			{_actor.animationController.AddToQueue(spawnLoopAnimation);}

			// Removed either in HandleOnEnemyTurn or in Exit, whichever runs first.
			TurnController.instance.onEnemyTurn += HandleOnEnemyTurn;
		}
		else if (GameModeManager.instance.gameMode != GameMode.Action)
		{
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_purple_puddleappear", GFAudioManager.SFX_GROUP);

			if(spawnIntroAnimation!=string.Empty)
			{_actor.animationController.PlayFromFrame(spawnIntroAnimation, 0, true);}
			
			if(spawnLoopAnimation!=string.Empty)
			{_actor.animationController.AddToQueue(spawnLoopAnimation);}

			_actor.forceIdle = true;
		}

		_actor.animationController.animator.SetSortingLayerName("Character");
		_actor.animationController.animator.SetSortingOrder(0);

		// Black enemies become non-static here, which lets moving enemies displace them while they
		// spawn.
		if(_actor is EnemyBlackActor)
		{
			_actor.GetComponent<GameGridObject>().isStatic = false;
		}
	}

	private IEnumerator DelayIdle()
	{
		yield return new WaitForSeconds(1f);
		delayIdleCoroutine = null;
		ChangeState(PPGirlAIStateNames.IDLE);
	}

	private void HandleOnEnemyTurn ()
	{
		// Unsubscribes before spawning, so the handler fires only once.
		TurnController.instance.onEnemyTurn -= HandleOnEnemyTurn;
		SpawnIn();
	}

	public void SpawnIn()
	{
		// Does nothing while the actor is exiting the stage.
		if(_actor.stateMachine.CurrentBehaviorType != AIBehaviorType.ExitStage)
		{
			ChangeState(PPGirlAIStateNames.SPAWN_IN);
		}
	}

	public override void Update()
	{
		// Waits until the loop clip is current, so the intro has finished first. Clearing
		// forceIdle makes this block run only once.
		if(_actor.forceIdle && _actor.stateMachine.CurrentBehaviorType != AIBehaviorType.ExitStage && _actor.animationController.currentClip.name.Equals(spawnLoopAnimation))
		{
			_actor.forceIdle = false;
			_actor.animationController.Play(spawnOutroAnimation, true);
			_actor.animationController.AddToQueue(spawnIdleAnimation);

			delayIdleCoroutine = DelayIdle();
			// DelayIdle switches to IDLE after one second, which gives the outro time to play.
			GameController.instance.StartCoroutine(delayIdleCoroutine);

			_actor.SetUpMatchShield();
		}
	}

	public override void LateUpdate()
	{

	}

	public override void Exit()
	{
		// Removing a handler that was never added has no effect on a C# event, so this is fine on
		// turn 1 as well.
		TurnController.instance.onEnemyTurn -= HandleOnEnemyTurn;
		_actor.forceIdle = false;
		if(delayIdleCoroutine != null)
		{
		GameController.instance.StopCoroutine(delayIdleCoroutine);
		delayIdleCoroutine = null;
		}
	}
}
